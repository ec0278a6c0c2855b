/*
 * Tracks the peak private memory of the current process on a background timer and saves each new
 * peak to the registry as a string. A thread-pool timer starts out stopped; after StartMonitor it
 * fires CheckMemoryUsage once a minute. The peak is a long shared between that callback and the
 * public setters and getters, so every access goes through Interlocked. StopMonitor halts the
 * timer, and the _isRunning flag lets a callback that is already running return early.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace NorviLio.Service
{
    public class MemoryMonitorService
    {
        /// <summary>
        /// 最大内存使用量（以字节为单位）
        /// </summary>
        private long _maxMemoryUsageBytes;

        /// <summary>
        /// 是否正在运行
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// 定时器
        /// </summary>
        private readonly Timer _monitorTimer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MemoryMonitorService()
        {
            // Both the due time and the period are Infinite, so no callback runs until
            // StartMonitor calls Change.
            _monitorTimer = new Timer(_ => { CheckMemoryUsage(); }, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// 启动监控
        /// </summary>
        public void StartMonitor()
        {
            // A repeated start returns here, so the one-minute schedule is not restarted.
            if (_isRunning == true)
                return;

            _isRunning = true;
            _monitorTimer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1)); // 每1分钟检查一次内存使用情况
        }

        /// <summary>
        /// 停止监控
        /// </summary>
        public void StopMonitor()
        {
            _isRunning = false;
            _monitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void ResetMemoryUsage()
        {
            Interlocked.Exchange(ref _maxMemoryUsageBytes, 0);
        }

        /// <summary>
        /// 设置最大内存使用量（以字节为单位）
        /// </summary>
        /// <param name="maxMemory"></param>
        public void SetMemoryUsageBytes(int maxMemory)
        {
            Interlocked.Exchange(ref _maxMemoryUsageBytes, maxMemory);
        }

        public int GetMemoryUsageBytes()
        {
            var maxMemoryUsageBytesLong = Interlocked.Read(ref _maxMemoryUsageBytes);
            // Clamps to the int range: a 3 GB peak (3,221,225,472) comes back as 2,147,483,647.
            return (int)Math.Min(maxMemoryUsageBytesLong, int.MaxValue);
        }

        /// <summary>
        /// 检查内存使用情况
        /// </summary>
        private void CheckMemoryUsage()
        {
            if (_isRunning == false)
                return;

            try
            {
                using (var p = Process.GetCurrentProcess())
                {
                    var currentMemory = p.PrivateMemorySize64;
                    // Only a value above the recorded peak is stored and written, so the registry
                    // sees only rising values until ResetMemoryUsage or SetMemoryUsageBytes lowers
                    // the stored peak.
                    if (currentMemory > Interlocked.Read(ref _maxMemoryUsageBytes))
                    {
                        Interlocked.Exchange(ref _maxMemoryUsageBytes, currentMemory);

                        // write
                        WriteMaxMemoryUsageToRegistryAsync(_maxMemoryUsageBytes);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, "MemoryMonitorService CheckMemoryError", ex);
            }
        }

        /// <summary>
        /// 将最大内存使用量写入注册表
        /// </summary>
        private static async Task WriteMaxMemoryUsageToRegistryAsync(long maxMemoryUsageBytes)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Runs on a thread-pool task, and a failure here is logged under its own
                    // message instead of the check's.
                    Utils.RegistryConfigHelper.SetValue("LastCrashMaxMemory", maxMemoryUsageBytes.ToString(), RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");
                });
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, "MemoryMonitorService RegistryWriteError", ex);
            }
        }
    }
}
