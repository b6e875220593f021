// Stand-in replacement for Activa LazyParser/SharpTemplate, written for this project from its callers.
// ParserContext holds the variables, types and functions a template can see.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Activa.LazyParser
{
    public class ParserContext
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Func<object[], object>> functions = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);

        public void Set<T>(string name, T value)
        {
            variables[name] = value;
        }

        public void Set(string name, object value)
        {
            variables[name] = value;
        }

        // Makes the static members of a type reachable through a name: Common.lg("page").
        public void AddType(string name, Type type)
        {
            types[name] = type;
        }

        // A function bound to one method; target is null for a static method.
        public void AddFunction(string name, MethodInfo method, object target)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method", "No method given for function '" + name + "'");
            }
            MethodInfo[] methods = new MethodInfo[] { method };
            functions[name] = args => Runtime.Invoke(methods, target, args, name);
        }

        // A function over all public static overloads of type.methodName, chosen by the argument types.
        public void AddFunction(string name, Type type, string methodName)
        {
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name == methodName)
                {
                    methods.Add(m);
                }
            }
            if (methods.Count == 0)
            {
                throw new ArgumentException(type.FullName + " has no public static method '" + methodName + "'");
            }
            functions[name] = args => Runtime.Invoke(methods, null, args, name);
        }

        internal bool TryGetVariable(string name, out object value)
        {
            return variables.TryGetValue(name, out value);
        }

        internal void RemoveVariable(string name)
        {
            variables.Remove(name);
        }

        // A variable's value, else a registered type, else null.
        internal object Resolve(string name)
        {
            object value;
            if (variables.TryGetValue(name, out value))
            {
                return value;
            }
            Type type;
            if (types.TryGetValue(name, out type))
            {
                return new TypeRef(type);
            }
            return null;
        }

        internal object CallFunction(string name, object[] args)
        {
            Func<object[], object> function;
            if (!functions.TryGetValue(name, out function))
            {
                throw new BindException("Unknown function '" + name + "'");
            }
            return function(args);
        }
    }

    public class CSharpContext : ParserContext
    {
    }
}
