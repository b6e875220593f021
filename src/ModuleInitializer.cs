namespace ModuleSetup
{
    internal class ModuleInitializer
    {
        private static bool initialized;

        internal static void Initialize()
        {
        }

        public ModuleInitializer()
        {
        }
    }
}
