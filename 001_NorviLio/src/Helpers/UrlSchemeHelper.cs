using Microsoft.Win32;
using NorviLio.a;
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
        public const string Scheme = "norvilio2";

        public static void Setup()
        {
            try
            {
                string command = "\"" + Process.GetCurrentProcess().MainModule.FileName + "\" \"%1\"";
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Scheme))
                using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
                {
                    key.SetValue("", "URL:" + Scheme);
                    key.SetValue("URL Protocol", "");
                    // Rewritten only when it names another path, e.g. after an upgrade moved the exe.
                    if (!command.Equals(commandKey.GetValue("") as string, StringComparison.OrdinalIgnoreCase))
                    {
                        commandKey.SetValue("", command);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("UrlSchemeHelper.Setup"), ex);
            }
        }
    }
}
