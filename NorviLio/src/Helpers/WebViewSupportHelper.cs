using System;
using NorviLio.Logging;
using Utils;

namespace NorviLio.Helpers
{
    public static class WebViewSupportHelper
    {
        /// <summary>
        /// Only the major and minor parts are compared, so any 10.x build passes and an older 6.x
        /// build fails.
        /// </summary>
        private static readonly Version MinimumEmbeddedWebViewVersion = new Version("10.0");

        /// <summary>
        /// Returns true if the OS version supports the WebView2 embedded browser.
        /// Embedded WebView2 requires Windows 10 major version 10.
        /// </summary>
        public static bool IsEmbeddedWebViewSupportedOs()
        {
            // A version that cannot be parsed, or an exception, counts as unsupported.
            try
            {
                if (Version.TryParse(SystemEnvHelper.GetOperatingSystemVersion(), out Version osVersion))
                {
                    return osVersion >= MinimumEmbeddedWebViewVersion;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException("WebViewSupportHelper IsEmbeddedWebViewSupportedOs"), e);
            }

            return false;
        }
    }
}
