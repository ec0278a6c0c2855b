/*
 * Reads and changes the firewall's list of allowed programs through late-bound COM calls on
 * dynamic objects. Run wraps each call, so a thrown error is logged and comes back as false. Every
 * call fetches a new manager and works only on the current profile's list. The check runs on the
 * thread pool, while add and remove run on the caller's thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// The Windows firewall's list of allowed programs (exceptions), through its COM objects
    /// (HNetCfg.FwMgr). Where they can't be reached, each call logs and answers false.
    /// </summary>
    public static class NetFwTypeLibHelper
    {
        private const int ScopeAll = 0;
        private const int IpVersionAny = 2;

        /// <summary>
        /// True when the program at exePath is on the list.
        /// </summary>
        public static Task<bool> CheckExceptionByCom(string exePath)
        {
            return Task.Run(() => Run("CheckExceptionByCom", () =>
            {
                foreach (dynamic app in GetAuthorizedApplications())
                {
                    // Paths match as whole strings ignoring case, with no normalizing, so a short
                    // or relative form of the same file isn't found; false also comes back when
                    // the list can't be read.
                    if (string.Equals((string)app.ProcessImageFileName, exePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }));
        }

        public static bool AddExceptionByCom(string exePath)
        {
            return Run("AddExceptionByCom", () =>
            {
                // With throwOnError true, a ProgID that isn't registered throws here, and Run
                // turns that into false.
                dynamic app = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication", true));
                // The entry's name is the file name without extension: "App" for C:\Tools\App.exe.
                app.Name = Path.GetFileNameWithoutExtension(exePath);
                app.ProcessImageFileName = exePath;
                app.Scope = ScopeAll;
                app.IpVersion = IpVersionAny;
                app.Enabled = true;
                GetAuthorizedApplications().Add(app);
                return true;
            });
        }

        public static bool RemoveExceptionByCom(string exePath)
        {
            return Run("RemoveExceptionByCom", () =>
            {
                // The list removes an entry by its program path, the same value Add stores in
                // ProcessImageFileName.
                GetAuthorizedApplications().Remove(exePath);
                return true;
            });
        }

        private static dynamic GetAuthorizedApplications()
        {
            dynamic manager = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", true));
            return manager.LocalPolicy.CurrentProfile.AuthorizedApplications;
        }

        private static bool Run(string name, Func<bool> job)
        {
            try
            {
                return job();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "NetFwTypeLibHelper." + name + " failed", ex);
                return false;
            }
        }
    }
}
