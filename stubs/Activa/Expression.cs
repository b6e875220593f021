// Stand-in replacement for Activa LazyParser/SharpTemplate, written for this project from its callers.
// Expression: parses the C#-like expression language into closures evaluated against a ParserContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Eval = System.Func<Activa.LazyParser.ParserContext, object>;

namespace Activa.LazyParser
{
    // A template error; the message names the line, the column and the text found there.
    public class TemplateException : Exception
    {
        public TemplateException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    // The template text, to turn an offset into a line, a column and a snippet.
    internal sealed class Source
    {
        public readonly string Text;

        public Source(string text)
        {
            Text = text;
        }

        public TemplateException Error(int pos, string message, Exception inner = null)
        {
            int line = 1, lineStart = 0;
            for (int i = 0; i < pos && i < Text.Length; i++)
            {
                if (Text[i] == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            }
            int end = pos;
            while (end < Text.Length && end - pos < 40 && Text[end] != '\n' && Text[end] != '\r')
            {
                end++;
            }
            string near = pos < Text.Length ? "near \"" + Text.Substring(pos, end - pos) + "\"" : "at end of template";
            return new TemplateException(message + " (line " + line + ", column " + (pos - lineStart + 1) + ", " + near + ")", inner);
        }
    }

    internal sealed class ExpressionParser
    {
        private static readonly string[][] Operators =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<=", ">=", "<", ">" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
        };

        private readonly Source src;
        private readonly string text;
        private readonly int end;
        private int pos;

        public ExpressionParser(Source src, int start, int end)
        {
            this.src = src;
            text = src.Text;
            pos = start;
            this.end = end;
        }

        public int Position
        {
            get { return pos; }
        }

        public bool AtEnd
        {
            get
            {
                SkipSpace();
                return pos >= end;
            }
        }

        public Eval Parse()
        {
            return ParseBinary(0);
        }

