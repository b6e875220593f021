// Stand-in replacement for Activa LazyParser/SharpTemplate, written for this project from its callers.
//
// Template syntax:
//   $[expr]                             writes the value of expr (null writes nothing)
//   <!--#if expr--> ... <!--#else--> ... <!--#endif-->       (#else optional)
//   <!--#foreach name in expr--> ... <!--#endforeach-->     sets name and name_index (0-based)
//   Blocks nest; spaces are allowed inside the comment (<!-- #if x -->). Everything else,
//   other HTML comments included, is copied as it is.
// Expressions: variables, registered types (Common.lg("x")) and functions (CInt(x)), members,
//   methods and indexers of any object (dr["Name"], list[0]), "..." and '...' strings with
//   \" \' \\ escapes, 12 and 1.5 numbers, true false null, + - * / % == != < <= > >= && || !
//   unary -, parentheses. An unset variable is null; member access on null is null.
// if: bool as is, null false, numbers non-zero, strings non-empty, anything else true.
// foreach: any IEnumerable (a DataTable loops over its Rows); null loops zero times.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Activa.LazyParser;

namespace Activa.SharpTemplate.Config
{
    // The syntax marker of SharpTemplate<ProMeshHtml>; there is only this syntax.
    public class ProMeshHtml
    {
    }
}

namespace Activa.SharpTemplate
{
    public class ParsedTemplate
    {
        internal readonly Action<ParserContext, StringBuilder> Body;

        internal ParsedTemplate(Action<ParserContext, StringBuilder> body)
        {
            Body = body;
        }
    }

    public class SharpTemplate<TConfig> : SharpTemplate
    {
    }

    public class SharpTemplate
    {
        // An open block while parsing: the root, an #if or a #foreach.
        private sealed class Block
        {
            public string Keyword;
            public int Pos;
            public List<Action<ParserContext, StringBuilder>> Items = new List<Action<ParserContext, StringBuilder>>();
            public List<Action<ParserContext, StringBuilder>> ElseItems;
            public Func<ParserContext, object> Expr;
            public string Name;
        }

        public ParsedTemplate Parse(string text)
        {
            Source src = new Source(text ?? "");
            text = src.Text;
            Stack<Block> stack = new Stack<Block>();
            stack.Push(new Block { Keyword = "root" });
            int pos = 0;
            while (pos < text.Length)
            {
                int expr = text.IndexOf("$[", pos, StringComparison.Ordinal);
                int comment = text.IndexOf("<!--", pos, StringComparison.Ordinal);
                int next = expr < 0 ? comment : comment < 0 ? expr : Math.Min(expr, comment);
                if (next < 0)
                {
                    next = text.Length;
                }
                if (next > pos)
                {
                    string literal = text.Substring(pos, next - pos);
                    Add(stack, (ctx, sb) => sb.Append(literal));
                }
                if (next == text.Length)
                {
                    break;
                }
                if (next == expr)
                {
                    ExpressionParser parser = new ExpressionParser(src, next + 2, text.Length);
                    Func<ParserContext, object> value = parser.Parse();
                    parser.Expect("]");
                    pos = parser.Position;
                    Add(stack, (ctx, sb) => Write(sb, value(ctx)));
                }
                else
                {
                    pos = ParseTag(src, next, stack);
                }
            }
            Block open = stack.Pop();
            if (stack.Count > 0)
            {
                throw src.Error(open.Pos, "Unclosed <!--#" + open.Keyword + "-->");
            }
            List<Action<ParserContext, StringBuilder>> items = open.Items;
            return new ParsedTemplate((ctx, sb) => Run(items, ctx, sb));
        }

        public string Render(ParsedTemplate template, ParserContext context)
        {
            StringBuilder sb = new StringBuilder();
            template.Body(context, sb);
            return sb.ToString();
        }

