using System.Diagnostics;
using System.Threading;
using System.Windows;
using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// Once started, checks every 5 seconds how long the UI thread takes to answer, and logs a
    /// warning when it took more than a second.
    /// </summary>
    public static class AppPerformenceCheck
    {
        private static Timer _timer;

        public static void StartListen()
        {
            var dispatcher = Application.Current.Dispatcher;
            _timer = new Timer(_ =>
            {
                var watch = Stopwatch.StartNew();
                dispatcher.Invoke(() => { });
                if (watch.ElapsedMilliseconds > 1000)
                {
                    LogHelper.WriteLog(LogLevel.WARN, "AppPerformenceCheck: UI thread answered after " + watch.ElapsedMilliseconds + " ms");
                }
                // Armed again only now, so a blocked UI thread does not pile up checks.
                _timer.Change(5000, Timeout.Infinite);
            }, null, 5000, Timeout.Infinite);
        }
    }
}
