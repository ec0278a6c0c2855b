using Microsoft.Win32;
using NorviLio.Logging;
using System;
using System.Diagnostics;
using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// Registers the norvilio2:// link scheme for the current user, so that Windows starts this
    /// executable with the link as its first argument (App forwards it to a running instance).
    /// </summary>
    public static class UrlSchemeHelper
    {
        public static void Setup()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\norvilio2"))
                using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
                {
                    key.SetValue("", "URL:norvilio2");
                    key.SetValue("URL Protocol", "");
                    commandKey.SetValue("", "\"" + Process.GetCurrentProcess().MainModule.FileName + "\" \"%1\"");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("UrlSchemeHelper.Setup"), ex);
            }
        }
    }
}
