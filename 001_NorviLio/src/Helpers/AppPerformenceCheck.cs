using System.Diagnostics;
using System.Threading;
using System.Windows;
using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// Watches the UI thread once started: every few seconds it hands the dispatcher an empty item
    /// and logs a warning when the item waited longer than the threshold.
    /// </summary>
    public static class AppPerformenceCheck
    {
        private const int IntervalMs = 5000;
        private const int SlowMs = 1000;
        private static Timer _timer;

        public static void StartListen()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || _timer != null)
                return;

            // One-shot, re-armed after each check, so a blocked UI thread never stacks checks.
            _timer = new Timer(_ =>
            {
                var watch = Stopwatch.StartNew();
                dispatcher.Invoke(() => { });
                if (watch.ElapsedMilliseconds > SlowMs)
                {
                    LogHelper.WriteLog(LogLevel.WARN, "AppPerformenceCheck: UI thread answered after " + watch.ElapsedMilliseconds + " ms");
                }
                _timer.Change(IntervalMs, Timeout.Infinite);
            }, null, IntervalMs, Timeout.Infinite);
        }
    }
}
