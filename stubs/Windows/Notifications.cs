// Stand-in for WinRT Windows.UI.Notifications (the desktop's toast notifications). The templates are
// real XML documents; there is no desktop to show a toast on, so Show accepts the toast and shows
// nothing (and so never raises Failed or Activated).
using System;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastImageAndText02,
        ToastImageAndText04,
    }

    public static class ToastNotificationManager
    {
        /// <summary>The template's XML: one image and two (02) or three (04) text lines to fill in.</summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            string texts = type == ToastTemplateType.ToastImageAndText02
                ? "<text id=\"1\"></text><text id=\"2\"></text>"
                : "<text id=\"1\"></text><text id=\"2\"></text><text id=\"3\"></text>";
            return new XmlDocument("<toast><visual><binding template=\"" + type + "\"><image id=\"1\" src=\"\"/>" + texts + "</binding></visual></toast>");
        }

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }

    public class ToastNotifier
    {
        internal ToastNotifier()
        {
        }

        public void Show(ToastNotification notification)
        {
        }
    }

    public class ToastFailedEventArgs
    {
        private ToastFailedEventArgs()
        {
        }

        public Exception ErrorCode { get; }
    }

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
        }

        public DateTimeOffset? ExpirationTime { get; set; }

#pragma warning disable CS0067 // nothing is shown, so a toast neither fails nor is clicked
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
        public event TypedEventHandler<ToastNotification, object> Activated;
#pragma warning restore CS0067
    }
}