        // Handles the comment at start; returns where to go on. Comments that are not blocks are kept.
        private static int ParseTag(Source src, int start, Stack<Block> stack)
        {
            string text = src.Text;
            int p = start + 4;
            while (p < text.Length && char.IsWhiteSpace(text[p]))
            {
                p++;
            }
            int close = text.IndexOf("-->", p, StringComparison.Ordinal);
            ExpressionParser parser = new ExpressionParser(src, p + 1, close < 0 ? text.Length : close);
            string keyword = p < text.Length && text[p] == '#' ? parser.ParseIdentifier() : null;
            if (keyword != "if" && keyword != "else" && keyword != "endif" && keyword != "foreach" && keyword != "endforeach")
            {
                Add(stack, (ctx, sb) => sb.Append("<!--"));
                return start + 4;
            }
            if (close < 0)
            {
                throw src.Error(start, "Unclosed comment for #" + keyword);
            }
            Block top = stack.Peek();
            if (keyword == "if" || keyword == "foreach")
            {
                Block block = new Block { Keyword = keyword, Pos = start };
                if (keyword == "foreach")
                {
                    block.Name = parser.ParseIdentifier();
                    if (block.Name == null || parser.ParseIdentifier() != "in")
                    {
                        throw src.Error(start, "Expected <!--#foreach name in expr-->");
                    }
                }
                block.Expr = parser.Parse();
                stack.Push(block);
            }
            else if (keyword == "else")
            {
                if (top.Keyword != "if" || top.ElseItems != null)
                {
                    throw src.Error(start, "#else without #if");
                }
                top.ElseItems = new List<Action<ParserContext, StringBuilder>>();
            }
            else
            {
                string opener = keyword.Substring(3);
                if (top.Keyword != opener)
                {
                    throw src.Error(start, "#" + keyword + " without #" + opener + (top.Keyword == "root" ? "" : " (#" + top.Keyword + " still open)"));
                }
                stack.Pop();
                Add(stack, opener == "if" ? IfAction(top) : ForeachAction(src, top));
            }
            if (!parser.AtEnd)
            {
                throw src.Error(parser.Position, "Unexpected text in #" + keyword);
            }
            return close + 3;
        }

        private static Action<ParserContext, StringBuilder> IfAction(Block block)
        {
            Func<ParserContext, object> condition = block.Expr;
            List<Action<ParserContext, StringBuilder>> then = block.Items, otherwise = block.ElseItems;
            return (ctx, sb) =>
            {
                if (Runtime.Truthy(condition(ctx)))
                {
                    Run(then, ctx, sb);
                }
                else if (otherwise != null)
                {
                    Run(otherwise, ctx, sb);
                }
            };
        }

        private static Action<ParserContext, StringBuilder> ForeachAction(Source src, Block block)
        {
            Func<ParserContext, object> collection = block.Expr;
            List<Action<ParserContext, StringBuilder>> body = block.Items;
            string name = block.Name, indexName = block.Name + "_index";
            int pos = block.Pos;
            return (ctx, sb) =>
            {
                object value = collection(ctx);
                if (value == null)
                {
                    return;
                }
                IEnumerable items = value is DataTable ? ((DataTable)value).Rows : value as IEnumerable;
                if (items == null)
                {
                    throw src.Error(pos, "Cannot loop over " + value.GetType().FullName);
                }
                object oldItem, oldIndex;
                bool hadItem = ctx.TryGetVariable(name, out oldItem), hadIndex = ctx.TryGetVariable(indexName, out oldIndex);
                try
                {
                    int index = 0;
                    foreach (object item in items)
                    {
                        ctx.Set(name, item);
                        ctx.Set(indexName, index++);
                        Run(body, ctx, sb);
                    }
                }
                finally
                {
                    Restore(ctx, name, hadItem, oldItem);
                    Restore(ctx, indexName, hadIndex, oldIndex);
                }
            };
        }

        private static void Restore(ParserContext ctx, string name, bool had, object old)
        {
            if (had)
            {
                ctx.Set(name, old);
            }
            else
            {
                ctx.RemoveVariable(name);
            }
        }

        private static void Add(Stack<Block> stack, Action<ParserContext, StringBuilder> item)
        {
            Block top = stack.Peek();
            (top.ElseItems ?? top.Items).Add(item);
        }

        private static void Run(List<Action<ParserContext, StringBuilder>> items, ParserContext ctx, StringBuilder sb)
        {
            foreach (Action<ParserContext, StringBuilder> item in items)
            {
                item(ctx, sb);
            }
        }

        private static void Write(StringBuilder sb, object value)
        {
            if (value != null)
            {
                sb.Append(value as string ?? Convert.ToString(value));
            }
        }
    }
}
