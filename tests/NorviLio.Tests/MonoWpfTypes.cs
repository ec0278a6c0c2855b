using System;
using System.Reflection;

// Mono has no PresentationFramework or PresentationCore, and DLLCacheData keeps the window state
// (System.Windows.WindowState) in a field, so Mono can't load DLLCacheData on its own; nor the input forms,
// whose fields hold brushes and images. When this test assembly loads, its module initializer hands Mono
// this assembly for both, and this assembly declares WindowState with WPF's values and the two field types
// (enough to load a form, not to create one). On .NET Framework the real assemblies are found first.
namespace System.Windows
{
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2,
    }
}

namespace System.Windows.Media
{
    public class SolidColorBrush
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}

namespace NorviLio.Tests
{
    static class MonoWpfTypes
    {
        static MonoWpfTypes()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name is "PresentationFramework" or "PresentationCore" ? typeof(MonoWpfTypes).Assembly : null;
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
