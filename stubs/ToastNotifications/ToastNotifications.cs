// Plain stand-in for the ToastNotifications popup library: only the members NorviLio names, which
// serve NotifierHelper.ShowInfo and ShowQueuedMessgae (nothing calls them; ShowInformation goes
// through the main window's toast). A notification is accepted and not shown.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class Notifier
    {
        public Notifier(Action<NotifierConfiguration> configureAction)
        {
        }

        /// <summary>
        /// The given factory is never called, so no notification object is built, whereas the
        /// library calls it to create the popup's content.
        /// </summary>
        public void Notify<T>(Func<T> createNotificationFunc)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
    }

    public class DisplayOptions
    {
        public bool TopMost { get; set; }
    }

    public class MessageOptions
    {
    }

    public abstract class NotificationBase
    {
        protected NotificationBase(string message, MessageOptions options)
        {
        }

        public abstract NotificationDisplayPart DisplayPart { get; }
    }

    public class NotificationDisplayPart : UserControl
    {
        public void Bind(NotificationBase notification)
        {
        }

        protected void OnClose()
        {
        }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
    }

    public class WindowPositionProvider
    {
        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount();
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
        }
    }
}
