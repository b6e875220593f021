// Stand-in replacement for Activa LazyParser/SharpTemplate, written for this project from its callers.
// Runtime: reflection binding (members, overloads, indexers) and the operators of the expression language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Activa.LazyParser
{
    // A registered type used as the target of a static member access.
    internal sealed class TypeRef
    {
        public readonly Type Type;

        public TypeRef(Type type)
        {
            Type = type;
        }
    }

    // A binding or operator error; the expression adds the place in the template.
    internal sealed class BindException : Exception
    {
        public BindException(string message) : base(message)
        {
        }
    }

    internal static class Runtime
    {
        public static object GetMember(object target, string name)
        {
            Type type;
            BindingFlags flags = Target(ref target, out type);
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
                {
                    return property.GetValue(target, null);
                }
                FieldInfo field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(target);
                }
            }
            throw new BindException(type.FullName + " has no property or field '" + name + "'");
        }

        public static object Call(object target, string name, object[] args)
        {
            Type type;
            BindingFlags flags = Target(ref target, out type);
            List<MethodBase> methods = new List<MethodBase>();
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                if (m.Name == name && !m.ContainsGenericParameters)
                {
                    methods.Add(m);
                }
            }
            if (methods.Count == 0)
            {
                throw new BindException(type.FullName + " has no method '" + name + "'");
            }
            return Invoke(methods, target, args, type.Name + "." + name);
        }

        public static object Index(object target, object[] args)
        {
            Array array = target as Array;
            if (array != null)
            {
                int[] indices = new int[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    indices[i] = Convert.ToInt32(args[i]);
                }
                return array.GetValue(indices);
            }
            Type type;
            BindingFlags flags = Target(ref target, out type);
            List<MethodBase> getters = new List<MethodBase>();
            foreach (PropertyInfo p in type.GetProperties(flags))
            {
                if (p.GetIndexParameters().Length == args.Length && p.GetGetMethod() != null)
                {
                    getters.Add(p.GetGetMethod());
                }
            }
            if (getters.Count == 0)
            {
                throw new BindException(type.FullName + " has no indexer taking " + args.Length + " argument(s)");
            }
            return Invoke(getters, target, args, type.Name + "[]");
        }

        private static BindingFlags Target(ref object target, out Type type)
        {
            TypeRef typeRef = target as TypeRef;
            if (typeRef != null)
            {
                type = typeRef.Type;
                target = null;
                return BindingFlags.Public | BindingFlags.Static;
            }
            type = target.GetType();
            return BindingFlags.Public | BindingFlags.Instance;
        }

        // Picks the overload whose parameters fit the arguments best (lowest total score) and calls it.
        public static object Invoke(IEnumerable<MethodBase> methods, object target, object[] args, string what)
        {
            MethodBase best = null;
            int bestScore = int.MaxValue;
            foreach (MethodBase m in methods)
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                int score = 0;
                for (int i = 0; i < args.Length && score >= 0; i++)
                {
                    int s = Score(parameters[i].ParameterType, args[i]);
                    score = s < 0 ? -1 : score + s;
                }
                if (score >= 0 && score < bestScore)
                {
                    best = m;
                    bestScore = score;
                }
            }
            if (best == null)
            {
                string[] names = new string[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    names[i] = args[i] == null ? "null" : args[i].GetType().Name;
                }
                throw new BindException("No overload of " + what + " takes (" + string.Join(", ", names) + ")");
            }
            ParameterInfo[] ps = best.GetParameters();
            object[] converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                converted[i] = ConvertTo(args[i], ps[i].ParameterType);
            }
            return best.Invoke(target, converted);
        }

        // 0 exact, 1 assignable, 2 numeric widening, 3 numeric narrowing, 4 object, 5 other conversion, -1 none.
        private static int Score(Type p, object arg)
        {
            Type u = Nullable.GetUnderlyingType(p) ?? p;
            if (arg == null)
            {
                return p.IsValueType && u == p ? -1 : p == typeof(object) ? 4 : 1;
            }
            Type t = arg.GetType();
            if (p == t)
            {
                return 0;
            }
            if (p == typeof(object))
            {
                return 4;
            }
            if (p.IsAssignableFrom(t) || u == t)
            {
                return 1;
            }
            bool numericParam = Rank(u) > 0 && !u.IsEnum;
            if (numericParam && Rank(t) > 0)
            {
                return Type.GetTypeCode(u) > Type.GetTypeCode(t) ? 2 : 3;
            }
            if (u.IsEnum && Rank(t) > 0)
            {
                return 3;
            }
            if (arg is IConvertible && (numericParam || u == typeof(string) || u == typeof(bool)))
            {
                return 5;
            }
            return -1;
        }

        private static object ConvertTo(object arg, Type p)
        {
            if (arg == null || p.IsInstanceOfType(arg))
            {
                return arg;
            }
            Type u = Nullable.GetUnderlyingType(p) ?? p;
            if (u.IsEnum)
            {
                return Enum.ToObject(u, arg);
            }
            return Convert.ChangeType(arg, u, CultureInfo.CurrentCulture);
        }

        // Numeric rank: 1 int and smaller, 2 uint/long/ulong, 3 float/double, 4 decimal, 0 not a number.
        private static int Rank(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                    return 1;
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return 2;
                case TypeCode.Single:
                case TypeCode.Double:
                    return 3;
                case TypeCode.Decimal:
                    return 4;
                default:
                    return 0;
            }
        }

        private static int Rank(object value)
        {
            return value == null ? 0 : Rank(value.GetType());
        }

        public static bool Truthy(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            string s = value as string;
            if (s != null)
            {
                return s.Length > 0;
            }
            return Rank(value) == 0 || Convert.ToDouble(value) != 0;
        }

        public static object Negate(object value)
        {
            switch (Rank(value))
            {
                case 1:
                    return -Convert.ToInt32(value);
                case 2:
                    return -Convert.ToInt64(value);
                case 3:
                    return -Convert.ToDouble(value);
                case 4:
                    return -Convert.ToDecimal(value);
            }
            if (value == null)
            {
                return null;
            }
            throw new BindException("Operator '-' cannot be applied to " + value.GetType().Name);
        }

        public static object Binary(string op, object a, object b)
        {
            if (op == "+" && (a is string || b is string))
            {
                return Convert.ToString(a) + Convert.ToString(b);
            }
            if (op == "==" || op == "!=")
            {
                bool equal = a == null || b == null ? a == null && b == null
                    : Rank(a) > 0 && Rank(b) > 0 ? CompareNumbers(a, b) == 0 : a.Equals(b);
                return op == "==" ? equal : !equal;
            }
            if (a == null || b == null)
            {
                return op[0] == '<' || op[0] == '>' ? (object)false : null;
            }
            int rank = Math.Max(Rank(a), Rank(b));
            if (op[0] == '<' || op[0] == '>')
            {
                int c;
                if (Rank(a) > 0 && Rank(b) > 0)
                {
                    c = CompareNumbers(a, b);
                }
                else if (a is string && b is string)
                {
                    c = string.CompareOrdinal((string)a, (string)b);
                }
                else if (a.GetType() == b.GetType() && a is IComparable)
                {
                    c = ((IComparable)a).CompareTo(b);
                }
                else
                {
                    throw OperatorError(op, a, b);
                }
                return op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0;
            }
            if (Rank(a) == 0 || Rank(b) == 0)
            {
                throw OperatorError(op, a, b);
            }
            if (rank == 4)
            {
                decimal x = Convert.ToDecimal(a), y = Convert.ToDecimal(b);
                return op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : op == "/" ? x / y : x % y;
            }
            if (rank == 3)
            {
                double x = Convert.ToDouble(a), y = Convert.ToDouble(b);
                return op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : op == "/" ? x / y : x % y;
            }
            long l = Convert.ToInt64(a), r = Convert.ToInt64(b);
            long result = op == "+" ? l + r : op == "-" ? l - r : op == "*" ? l * r : op == "/" ? l / r : l % r;
            return rank == 1 ? (object)unchecked((int)result) : result;
        }

        private static int CompareNumbers(object a, object b)
        {
            int rank = Math.Max(Rank(a), Rank(b));
            if (rank == 4)
            {
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            }
            if (rank == 3)
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            return Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
        }

        private static BindException OperatorError(string op, object a, object b)
        {
            return new BindException("Operator '" + op + "' cannot be applied to " + a.GetType().Name + " and " + b.GetType().Name);
        }
    }
}
