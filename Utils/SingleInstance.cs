using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// One running copy of the program per session, marked by a named event: a named object
    /// that is gone once its last handle closes, on Windows and under Mono alike.
    /// </summary>
    public static class SingleInstance
    {
        private const string MarkName = "NorviLio.SingleInstance";
        private static readonly object SyncRoot = new object();
        private static EventWaitHandle mark;

        /// <summary>
        /// True when no other copy runs: this one then holds the mark until
        /// StopSingleInstanceWatcherAsync, unless isCallForExistProcess (a copy started only to
        /// reach a running one, which leaves at once) lets it go straight away.
        /// </summary>
        public static bool SingleInstanceWatcher(bool isCallForExistProcess)
        {
            lock (SyncRoot)
            {
                var created = new EventWaitHandle(false, EventResetMode.ManualReset, MarkName, out bool createdNew);
                if (!createdNew || isCallForExistProcess)
                {
                    created.Dispose();
                    return createdNew;
                }
                mark = created;
                return true;
            }
        }

        /// <summary>
        /// Lets the mark go, so that a new copy (after an upgrade, say) counts as the first.
        /// </summary>
        public static Task StopSingleInstanceWatcherAsync()
        {
            lock (SyncRoot)
            {
                mark?.Dispose();
                mark = null;
            }
            return Task.CompletedTask;
        }
    }
}
