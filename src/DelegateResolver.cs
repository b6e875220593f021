using System;
using System.Reflection;

namespace DelegateProxies
{
    internal class DelegateResolver
    {
        internal static System.Reflection.Module module;

        internal static void ResolveDelegates(int typeToken)
        {
            System.Type type = module.ResolveType((33554432 + typeToken));
            System.Reflection.MethodInfo target;
            foreach (System.Reflection.FieldInfo field in type.GetFields())
            {
                target = ((System.Reflection.MethodInfo)(module.ResolveMethod((field.MetadataToken + 100663296))));
                field.SetValue(null, System.Delegate.CreateDelegate(type, target));
            }
        }

        public DelegateResolver()
        {
            ModuleSetup.ModuleInitializer.Initialize();
        }

        static DelegateResolver()
        {
            ModuleSetup.ModuleInitializer.Initialize();
            module = typeof(DelegateResolver).Assembly.ManifestModule;
        }

        internal delegate void ObjectCallback(object o);
    }
}
