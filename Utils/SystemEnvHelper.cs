using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Utils
{
    /// <summary>
    /// Facts about the system: language, Windows version and the hardware (through WMI). A value
    /// that can't be read on this machine comes back empty, and the failure is logged.
    /// </summary>
    public static class SystemEnvHelper
    {
        /// <summary>
        /// The program's language for a culture: zh-HK (traditional Chinese), zh-CN (other
        /// Chinese), ru, else en-US.
        /// </summary>
        public static string GetValidLangCode(CultureInfo culture)
        {
            var name = culture?.Name ?? string.Empty;
            if (name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                var traditional = new[] { "zh-TW", "zh-HK", "zh-MO", "zh-Hant" };
                return traditional.Any(t => name.StartsWith(t, StringComparison.OrdinalIgnoreCase)) ? "zh-HK" : "zh-CN";
            }
            return name.StartsWith("ru", StringComparison.OrdinalIgnoreCase) ? "ru" : "en-US";
        }

        public static string GetCurrentUILang()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// The two-letter code of the user's region, such as "US".
        /// </summary>
        public static string GetOSRegion()
        {
            try
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch (ArgumentException ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper.GetOSRegion failed", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// The Windows version, such as "10.0.19045".
        /// </summary>
        public static string GetOperatingSystemVersion() => ReadWmi("Win32_OperatingSystem", "Version");

        /// <summary>
        /// Major and minor version, such as "10.0"; empty when unknown.
        /// </summary>
        public static string GetOperatingSystemVersionSimple()
        {
            return Version.TryParse(GetOperatingSystemVersion(), out var version) ? version.ToString(2) : string.Empty;
        }

        /// <summary>
        /// The Windows release: 7 (6.1), 8 (6.2 and 6.3), 10 (10.x, Windows 11 included), other
        /// versions their major number; 0 when unknown.
        /// </summary>
        public static int GetOperatingSystemVersionCode()
        {
            if (!Version.TryParse(GetOperatingSystemVersion(), out var version))
            {
                return 0;
            }
            if (version.Major == 6 && version.Minor >= 1)
            {
                return version.Minor == 1 ? 7 : 8;
            }
            return version.Major;
        }

        /// <summary>
        /// The platform and version the runtime reports.
        /// </summary>
        public static string GetOSVersion() => Environment.OSVersion.VersionString;

        public static string GetOperatingSystemCaption() => ReadWmi("Win32_OperatingSystem", "Caption");

        public static string GetProductId() => ReadWmi("Win32_OperatingSystem", "SerialNumber");

        public static string GetMachineName() => Environment.MachineName;

        public static string GetUserName() => Environment.UserName;

        public static bool GetIs64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        public static bool GetIs64BitProcess() => Environment.Is64BitProcess;

        /// <summary>
        /// The installation's MachineGuid (HKLM\SOFTWARE\Microsoft\Cryptography).
        /// </summary>
        public static string GetMachineGUID()
        {
            try
            {
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var value = key?.GetValue("MachineGuid")?.ToString();
                    if (string.IsNullOrEmpty(value))
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper.GetMachineGUID: no MachineGuid");
                    }
                    return value ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper.GetMachineGUID failed", ex);
                return string.Empty;
            }
        }

        public static string GetBIOSSerialNumber1() => ReadWmi("Win32_BIOS", "SerialNumber");

        /// <summary>
        /// The serial number the system product reports, the second source of the BIOS serial.
        /// </summary>
        public static string GetBIOSSerialNumber() => ReadWmi("Win32_ComputerSystemProduct", "IdentifyingNumber");

        public static string GetBIOSUUID() => ReadWmi("Win32_ComputerSystemProduct", "UUID");

        public static string GetComputerSystemProduct() => ReadWmi("Win32_ComputerSystemProduct", "Name");

        public static string GetComputerSystemManufacturer() => ReadWmi("Win32_ComputerSystem", "Manufacturer");

        /// <summary>
        /// The computer's model, as the device is registered under.
        /// </summary>
        public static string GetComputerSystemType() => ReadWmi("Win32_ComputerSystem", "Model");

        public static string GetBoardManufacturer() => ReadWmi("Win32_BaseBoard", "Manufacturer");

        public static string GetMotherboardSerialNumber() => ReadWmi("Win32_BaseBoard", "SerialNumber");

        public static string GetCPUID() => ReadWmi("Win32_Processor", "ProcessorId");

        public static string GetCPUManufacturer() => ReadWmi("Win32_Processor", "Manufacturer");

        public static string GetCPUSerialNumber() => ReadWmi("Win32_Processor", "SerialNumber");

        /// <summary>
        /// The serial numbers of all disk drives.
        /// </summary>
        public static List<string> GetSystemDiskDriveSerialNumbers()
        {
            return ReadWmiAll("SELECT SerialNumber FROM Win32_DiskDrive", "SerialNumber");
        }

        /// <summary>
        /// The model of the drive Windows is on.
        /// </summary>
        public static string GetSystemDiskDriveModel() => ReadSystemDisk("Model");

        public static string GetSystemDiskDriveSerialNumber() => ReadSystemDisk("SerialNumber");

        /// <summary>
        /// The MAC addresses of the Ethernet and Wi-Fi adapters.
        /// </summary>
        public static List<string> GetNetCardMacAdresses()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(mac => mac.Length > 0)
                    .ToList();
            }
            catch (NetworkInformationException ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper.GetNetCardMacAdresses failed", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// Writes the system facts to the log, off the caller's thread.
        /// </summary>
        public static Task LogAllOSInformationAsync()
        {
            return Task.Run(() =>
            {
                LogHelper.WriteLog(LogLevel.INFO, string.Format(
                    "OS: {0}; version {1} ({2}); {3}; 64-bit OS {4}, 64-bit process {5}; UI language {6}; region {7}; {8} {9}",
                    GetOperatingSystemCaption(), GetOperatingSystemVersion(), GetOperatingSystemVersionCode(), GetOSVersion(),
                    GetIs64BitOperatingSystem(), GetIs64BitProcess(), GetCurrentUILang(), GetOSRegion(),
                    GetComputerSystemManufacturer(), GetComputerSystemType()));
            });
        }

        internal static IEnumerable<ManagementObject> QueryWmi(string query)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                return searcher.Get().Cast<ManagementObject>().ToList();
            }
        }

        private static string ReadWmi(string className, string property)
        {
            return ReadWmiAll("SELECT " + property + " FROM " + className, property).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The property's non-empty values, trimmed; empty (and logged) when WMI can't answer.
        /// </summary>
        private static List<string> ReadWmiAll(string query, string property)
        {
            try
            {
                return QueryWmi(query).Select(o => o[property]?.ToString().Trim()).Where(v => !string.IsNullOrEmpty(v)).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper can't read " + property + " (" + query + ")", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// A property of the disk drive that holds the system folder's volume.
        /// </summary>
        private static string ReadSystemDisk(string property)
        {
            try
            {
                var volume = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
                foreach (var partition in QueryWmi("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + volume + "'} WHERE AssocClass = Win32_LogicalDiskToPartition"))
                {
                    foreach (var disk in QueryWmi("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
                    {
                        return disk[property]?.ToString().Trim() ?? string.Empty;
                    }
                }
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper: no disk drive holds " + volume);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "SystemEnvHelper can't read the system disk's " + property, ex);
            }
            return string.Empty;
        }
    }
}
