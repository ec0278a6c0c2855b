/*
 * Shows short informational messages. ShowInformation, the public entry, hands a toast to the main
 * view model's DialogDisplayService. A private path drains a locked queue one message at a time,
 * pausing between messages. That path shows each message through a ToastNotifications popup
 * anchored to the main window, with a new notifier built on each access.
 */
using NorviLio.Logging;
using NorviLio.Service;
using NorviLio.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace NorviLio.Notifier
{
    public class NotifierHelper
    {
        /// <summary>
        /// Milliseconds ShowQueuedMessgae waits after handing each message to the UI thread.
        /// </summary>
        const int minInterval = 400;
        const int maxCachedMsgCount = 1000;
        /// <summary>
        /// Both collections are changed only while holding locker.
        /// </summary>
        private static Queue<string> msgQueue = new Queue<string>();
        private static HashSet<string> queuedMessageSet = new HashSet<string>();
        private static ToastNotifications.Notifier _notifier;
        /// <summary>
        /// Each access makes a new notifier and disposes the one before it, which shows at most one
        /// message anyway.
        /// </summary>
        private static ToastNotifications.Notifier Notifier
        {
            // Returns null while no window is shown. Otherwise popups sit 20 units from the right
            // and 46 from the top of the current window, last six seconds, are not top-most and
            // show one at a time.
            get
            {
                if (MainViewModel.Instance.HasWindowShown())
                {
                    _notifier?.Dispose();
                    return _notifier = new ToastNotifications.Notifier(cfg =>
                    {
                        cfg.PositionProvider = new WindowPositionProvider(
                            parentWindow: MainViewModel.Instance.CurrentWindow,
                            corner: Corner.TopRight,
                            offsetX: 20,
                            offsetY: 46);

                        cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                            notificationLifetime: TimeSpan.FromSeconds(6),
                            maximumNotificationCount: MaximumNotificationCount.FromCount(1)
                            );

                        cfg.Dispatcher = System.Windows.Application.Current?.Dispatcher;

                        cfg.DisplayOptions.TopMost = false;
                    });
                }
                return null;
            }
        }

        /// <summary>
        /// A non-empty dialogName is recorded as the current toast name and clears CurrentToastAPI;
        /// an empty one leaves both as they were. Failures are logged, not thrown.
        /// </summary>
        public static void ShowInformation(string message, int lifeTime = 3, string dialogName = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(dialogName))
                {
                    MainViewModel.Instance.CurrentToastName = dialogName;
                    MainViewModel.Instance.CurrentToastAPI = string.Empty;
                }

                var toast = new AppToastDialog() { message = message, lifeTime = lifeTime };
                MainViewModel.Instance.DialogDisplayService.EnqueueAppToast(toast);
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("NotifierHelper.ShowInformation"), ex);
            }
        }

        /// <summary>
        /// Queues the work on the UI thread and returns at once. The shown-window check is repeated
        /// there because the window may close before the work runs. Only InvalidOperationException
        /// is caught.
        /// </summary>
        private static void ShowInfo(string message)
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (MainViewModel.Instance.HasWindowShown())
                    {
                        var notifier = Notifier;
                        if (notifier != null)
                        {
                            Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, "NotifierHelper ShowInformation ShowCustomMessage");
                            notifier.ShowCustomMessage(message);
                        }
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("NotifierHelper ShowInformation"), ex);
                }
            }));
        }

        private static object locker = new object();

        /// <summary>
        /// The loop test reads Count outside the lock, so the dequeue checks it again inside the
        /// lock. Each message blocks the calling thread for minInterval, so five queued messages
        /// take about two seconds. A message leaves queuedMessageSet only after that pause.
        /// </summary>
        private static void ShowQueuedMessgae()
        {
            while (msgQueue.Count > 0)
            {
                string msg = null;
                lock (locker)
                {
                    if (msgQueue.Count > 0)
                    {
                        msg = msgQueue.Dequeue();
                    }
                }

                try
                {
                    if (msg != null)
                    {
                        ShowInfo(msg);
                        System.Threading.Thread.Sleep(minInterval);
                        lock (locker)
                        {
                            queuedMessageSet.Remove(msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("NotifierHelper.ShowMessgae"), ex);
                }
            }
        }
    }
}
