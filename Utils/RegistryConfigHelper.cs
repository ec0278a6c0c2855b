using System;
using Microsoft.Win32;

namespace Utils
{
    /// <summary>
    /// Values under a registry key: by default HKEY_CURRENT_USER\SOFTWARE\Lets. Callers spell the
    /// sub-key with single or doubled backslashes; RegistryKey itself (on Windows and under Mono)
    /// collapses repeated backslashes and drops a trailing one, so both name the same key.
    /// </summary>
    public static class RegistryConfigHelper
    {
        public const string DefaultSubKey = @"SOFTWARE\Lets\";

        /// <summary>
        /// The value, or defaultValue when the key or value is missing or can't be read.
        /// </summary>
        public static object GetValue(string name, object defaultValue = null, string subKey = DefaultSubKey)
        {
            return GetValue(name, defaultValue, Registry.CurrentUser, subKey);
        }

        public static object GetValue(string name, object defaultValue, RegistryKey root, string subKey)
        {
            try
            {
                using (var key = root.OpenSubKey(subKey))
                {
                    return key == null ? defaultValue : key.GetValue(name, defaultValue);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "RegistryConfigHelper.GetValue " + name + " failed", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the value, creating the key. A String value is stored as value.ToString(), as
        /// RegistryKey does on Windows (under Mono it wouldn't).
        /// </summary>
        public static void SetValue(string name, object value, RegistryValueKind kind = RegistryValueKind.String, string subKey = DefaultSubKey)
        {
            SetValue(name, value, kind, Registry.CurrentUser, subKey);
        }

        public static void SetValue(string name, object value, RegistryValueKind kind, RegistryKey root, string subKey)
        {
            try
            {
                using (var key = root.CreateSubKey(subKey))
                {
                    key.SetValue(name, kind == RegistryValueKind.String ? value?.ToString() ?? string.Empty : value, kind);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "RegistryConfigHelper.SetValue " + name + " failed", ex);
            }
        }

        public static void DeleteValue(string name, string subKey = DefaultSubKey)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(subKey, true))
                {
                    key?.DeleteValue(name, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "RegistryConfigHelper.DeleteValue " + name + " failed", ex);
            }
        }

        /// <summary>
        /// Deletes the sub-key name of root\parentPath with all it holds; a missing key is no error.
        /// </summary>
        public static void DeleteSubKeyTree(string name, RegistryKey root, string parentPath)
        {
            try
            {
                using (var key = root.OpenSubKey(parentPath, true))
                {
                    key?.DeleteSubKeyTree(name, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "RegistryConfigHelper.DeleteSubKeyTree " + name + " failed", ex);
            }
        }
    }
}
