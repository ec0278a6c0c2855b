using System.Reflection;
using System.Windows.Controls;

namespace NorviLio.View.Controls
{
    public static class PasswordBoxExtensions
    {
        private static readonly MethodInfo SelectMethod = typeof(PasswordBox).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Places the caret (length 0) or a selection in a PasswordBox, which keeps its Select method
        /// non-public.
        /// </summary>
        public static void SetSelection(this PasswordBox passwordBox, int start, int length)
        {
            SelectMethod?.Invoke(passwordBox, new object[] { start, length });
        }
    }
}
