using System;
using System.Reflection;

// Mono has no PresentationFramework, and DLLCacheData keeps the window state (System.Windows.WindowState)
// in a field, so Mono can't load DLLCacheData on its own. When this test assembly loads, its module
// initializer hands Mono this assembly for PresentationFramework, and this assembly declares WindowState
// with WPF's values. On .NET Framework the real assembly is found first.
namespace System.Windows
{
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2,
    }
}

namespace NorviLio.Tests
{
    static class MonoWpfTypes
    {
        static MonoWpfTypes()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "PresentationFramework" ? typeof(MonoWpfTypes).Assembly : null;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
