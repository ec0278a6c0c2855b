// Stand-in for the ToastNotifications package: its configuration and the notification base types
// (ToastNotifications.Core) that NorviLio uses.
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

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

    public interface INotification
    {
        NotificationDisplayPart DisplayPart { get; }
        void Bind(Action<INotification> closeAction);
        void Close();
    }

    public class MessageOptions
    {
    }

    public abstract class NotificationBase : INotification
    {
        private Action<INotification> _closeAction;

        protected NotificationBase(string message, MessageOptions options)
        {
            Message = message;
        }

        public string Message { get; }
        public abstract NotificationDisplayPart DisplayPart { get; }

        public void Bind(Action<INotification> closeAction)
        {
            _closeAction = closeAction;
        }

        public void Close()
        {
            _closeAction?.Invoke(this);
        }
    }

    /// <summary>The view of a notification; its DataContext is the notification.</summary>
    public class NotificationDisplayPart : UserControl
    {
        private INotification _notification;

        public void Bind(INotification notification)
        {
            _notification = notification;
            DataContext = notification;
        }

        protected void OnClose()
        {
            _notification?.Close();
        }
    }
}
