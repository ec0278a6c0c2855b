// Stand-in for the ToastNotifications package: the window-corner position provider and the lifetime
// supervisor NorviLio configures.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
    }

    public class WindowPositionProvider
    {
        private readonly Window _parentWindow;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            _parentWindow = parentWindow;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        /// <summary>Screen position of a popup of this size at the corner of the parent window.</summary>
        public Point GetPosition(double width, double height)
        {
            // TopRight is the only corner NorviLio uses, so the corner is not read.
            return new Point(_parentWindow.Left + _parentWindow.ActualWidth - width - _offsetX, _parentWindow.Top + _offsetY);
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount(count);
    }

    /// <summary>Closes each notification after its lifetime, and the oldest past the maximum count.</summary>
    public class TimeAndCountBasedLifetimeSupervisor
    {
        private readonly TimeSpan _notificationLifetime;
        private readonly int _maximumCount;
        private readonly List<INotification> _shown = new List<INotification>();

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            _notificationLifetime = notificationLifetime;
            _maximumCount = maximumNotificationCount.Count;
        }

        internal void Add(INotification notification)
        {
            _shown.Add(notification);
            if (_shown.Count > _maximumCount)
            {
                _shown[0].Close();
            }
            var timer = new DispatcherTimer { Interval = _notificationLifetime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                notification.Close();
            };
            timer.Start();
        }

        internal void Remove(INotification notification)
        {
            _shown.Remove(notification);
        }
    }
}
