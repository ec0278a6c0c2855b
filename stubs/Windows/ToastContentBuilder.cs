// Stand-in for Microsoft.Toolkit.Uwp.Notifications' ToastContentBuilder, which builds a desktop toast
// and shows it. There is no desktop to show it on: each call is accepted and nothing is shown.
using System;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastDuration
    {
        Short,
    }

    public class ToastContentBuilder
    {
        public ToastContentBuilder AddText(string text)
        {
            return this;
        }

        public ToastContentBuilder SetToastDuration(ToastDuration duration)
        {
            return this;
        }

        public ToastContentBuilder AddAppLogoOverride(Uri uri)
        {
            return this;
        }

        public void Show()
        {
        }
    }
}
