/*
 * Classifies the current launch as a new install, an upgrade, a reinstall or none. It does this by
 * comparing the creation time of the working directory with a timestamp saved in the registry.
 * Registry values holding a new version and an install time decide between reinstall and upgrade.
 * UpdateRecord saves the current timestamp and deletes those two values, so it belongs after
 * CheckInstallType; once it runs, the same change is no longer detected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using NorviLio.ViewModel;
using Microsoft.Win32;
using Utils;

namespace NorviLio.Service
{
    public class InstallTypeService
    {
        private readonly MainViewModel _mainViewModel;

        public InstallTypeService(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        public InstallType CheckInstallType()
        {
            // 如果是第一次，加signup不会有GID和RID
            if (string.IsNullOrEmpty(_mainViewModel.GID) || string.IsNullOrEmpty(_mainViewModel.RID))
            {
                // A missing GID or RID is tested first, before any registry check.
                return InstallType.NewInstall;
            }

            if (IsFileCreatedDataChanged())
            {
                // No complete install record means upgrade. A complete record means reinstall.
                return GetInstallRecord() == null ? InstallType.Upgrade : InstallType.ReInstall;
            }
            return InstallType.None;
        }

        private bool IsFileCreatedDataChanged()
        {
            // 第一次安装和升级
            string fileCreateTime = UnixTimeHelper.ConvertDateTimeToUnixSeconds(Directory.GetCreationTime(Directory.GetCurrentDirectory()))
                .ToString("F", CultureInfo.InvariantCulture);
            // Uses the same "F" string format that UpdateRecord writes, so an unchanged folder
            // compares equal. A missing value reads as empty and counts as a change.
            string oldFileCreatedTime = RegistryConfigHelper.GetValue("CurrentFileCreatedTimeStamp", string.Empty, "SOFTWARE\\\\Lets\\\\")?.ToString();
            return fileCreateTime != oldFileCreatedTime;
        }

        public void UpdateRecord()
        {
            // Runs in the background, so a CheckInstallType called right afterwards may still see
            // the old values.
            Task.Run(() =>
            {
                LogHelper.WriteLog(LogLevel.INFO, "InstallTypeService UpdateRecord Start");
                string fileCreateTime = UnixTimeHelper.ConvertDateTimeToUnixSeconds(Directory.GetCreationTime(Directory.GetCurrentDirectory()))
                    .ToString("F", CultureInfo.InvariantCulture);
                RegistryConfigHelper.SetValue("CurrentFileCreatedTimeStamp", fileCreateTime, RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");
                RegistryConfigHelper.DeleteValue("InstallNewVersion", "SOFTWARE\\\\Lets\\\\");
                RegistryConfigHelper.DeleteValue("InstallTimeStamp", "SOFTWARE\\\\Lets\\\\");
                LogHelper.WriteLog(LogLevel.INFO, "InstallTypeService UpdateRecord End");
            });
        }

        private InstallRecord GetInstallRecord()
        {
            string installNewVersion = RegistryConfigHelper.GetValue("InstallNewVersion", string.Empty, "SOFTWARE\\\\Lets\\\\")?.ToString();
            string installTimestamp = RegistryConfigHelper.GetValue("InstallTimeStamp", string.Empty, "SOFTWARE\\\\Lets\\\\")?.ToString();
            // Both values must be present, otherwise there is no record.
            if (string.IsNullOrEmpty(installNewVersion) || string.IsNullOrEmpty(installTimestamp))
            {
                return null;
            }

            InstallRecord record = new InstallRecord
            {
                Timestamp = installTimestamp
            };
            // A version that does not parse leaves NewVersion null, but the record is still
            // returned and still counts as a reinstall.
            if (Version.TryParse(installNewVersion, out Version versionValue))
            {
                record.NewVersion = versionValue;
            }
            return record;
        }
    }

    public class InstallRecord
    {
        public Version NewVersion { set; get; }
        public string Timestamp { set; get; }
    }
}
