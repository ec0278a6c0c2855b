// Stand-in for the ToastNotifications package (popup notifications inside a WPF window): the members
// NorviLio calls. Notify shows the notification's display part in a small borderless window that the
// position provider places and the lifetime supervisor closes.
using System;
using System.Windows;
using ToastNotifications.Core;

namespace ToastNotifications
{
    public class Notifier
    {
        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction(_configuration);
        }

        public void Notify<T>(Func<T> createNotificationFunc) where T : INotification
        {
            var dispatcher = _configuration.Dispatcher ?? Application.Current?.Dispatcher;
            dispatcher?.Invoke(() =>
            {
                T notification = createNotificationFunc();
                var window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = null,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Topmost = _configuration.DisplayOptions.TopMost,
                    Content = notification.DisplayPart,
                };
                bool closed = false;
                notification.Bind(n =>
                {
                    if (!closed)
                    {
                        window.Close();
                    }
                });
                window.Loaded += (s, e) =>
                {
                    Point position = _configuration.PositionProvider.GetPosition(window.ActualWidth, window.ActualHeight);
                    window.Left = position.X;
                    window.Top = position.Y;
                };
                window.Closed += (s, e) =>
                {
                    closed = true;
                    _configuration.LifetimeSupervisor.Remove(notification);
                };
                window.Show();
                _configuration.LifetimeSupervisor.Add(notification);
            });
        }
    }
}
