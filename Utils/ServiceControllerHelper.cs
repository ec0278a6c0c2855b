using System;
using System.Linq;
using System.ServiceProcess;

namespace Utils
{
    /// <summary>
    /// Windows services, found by their display name.
    /// </summary>
    public static class ServiceControllerHelper
    {
        /// <summary>
        /// Starts the service when it is installed and not running; a failure is logged.
        /// </summary>
        public static void OpenService(string displayName)
        {
            try
            {
                using (var service = Find(displayName))
                {
                    if (service != null && service.Status != ServiceControllerStatus.Running
                        && service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "ServiceControllerHelper.OpenService " + displayName + " failed", ex);
            }
        }

        /// <summary>
        /// True when the service is installed and running; false when it isn't or can't be read.
        /// </summary>
        public static bool DetectedServiceRunning(string displayName)
        {
            try
            {
                using (var service = Find(displayName))
                {
                    return service != null && service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "ServiceControllerHelper.DetectedServiceRunning " + displayName + " failed", ex);
                return false;
            }
        }

        private static ServiceController Find(string displayName)
        {
            return ServiceController.GetServices()
                .FirstOrDefault(s => string.Equals(s.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