        public void SkipSpace()
        {
            while (pos < end && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        public bool Accept(string token)
        {
            SkipSpace();
            if (pos + token.Length <= end && string.CompareOrdinal(text, pos, token, 0, token.Length) == 0)
            {
                pos += token.Length;
                return true;
            }
            return false;
        }

        public void Expect(string token)
        {
            if (!Accept(token))
            {
                throw src.Error(pos, "Expected '" + token + "'");
            }
        }

        public string ParseIdentifier()
        {
            SkipSpace();
            int start = pos;
            if (pos < end && (char.IsLetter(text[pos]) || text[pos] == '_'))
            {
                while (pos < end && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                {
                    pos++;
                }
            }
            return pos > start ? text.Substring(start, pos - start) : null;
        }

        private Eval ParseBinary(int level)
        {
            if (level == Operators.Length)
            {
                return ParseUnary();
            }
            Eval left = ParseBinary(level + 1);
            while (true)
            {
                SkipSpace();
                int opPos = pos;
                string op = null;
                foreach (string candidate in Operators[level])
                {
                    if (Accept(candidate))
                    {
                        op = candidate;
                        break;
                    }
                }
                if (op == null)
                {
                    return left;
                }
                Eval l = left, r = ParseBinary(level + 1);
                if (op == "||")
                {
                    left = ctx => Runtime.Truthy(l(ctx)) || Runtime.Truthy(r(ctx));
                }
                else if (op == "&&")
                {
                    left = ctx => Runtime.Truthy(l(ctx)) && Runtime.Truthy(r(ctx));
                }
                else
                {
                    left = Guard(opPos, ctx => Runtime.Binary(op, l(ctx), r(ctx)));
                }
            }
        }

        private Eval ParseUnary()
        {
            SkipSpace();
            int start = pos;
            if (Accept("!"))
            {
                Eval operand = ParseUnary();
                return ctx => !Runtime.Truthy(operand(ctx));
            }
            if (Accept("-"))
            {
                Eval operand = ParseUnary();
                return Guard(start, ctx => Runtime.Negate(operand(ctx)));
            }
            return ParsePostfix();
        }

        private Eval ParsePostfix()
        {
            Eval expr = ParsePrimary();
            while (true)
            {
                SkipSpace();
                int start = pos;
                Eval target = expr;
                if (Accept("."))
                {
                    SkipSpace();
                    start = pos;
                    string name = ParseIdentifier();
                    if (name == null)
                    {
                        throw src.Error(start, "Member name expected");
                    }
                    if (Accept("("))
                    {
                        Eval[] args = ParseArguments(")");
                        expr = Guard(start, ctx =>
                        {
                            object o = target(ctx);
                            return o == null ? null : Runtime.Call(o, name, Evaluate(args, ctx));
                        });
                    }
                    else
                    {
                        expr = Guard(start, ctx =>
                        {
                            object o = target(ctx);
                            return o == null ? null : Runtime.GetMember(o, name);
                        });
                    }
                }
                else if (Accept("["))
                {
                    Eval[] args = ParseArguments("]");
                    expr = Guard(start, ctx =>
                    {
                        object o = target(ctx);
                        return o == null ? null : Runtime.Index(o, Evaluate(args, ctx));
                    });
                }
                else
                {
                    return expr;
                }
            }
        }

        private Eval ParsePrimary()
        {
            SkipSpace();
            int start = pos;
            if (pos >= end)
            {
                throw src.Error(start, "Expression expected");
            }
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                Eval inner = ParseBinary(0);
                Expect(")");
                return inner;
            }
            if (c == '"' || c == '\'')
            {
                string s = ParseString();
                return ctx => s;
            }
            if (char.IsDigit(c))
            {
                object number = ParseNumber();
                return ctx => number;
            }
            string name = ParseIdentifier();
            if (name == null)
            {
                throw src.Error(start, "Unexpected '" + c + "'");
            }
            switch (name)
            {
                case "true":
                    return ctx => true;
                case "false":
                    return ctx => false;
                case "null":
                    return ctx => null;
            }
            if (Accept("("))
            {
                Eval[] args = ParseArguments(")");
                return Guard(start, ctx => ctx.CallFunction(name, Evaluate(args, ctx)));
            }
            return ctx => ctx.Resolve(name);
        }

        private Eval[] ParseArguments(string close)
        {
            List<Eval> args = new List<Eval>();
            if (!Accept(close))
            {
                do
                {
                    args.Add(ParseBinary(0));
                }
                while (Accept(","));
                Expect(close);
            }
            return args.ToArray();
        }

        // "..." or '...'; \" \' \\ are escapes, any other backslash is kept as it is.
        private string ParseString()
        {
            int start = pos;
            char quote = text[pos++];
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (pos < end && text[pos] != quote)
            {
                char c = text[pos++];
                if (c == '\\' && pos < end && (text[pos] == '"' || text[pos] == '\'' || text[pos] == '\\'))
                {
                    c = text[pos++];
                }
                sb.Append(c);
            }
            if (pos >= end)
            {
                throw src.Error(start, "Unterminated string");
            }
            pos++;
            return sb.ToString();
        }

        // An integer (int, or long when it does not fit) or a number with a decimal point (double).
        private object ParseNumber()
        {
            int start = pos;
            while (pos < end && char.IsDigit(text[pos]))
            {
                pos++;
            }
            if (pos + 1 < end && text[pos] == '.' && char.IsDigit(text[pos + 1]))
            {
                pos++;
                while (pos < end && char.IsDigit(text[pos]))
                {
                    pos++;
                }
                return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            string digits = text.Substring(start, pos - start);
            int i;
            long l;
            if (int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out i))
            {
                return i;
            }
            if (long.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out l))
            {
                return l;
            }
            throw src.Error(start, "Number too large");
        }

        private static object[] Evaluate(Eval[] args, ParserContext ctx)
        {
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = args[i](ctx);
            }
            return values;
        }

        // Runs an evaluation step, turning any error it raises into one that names this place.
        private Eval Guard(int at, Eval step)
        {
            Source source = src;
            return ctx =>
            {
                try
                {
                    return step(ctx);
                }
                catch (TemplateException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw source.Error(at, cause.Message, cause is BindException ? null : cause);
                }
            };
        }
    }
}
