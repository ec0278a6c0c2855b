/*
 * Runs the Windows environment checks used around startup and reports their outcomes as
 * AppEnvCheckResult objects. At startup, an ARM process architecture or a missing DLL fails the
 * launch. Before the main window opens, the code collects results for conflicting network
 * services. Other checks (ExpressVPN, WLAN AutoConfig, IPv6, hosts file, HuoRong processes, Wi-Fi
 * hotspot) can each be silenced through a named registry value that NeedToCheckNow tests for. The
 * hosts file can be swapped for an embedded template and later restored, and hotspot sharing can
 * be stopped. IsDebug forces most checks to report a problem.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;
using NorviLio.Helpers;
using NorviLio.Logging;
using NorviLio.ViewModel;
using Utils;

namespace NorviLio
{
    /// <summary>
    /// All members are static, so any state lives in the registry values and the IsDebug flag.
    /// </summary>
    public class AppEnvCheck
    {
        /// <summary>
        /// Test switch read by most checks. When true, each check that reads it reports its problem
        /// whatever the machine state, and the CheckEtcHost, CheckHuoRong and CheckHotpot boolean
        /// checks return true at once. CheckEnvProcessArchitecture does not read it.
        /// </summary>
        public static bool IsDebug = false;

        /// <summary>
        /// Hour-resolution stamp of ten digits (year, month, day, hour), written by
        /// AddNotShowAgainToRegistry. NeedToCheckNow only tests whether a value exists, so the
        /// stamp itself is never parsed in this class.
        /// </summary>
        private static string timeFormat = "yyyyMMddHH";

        /// <summary>
        /// The adapter repair runs only when the architecture check passes. The returned result is
        /// always the architecture result, so a repair problem never fails the launch.
        /// </summary>
        public static async Task<AppEnvCheckResult> CheckEnvForStartAppAsync()
        {
            var checkResult = CheckEnvProcessArchitecture();
            if (checkResult.IsSuccess)
            {
                var stepStartTime = DateTime.Now;
                App.TraceAppInitSpeed("before  AutoRepairAdapterV9");
                try
                {
                    MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.CheckAdaperV9;
                    // WhenAny caps the wait at 5000 ms. If the delay wins, the repair task keeps
                    // running unobserved. WhenAny never throws for a faulted task, so the catch
                    // below only sees exceptions thrown synchronously while setting the status or
                    // starting the repair.
                    var repairTask = NetAdapterHelper.AutoRepairAdapterV9();
                    var timeoutTask = Task.Delay(5000);
                    await Task.WhenAny(repairTask, timeoutTask);
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException("await NetAdapterHelper.AutoRepairAdapterV9 error"), ex);
                }

                App.TraceAppInitSpeed("after  AutoRepairAdapterV9", stepStartTime);
            }

            return checkResult;
        }

        /// <summary>
        /// Fails only when the running process (not merely the OS) is Arm or Arm64, so an x86 or
        /// x64 process passes. A failure here is logged and the default success result is returned.
        /// </summary>
        private static AppEnvCheckResult CheckEnvProcessArchitecture()
        {
            // Starts as success, so any exception in the check leaves the launch allowed.
            AppEnvCheckResult result = new AppEnvCheckResult(true);
            try
            {
                //当前是arm设备，且应用运行在arm设备上
                if (RuntimeInformation.ProcessArchitecture == Architecture.Arm ||
                    RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                {
                    result.IsSuccess = false;
                    result.TipTitle = Properties.Resources.KEY_CHECK_ENV_ARM_FAILED_TITLE;
                    result.TipContent = Properties.Resources.KEY_CHECK_ENV_ARM_FAILED_CONTENT;
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CheckProcessArchitecture"),
                    ex);
            }

            return result;
        }

        /// <summary>
        /// 检测进入主窗口之前可能的导致使用失败的关键信息
        /// </summary>
        public static List<AppEnvCheckResult> CheckEnvForEnterMainWindows()
        {
            // The checks here do not consult NeedToCheckNow. Each result carries its registry key
            // and a callback that writes it, and it is left to whoever shows the list to act on
            // those. The list holds at most one entry per check method: 0 to 6 entries.
            List<AppEnvCheckResult> appEnvCheckResults = new List<AppEnvCheckResult>();
            // The checks run in this fixed order, which is also the order of the returned list.
            CheckKillerAboutServices(appEnvCheckResults);
            CheckIntelConnectServices(appEnvCheckResults);
            CheckExpressConnectServices(appEnvCheckResults);
            CheckHostNetworkServices(appEnvCheckResults);
            CheckSmartByteServices(appEnvCheckResults);
            CheckClashVergeServices(appEnvCheckResults);
            return appEnvCheckResults;
        }

        /// <summary>
        /// Only the first missing DLL is named in the message even when several are missing.
        /// </summary>
        public static AppEnvCheckResult CheckEnvForInitApp()
        {
            // Success unless at least one DLL is missing. With IsDebug the list always contains
            // libwin.dll, so this fails in debug mode.
            AppEnvCheckResult result = new AppEnvCheckResult(true);


            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckSystemEnvDllNotExist");
            // System DLLs are checked before libwin.dll. If shell32.dll and libwin.dll were both
            // missing, the message would name shell32.dll.
            var dllNotExist = CheckSystemEnvDllNotExist();
            if (dllNotExist.Count > 0)
            {
                result = new AppEnvCheckResult(false, Properties.Resources.KEY_SDK_INIT_FAILED_TITLE,
                    string.Format(Properties.Resources.KEY_SDK_ERROR_1, dllNotExist.FirstOrDefault()));
            }

            App.TraceAppInitSpeed("after  CheckSystemEnvDllNotExist", stepStartTime);

            return result;
        }

        /// <summary>
        /// Returns null when there is nothing to report. That happens when the
        /// expressVPNNextCheckTime value already exists or no matching service is found, unless
        /// IsDebug is set.
        /// </summary>
        public static AppEnvCheckResult CheckExpressServiceRun()
        {
            AppEnvCheckResult appEnvCheckResult = null;
            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckExpressServiceRunning");
            var registerKey = "expressVPNNextCheckTime";
            var needCheck = NeedToCheckNow(registerKey);
            // This runs outside the try below, so an exception while enumerating services
            // propagates to the caller instead of being logged.
            bool expressVpnRunning = CheckExpressServiceRunning();
            try
            {
                // Example: with no registry value (needCheck true) and an ExpressVPN service
                // present, a failure result is built. Its callback writes the key, so later calls
                // return null even if the service is still there.
                if ((needCheck && expressVpnRunning) || IsDebug)
                {
                    appEnvCheckResult = new AppEnvCheckResult(false,
                        Properties.Resources.KEY_DETECTED_EXPRESSVPN_RUNNING_TITLE,
                        string.Format(Properties.Resources.KEY_CHECK_ENV_FAILED_OTHER_SOFTWARE_EXIST, "ExpressVPN"),
                        () => { AddNotShowAgainToRegistry(registerKey); });
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR,
                    LogAppService.serviceException("CheckEnvForEnterMainWindowsAsync"), ex);
            }

            App.TraceAppInitSpeed("after  CheckExpressServiceRunning", stepStartTime);
            return appEnvCheckResult;
        }

        /// <summary>
        /// Killer相关的服务检测
        /// killer taps
        /// killer服务
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckKillerAboutServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            // The key is only attached to the result and written by its callback. Nothing in this
            // method reads it.
            var registerKey = "killerNextCheckTime";
            //checkKillerTapExist
            bool checkKilleTapExist = NetAdapterHelper.CheckKillerTapExist();
            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckKillerEthernetCardExist");
            // The adapter check ran before stepStartTime was taken, so the first trace does not
            // measure it. stepStartTime is not reset later, so the final trace spans both steps.
            if (checkKilleTapExist || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_KILLER_TAP_EXIST_TEXT,
                    Properties.Resources.KEY_DETECTED_KILLER_TAP_EXIST_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after CheckKillerEthernetCardExist", stepStartTime);

            // Service detection is by this exact name through ServiceControllerHelper.
            bool checkKillerRunning = ServiceControllerHelper.DetectedServiceRunning("Killer NetWork Service");
            App.TraceAppInitSpeed("before  CheckKillerServiceRunning");
            if (checkKillerRunning || IsDebug)
            {
                // Dedup by title. If the adapter entry was already added, the service check adds
                // nothing. Both entries use identical texts, so at most one Killer result is ever
                // in the list.
                if (!appEnvCheckResults.Any(d => d.TipTitle == Properties.Resources.KEY_DETECTED_KILLER_TAP_EXIST_TEXT))
                {
                    appEnvCheckResults.Add(new AppEnvCheckResult(false,
                        Properties.Resources.KEY_DETECTED_KILLER_TAP_EXIST_TEXT,
                        Properties.Resources.KEY_DETECTED_KILLER_TAP_EXIST_TEXT,
                        Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                        {
                            AddNotShowAgainToRegistry(registerKey);
                        }, registerKey));
                }
            }

            App.TraceAppInitSpeed("after  CheckKillerServiceRunning", stepStartTime);
        }

        /// <summary>
        /// IntelConnectivityServiceRunning
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckIntelConnectServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            // The key is attached to the result and written only by its callback.
            var registerKey = "intelConnectivityServiceNextCheckTime";
            // Short-circuit OR: lookups stop at the first running name, so later names are queried
            // only if earlier ones are not running.
            var isRunning = ServiceControllerHelper.DetectedServiceRunning("Intel Connectivity Network Service") ||
                            ServiceControllerHelper.DetectedServiceRunning("Intel Connectivity Service") ||
                            ServiceControllerHelper.DetectedServiceRunning("IntelConnect Service");
            App.TraceAppInitSpeed("before  CheckIntelConnectivityServiceRunning");


            if (isRunning || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_INTEL_CONNECT_TEXT,
                    Properties.Resources.KEY_DETECTED_INTEL_CONNECT_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after  CheckIntelConnectivityServiceRunning", DateTime.Now);
        }

        /// <summary>
        /// ExpressConnectNetworkService:
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckExpressConnectServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            var registerKey = "expressconnectNetworkServiceNextCheckTime";
            // One exact service name is checked, and a running service yields a single result with
            // this method's key.
            bool isRunning = ServiceControllerHelper.DetectedServiceRunning("ExpressConnect Network Service");
            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckExpressConnectServiceRunning");
            if (isRunning || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_EXPRESS_CONNECT_TEXT,
                    Properties.Resources.KEY_DETECTED_EXPRESS_CONNECT_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after  CheckExpressConnectServiceRunning", stepStartTime);
        }

        /// <summary>
        /// Host Network Service:
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckHostNetworkServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            var registerKey = "hostNetworkServiceNextCheckTime";
            // Reported like the other conflicting services: one result with the
            // hostNetworkServiceNextCheckTime key in its callback.
            bool isRunning = ServiceControllerHelper.DetectedServiceRunning("Host Network Service");

            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckHostNetworkServiceRunning");
            if (isRunning || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_HOST_NETWORK_TEXT,
                    Properties.Resources.KEY_DETECTED_HOST_NETWORK_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after  CheckHostNetworkServiceRunning", stepStartTime);
        }


        /// <summary>
        /// SmartByte Network Service:
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckSmartByteServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            // Only logs whether the x64 service's registry DisplayName mentions SmartByte. The
            // decision below rests solely on the two running-service lookups.
            CheckSmartByteExist();
            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckSmartByteExist");
            var registerKey = "smartbyteNextCheckTime";
            // Either the plain or the x64 service name running is enough. The second lookup is
            // skipped when the first one matches.
            var isRunning = ServiceControllerHelper.DetectedServiceRunning("SmartByte Network Service") ||
                            ServiceControllerHelper.DetectedServiceRunning("SmartByte Network Service x64");
            if (isRunning || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_SMART_BYTE_TEXT,
                    Properties.Resources.KEY_DETECTED_SMART_BYTE_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after  CheckSmartByteExist", stepStartTime);
        }

        /// <summary>
        /// Clash Verge Service:
        /// </summary>
        /// <param name="appEnvCheckResults"></param>
        private static void CheckClashVergeServices(List<AppEnvCheckResult> appEnvCheckResults)
        {
            var registerKey = "clashVergeServiceNextCheckTime";
            // Same pattern as the other service checks: one exact name, one result, and a callback
            // that records clashVergeServiceNextCheckTime.
            bool isRunning = ServiceControllerHelper.DetectedServiceRunning("Clash Verge Service");

            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckClashVergeServicesRunning");
            if (isRunning || IsDebug)
            {
                appEnvCheckResults.Add(new AppEnvCheckResult(false,
                    Properties.Resources.KEY_DETECTED_CLASH_VERGE_TEXT,
                    Properties.Resources.KEY_DETECTED_CLASH_VERGE_TEXT,
                    Properties.Resources.KEY_URL_HELPER_ENV_CHECK_SERVICES, () =>
                    {
                        AddNotShowAgainToRegistry(registerKey);
                    }, registerKey));
            }

            App.TraceAppInitSpeed("after  CheckClashVergeServicesRunning", stepStartTime);
        }

        /// <summary>
        /// Reversed polarity compared with the conflict checks: a result is produced when the
        /// service is not running. It returns null when the service runs or the
        /// wlanAutoConfigNextCheckTime value exists, unless IsDebug is set.
        /// </summary>
        public static AppEnvCheckResult CheckWlanAutoConfigServiceRunning(
        )
        {
            var registerKey = "wlanAutoConfigNextCheckTime";
            var serviceName = "WLAN AutoConfig";
            bool isRunning = ServiceControllerHelper.DetectedServiceRunning(serviceName);
            bool needCheck = NeedToCheckNow(registerKey);
            var stepStartTime = DateTime.Now;
            App.TraceAppInitSpeed("before  CheckWlanAutoConfigServiceRunning");
            AppEnvCheckResult appEnvCheckResult = null;
            try
            {
                // Both the running state and the registry gate were read before the try, so an
                // exception from either is not caught here.
                if ((needCheck && !isRunning) || IsDebug)
                {
                    // ServiceControllerHelper.OpenService is called on the service before the
                    // result is built, and it runs on every call that reaches this branch,
                    // including debug runs.
                    ServiceControllerHelper.OpenService(serviceName);
                    appEnvCheckResult = new AppEnvCheckResult(false,
                        Properties.Resources.KEY_DETECTED_WLAN_AUTOCONFIG_RUNNNING_TITLE,
                        Properties.Resources.KEY_DETECTED_WLAN_AUTOCONFIG_RUNNNING_CONTENT,
                        () =>
                        {
                            AddNotShowAgainToRegistry(registerKey);
                        });
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR,
                    LogAppService.serviceException("CheckEnvForEnterMainWindowsAsync"), ex);
            }

            App.TraceAppInitSpeed("after  CheckHostNetworkServiceRunning", stepStartTime);
            return appEnvCheckResult;
        }


        /// <summary>
        /// Returns null when the IPv6NextCheckTime value exists or IPv6 is not reported. Otherwise
        /// it returns a failure result whose callback writes that same key, which silences this
        /// check afterwards.
        /// </summary>
        public static AppEnvCheckResult CheckIpv6()
        {
            AppEnvCheckResult appEnvCheckResult = null;
            try
            {
                if (NeedToCheckNow("IPv6NextCheckTime") || IsDebug)
                {
                    var stepStartTime = DateTime.Now;
                    App.TraceAppInitSpeed("before  WinDLL_IsNetIPv6");
                    // The flag is compared with the numeric value 1, not the character '1'. Any
                    // other value is logged and treated as IPv4.
                    char ipv6Flag = DLLInterface.IsNetIPv6();
                    LogHelper.WriteLog(LogLevel.ERROR, "Internet protocol version: " + (ipv6Flag == 1 ? "IPv6" : "IPv4"));
                    if (ipv6Flag == 1 || IsDebug)
                    {
                        appEnvCheckResult = new AppEnvCheckResult(false,
                            Properties.Resources.KEY_DETECTED_IPV6_ENABLE_TITLE,
                            Properties.Resources.KEY_CHECK_ENV_FAILED_IP_V6_TIP,
                            Properties.Resources.KEY_URL_HELPER_ENV_IP_V6, () =>
                            {
                                AddNotShowAgainToRegistry("IPv6NextCheckTime"); //保存下次检测时间
                            });
                    }

                    App.TraceAppInitSpeed("after  WinDLL_IsNetIPv6", stepStartTime);
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CheckEnvForOpenVpnAsync"), ex);
            }


            return appEnvCheckResult;
        }

        /// <summary>
        /// Catches only what escapes NeedToCheckHostsNow or CalcEtcHostLines and returns false
        /// then. CalcEtcHostLines already turns its own failures into 0.
        /// </summary>
        public static bool CheckEtcHost()
        {
            if (IsDebug)
            {
                return true;
            }

            try
            {
                // Short-circuit: the hosts file is read only while hostsFileNextCheckTime is
                // absent. Example: 12 counted lines gives true, and exactly 10 gives false,
                // because the test is strictly greater than 10.
                return NeedToCheckHostsNow() && CalcEtcHostLines() > 10;
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CheckEnvForOpenVpnAsync"), ex);
            }

            return false;
        }

        /// <summary>
        /// True if any of the listed processes is running and huoRongNextCheckTime is absent. False
        /// when the key exists or on any exception.
        /// </summary>
        public static bool CheckHuoRong()
        {
            if (IsDebug)
            {
                return true;
            }

            try
            {
                if (NeedToCheckNow("huoRongNextCheckTime"))
                {
                    bool result = false;
                    List<string> huoRongProcessNames = new List<string>();
                    huoRongProcessNames.Add("HipsDaemon");
                    huoRongProcessNames.Add("HipsTray");
                    huoRongProcessNames.Add("wsctrlsvc");
                    foreach (var item in huoRongProcessNames)
                    {
                        // GetProcessesByName takes names without the .exe suffix. The loop stops
                        // at the first name that has at least one process.
                        if (System.Diagnostics.Process.GetProcessesByName(item).Length > 0)
                        {
                            result = true;
                            break;
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("Failed to check HuoRong"),
                    ex);
            }

            return false;
        }

        /// <summary>
        /// Returns false without touching the network APIs once hotpotNextCheckTime exists.
        /// Otherwise the result is whatever CheckWifiHotspotEnable reports.
        /// </summary>
        public static async Task<bool> CheckHotpot()
        {
            if (IsDebug)
            {
                return true;
            }

            try
            {
                bool isRunning = NeedToCheckHotpotNow();
                if (isRunning)
                {
                    isRunning = await CheckWifiHotspotEnable();
                }

                return isRunning;
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CheckEnvForOpenVpnAsync"),
                    ex);
            }

            return false;
        }

        /// <summary>
        /// 用户选择了不再提示后，不再进行检测
        /// </summary>
        /// <param name="registrykey"></param>
        /// <returns></returns>
        public static bool NeedToCheckNow(string registrykey)
        {
            // Only whether a value exists matters: a missing value (null) means check now. Any
            // stored value, whatever time it holds, disables the check until the value is deleted,
            // as SetCheckLocalNetworkConnectionNow does through RemoveNextCheckTime.
            var date = Utils.RegistryConfigHelper.GetValue(registrykey);
            if (date == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites any earlier value for the key. InvariantCulture keeps the stamp in the
        /// Gregorian calendar with ASCII digits whatever the user's culture.
        /// </summary>
        public static void AddNotShowAgainToRegistry(string registryKey)
        {
            var currentDatetime = DateTime.Now;
            Utils.RegistryConfigHelper.SetValue(registryKey, currentDatetime.ToString(timeFormat,
                CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The only removal path in this class, used by SetCheckLocalNetworkConnectionNow to make
        /// NeedToCheckNow return true again for that key.
        /// </summary>
        private static void RemoveNextCheckTime(string registryKey)
        {
            Utils.RegistryConfigHelper.DeleteValue(registryKey, @"SOFTWARE\\Lets\\");
        }

        /// <summary>
        /// Thin wrappers keep the hosts key name in one place for the check (here) and the
        /// silencing call below.
        /// </summary>
        private static bool NeedToCheckHostsNow()
        {
            return NeedToCheckNow("hostsFileNextCheckTime");
        }

        public static void SetNotCheckHostsForNext14Days()
        {
            AddNotShowAgainToRegistry("hostsFileNextCheckTime");
        }

        /// <summary>
        /// Returns 0 when the file is missing or cannot be read. On an access-denied error it tries
        /// to grant full control to Administrators and read access to the current user and clear
        /// read-only, then reads once more.
        /// </summary>
        private static int CalcEtcHostLines()
        {
            // Stays 0 unless one of the two reads completes.
            int lineCount = 0;
            try
            {
                // Environment.SystemDirectory is the system folder, for example under the Windows
                // directory, so this targets the system hosts file.
                string hostFilePath = Environment.SystemDirectory + "\\drivers\\etc\\hosts";
                try
                {
                    lineCount = CalcEtcHostLines(hostFilePath);
                }
                catch (IOException ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CalcEtcHostLines error 1"), ex);
                }
                catch (UnauthorizedAccessException ex2)
                {
                    // Access denied on the first read triggers the ACL change. An IOException does
                    // not, and simply leaves the count at 0.
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CalcEtcHostLines error 2"),
                        ex2);
                    // Rules are added to the file's existing ACL and written back, then the
                    // read-only attribute is cleared. Writing the ACL needs rights the process may
                    // lack. An exception other than ArgumentException here jumps to the outer
                    // catch and skips the second read.
                    try
                    {
                        FileSecurity accessControl = File.GetAccessControl(hostFilePath);
                        accessControl.AddAccessRule(new FileSystemAccessRule(
                            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                            FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit,
                            AccessControlType.Allow));
                        accessControl.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().Name,
                            FileSystemRights.Read, InheritanceFlags.None, PropagationFlags.NoPropagateInherit,
                            AccessControlType.Allow));
                        File.SetAccessControl(hostFilePath, accessControl);
                        var fileAttributes = File.GetAttributes(hostFilePath);
                        if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileAttributes = fileAttributes & ~FileAttributes.ReadOnly;
                            File.SetAttributes(hostFilePath, fileAttributes);
                        }
                    }
                    catch (ArgumentException ex3)
                    {
                        // An ArgumentException while building or applying the rules is logged, and
                        // the second read is still attempted.
                        LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CalcEtcHostLines error 3"),
                            ex3);
                    }

                    // If this retry also fails, the exception reaches the outer catch and 0 is
                    // returned.
                    lineCount = CalcEtcHostLines(hostFilePath);
                }
            }
            catch (Exception ex4)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("CalcEtcHostLines error 4"), ex4);
            }

            return lineCount;
        }

        /// <summary>
        /// Returns 0 for a missing file. Read and write sharing lets the file be read while another
        /// process holds it open for writing.
        /// </summary>
        private static int CalcEtcHostLines(string fileName)
        {
            int lineCount = 0;
            if (File.Exists(fileName))
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read,
                           FileShare.ReadWrite))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream, System.Text.Encoding.Default))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            string line = streamReader.ReadLine();
                            if (line.IndexOf("#") != 0 && !string.IsNullOrEmpty(line.Trim()))
                            {
                                lineCount++;
                            }
                        }
                    }
                }
            }

            return lineCount;
        }

        /// <summary>
        /// Three steps in order: remove any old backup, move the current hosts file to the backup
        /// name, then write the embedded template as the new hosts file. Any failure in the first
        /// two steps returns false before later steps run. ResetHostFile undoes this through the
        /// same backup path.
        /// </summary>
        public static bool CleanUpHostFile()
        {
            string hostFilePath = Environment.SystemDirectory + "\\drivers\\etc\\hosts";
            string backHostFile = Environment.SystemDirectory + "\\drivers\\etc\\hosts.norvilio.bak";

            // An existing backup is deleted first because File.Move fails when the destination
            // exists. Without this, the move below would throw on a second clean-up.
            if (File.Exists(backHostFile))
            {
                try
                {
                    // Failures other than access denied (for example a locked file) go straight to
                    // the outer catch and return false.
                    File.Delete(backHostFile);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException(
                            "Failed 1 to delete host bak file. Try to set access and security and delete it"),
                        ex);
                    // Full control is granted to both Administrators and the current user, which
                    // is wider than the read access used in CalcEtcHostLines, because the goal
                    // here is deletion.
                    try
                    {
                        FileSecurity accessControl = File.GetAccessControl(backHostFile);
                        accessControl.AddAccessRule(new FileSystemAccessRule(
                            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                            FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit,
                            AccessControlType.Allow));
                        accessControl.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().Name,
                            FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit,
                            AccessControlType.Allow));
                        File.SetAccessControl(backHostFile, accessControl);
                        var fileAttributes = File.GetAttributes(backHostFile);
                        if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileAttributes = fileAttributes & ~FileAttributes.ReadOnly;
                            File.SetAttributes(backHostFile, fileAttributes);
                        }
                    }
                    catch (ArgumentException ex3)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR,
                            LogAppService.serviceException("Failed 3 to delete host bak file error"), ex3);
                        return false;
                    }
                    catch (Exception ex31)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR,
                            LogAppService.serviceException("Failed 5 to delete host bak file"), ex31);
                        return false;
                    }

                    // Second delete attempt after the ACL and attribute changes. Failing again
                    // returns false, leaving the original hosts file unmoved.
                    try
                    {
                        File.Delete(backHostFile);
                    }
                    catch (Exception ex3)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR,
                            LogAppService.serviceException("Failed 4 to delete host bak file"), ex3);
                        return false;
                    }
                }
                catch (Exception ex2)
                {
                    LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException("Failed 2 to delete host bak file: " + backHostFile), ex2);
                    return false;
                }
            }


            try
            {
                if (File.Exists(hostFilePath))
                {
                    // A missing hosts file is not an error. The method goes on to write the
                    // template.
                    File.Move(hostFilePath, backHostFile);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR,
                    LogAppService.serviceException(string.Format("Failed to move {0} to {1}", hostFilePath,
                        backHostFile)), ex);
                return false;
            }

            try
            {
                // The template is located by name suffix among the executing assembly's manifest
                // resources, taking the first resource that ends with hosts.template.
                Assembly assembly = Assembly.GetExecutingAssembly();
                // 查找嵌入资源
                string hostsResource = assembly.GetManifestResourceNames()
                    .FirstOrDefault(s => s.EndsWith("hosts.template"));
                // If no such resource exists, nothing is written and true is still returned. At
                // that point the original file may already sit at the backup path with no hosts
                // file left in place.
                if (!string.IsNullOrEmpty(hostsResource))
                {
                    // 读取嵌入的 hosts 文件内容
                    using (var stream = assembly.GetManifestResourceStream(hostsResource))
                    using (var reader = new StreamReader(stream))
                    {
                        // The content is read as text with StreamReader's default decoding and
                        // written back with StreamWriter's default encoding. FileMode.Create
                        // truncates any file at the path.
                        string content = reader.ReadToEnd();

                        // 将内容写入 %windir%\system32\drivers\etc\hosts
                        using (var fileStream = new FileStream(hostFilePath, FileMode.Create))
                        using (var writer = new StreamWriter(fileStream))
                        {
                            writer.Write(content);
                            writer.Flush();
                        }
                    }
                }


                // Reached after a successful move and either a completed write or no template
                // found.
                return true;
            }
            catch (System.Exception ex)
            {
                Utils.LogHelper.WriteLog(LogLevel.ERROR,
                    LogAppService.serviceException("Failed to rewrite " + hostFilePath), ex);
                return false;
            }
        }

        /// <summary>
        /// Restores the backup made by CleanUpHostFile, but only when a backup exists. Otherwise
        /// the current hosts file is left untouched. Failures are logged, not returned.
        /// </summary>
        public static void ResetHostFile()
        {
            string hostFilePath = Environment.SystemDirectory + "\\drivers\\etc\\hosts";
            string backHostFile = Environment.SystemDirectory + "\\drivers\\etc\\hosts.norvilio.bak";
            try
            {
                if (File.Exists(backHostFile))
                {
                    if (File.Exists(hostFilePath))
                    {
                        try
                        {
                            // The current hosts file has to be removed first because File.Move
                            // does not overwrite an existing destination.
                            File.Delete(hostFilePath);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // On access denied, the only remedy tried is clearing read-only and
                            // deleting again. An exception from that retry is not caught by the
                            // sibling catch below. It goes to the outer catch, which skips the
                            // move.
                            var fileAttributes = File.GetAttributes(hostFilePath);
                            if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                fileAttributes = fileAttributes & ~FileAttributes.ReadOnly;
                                File.SetAttributes(hostFilePath, fileAttributes);
                                File.Delete(hostFilePath);
                            }
                            else
                            {
                                LogHelper.WriteLog(LogLevel.ERROR,
                                    LogAppService.serviceException("Failed 1 to delete host file: " +
                                                                   hostFilePath), ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.ERROR,
                                LogAppService.serviceException("Failed 2 to delete host file: " +
                                                               hostFilePath), ex);
                        }
                    }

                    // If the delete above failed and was only logged, hosts still exists, so this
                    // throws, the outer catch logs it, and the backup stays in place.
                    File.Move(backHostFile, hostFilePath);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("ResetHostFile error"), ex);
            }
        }

        /// <summary>
        /// Hotspot gate and its silencing call share the hotpotNextCheckTime key, the same pattern
        /// as the hosts wrappers.
        /// </summary>
        private static bool NeedToCheckHotpotNow()
        {
            return NeedToCheckNow("hotpotNextCheckTime");
        }

        public static void SetNotCheckHotpotForNext14Days()
        {
            AddNotShowAgainToRegistry("hotpotNextCheckTime");
        }

        /// <summary>
        /// Combines two probes with OR, so either one reporting an active hotspot is enough. Each
        /// probe's failure is logged and counts as false.
        /// </summary>
        private static async Task<bool> CheckWifiHotspotEnable()
        {
            bool isEnableByApi = false;
            bool isEnableByCommand = false;
            bool isEnableByNetworkInterfaces = false;
            // Task.Run with an async lambda returns a task that completes only after the inner
            // awaits finish, so both flags are final before they are logged and combined.
            await Task.Run(async () =>
            {
                // The WinRT tethering API is only called when the OS version code is at least 10.
                // The netsh probe below runs on every version.
                if (SystemEnvHelper.GetOperatingSystemVersionCode() >= 10)
                {
                    try
                    {
                        isEnableByApi = await CheckWifiHotspotEnableByApi();
                    }
                    catch (Exception ex)
                    {
                        Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Failed to exec {nameof(CheckWifiHotspotEnableByApi)}"),
                            ex);
                    }
                }

                try
                {
                    isEnableByCommand = await CheckWifiHotspotEnableByCommand();
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException(
                            $"Failed to exec {nameof(CheckWifiHotspotEnableByCommand)}"), ex);
                }
            });
            Utils.LogHelper.WriteLog(LogLevel.ERROR,
                "isEnableByApi = " + isEnableByApi.ToString() + "; isEnableByCommand = " +
                isEnableByCommand.ToString() + "; isEnableByNetworkInterfaces = " +
                isEnableByNetworkInterfaces.ToString());
            // Example: API false and command true gives true. The network-interfaces flag is
            // logged but not part of the result.
            return isEnableByApi || isEnableByCommand;
        }

        /// <summary>
        /// Scans every connection profile and returns true at the first one whose tethering state
        /// is On.
        /// </summary>
        private static async Task<bool> CheckWifiHotspotEnableByApi()
        {
            bool isEnableByApi = false;
            await Task.Run(() =>
            {
                try
                {
                    if (SystemEnvHelper.GetOperatingSystemVersionCode() >= 10)
                    {
                        var connectionProfiles = Windows.Networking.Connectivity.NetworkInformation.GetConnectionProfiles();
                        // An exception from any profile ends the whole loop through the catch
                        // below, so later profiles are not checked, and the result stays false
                        // unless an earlier profile already matched.
                        foreach (var connection in connectionProfiles)
                        {
                            var tetheringManager =
                                NetworkOperatorTetheringManager.CreateFromConnectionProfile(connection);
                            var configuration = tetheringManager.GetCurrentAccessPointConfiguration();
                            if (tetheringManager.TetheringOperationalState ==
                                TetheringOperationalState.On)
                            {
                                isEnableByApi = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Failed to exec {nameof(CheckWifiHotspotEnableByApi)}"),ex);
                }
            });
            return isEnableByApi;
        }

        /// <summary>
        /// The netsh output is only logged. The decision comes from
        /// HostednetworkHelper.GetHotSpotState, not from parsing that output here.
        /// </summary>
        private static async Task<bool> CheckWifiHotspotEnableByCommand()
        {
            bool isEnableByCommand = false;
            await Task.Run(async () =>
            {
                try
                {
                    string cmdString0 = "netsh wlan show hostednetwork";
                    string hotManagement = await CMDHelper.RunCmdAsync(cmdString0);
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        "check wifi hostednetwork command = " + cmdString0 + "\r\nresult: " + hotManagement);
                    // Only the On state counts. Any other state leaves the result false.
                    if (Utils.HostednetworkHelper.GetHotSpotState() ==
                        Utils.HostednetworkHelper.HotSpotState.on)
                    {
                        isEnableByCommand = true;
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException(
                            $"Failed to exec {nameof(CheckWifiHotspotEnableByCommand)}"), ex);
                }
            });
            return isEnableByCommand;
        }

        /// <summary>
        /// Tries both stop paths in order: the tethering API (on version 10 or later), then netsh.
        /// An API failure is logged and does not prevent the netsh stop.
        /// </summary>
        public static async Task StopWifiHotspotEnable()
        {
            await Task.Run(async () =>
            {
                try
                {
                    if (SystemEnvHelper.GetOperatingSystemVersionCode() >= 10)
                    {
                        try
                        {
                            await StopWifiHotspotEnableByApi();
                        }
                        catch (Exception ex)
                        {
                            Utils.LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Failed to exec {nameof(StopWifiHotspotEnableByApi)}"),ex);
                        }
                    }

                    // StopWifiHotspotEnableByCommand has no catch of its own, so its exceptions
                    // end up in the outer catch below.
                    await StopWifiHotspotEnableByCommand();
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException($"Failed to exec {nameof(StopWifiHotspotEnable)}"), ex);
                }
            });
        }

        /// <summary>
        /// Unlike the check, this does not stop at the first match: it stops tethering on every
        /// profile reporting On. An exception on one profile still ends the loop.
        /// </summary>
        private static async Task StopWifiHotspotEnableByApi()
        {
            await Task.Run(async () =>
            {
                try
                {
                    if (SystemEnvHelper.GetOperatingSystemVersionCode() >= 10)
                    {
                        var connectionProfiles = Windows.Networking.Connectivity.NetworkInformation.GetConnectionProfiles();
                        foreach (var connection in connectionProfiles)
                        {
                            var tetheringManager =
                                NetworkOperatorTetheringManager.CreateFromConnectionProfile(connection);
                            var configuration = tetheringManager.GetCurrentAccessPointConfiguration();
                            if (tetheringManager.TetheringOperationalState ==
                                TetheringOperationalState.On)
                            {
                                // Each stop is awaited before the next profile is examined.
                                await tetheringManager.StopTetheringAsync();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(LogLevel.ERROR,
                        LogAppService.serviceException($"Failed to exec {nameof(StopWifiHotspotEnableByApi)}"), ex);
                }
            });
        }

        /// <summary>
        /// Runs netsh to stop the hosted network and logs its output. Exceptions propagate to the
        /// caller.
        /// </summary>
        private static async Task StopWifiHotspotEnableByCommand()
        {
            await Task.Run(async () =>
            {
                string cmdString0 = "netsh wlan stop hostednetwork";
                string hotManagement = await CMDHelper.RunCmdAsync(cmdString0);
                Utils.LogHelper.WriteLog(LogLevel.ERROR,
                    "stop wifi hostednetwork command = " + cmdString0 + "\r\nresult: " + hotManagement);
            });
        }

        /// <summary>
        /// Matches any service whose display name contains "expressvpn" in a case-insensitive way,
        /// whatever its status, so an installed but stopped service also counts. GetServices does
        /// not list device-driver services.
        /// </summary>
        private static bool CheckExpressServiceRunning()
        {
            var services = ServiceController.GetServices();
            foreach (var service in services)
            {
                if (service.DisplayName.ToLower().Contains("ExpressVPN".ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the names of missing DLLs in check order, or an empty list when all are present.
        /// </summary>
        private static List<string> CheckSystemEnvDllNotExist()
        {
            List<string> result = new List<string>();
            var dllLists = new List<string>();
            dllLists.Add("shell32.dll");
            dllLists.Add("crypt32.dll");
            dllLists.Add("kernel32.dll");
            dllLists.Add("dnsapi.dll");
            dllLists.Add("user32.dll");
            dllLists.Add("iphlpapi.dll");
            dllLists.Add("advapi32.dll");
            dllLists.Add("mswsock.dll");
            // Eight system libraries are looked up only in the system directory. DLLs found
            // elsewhere on the search path do not count.
            foreach (var dll in dllLists)
            {
                if (!File.Exists(Path.Combine(Environment.SystemDirectory, dll)))
                {
                    result.Add(dll);
                }
            }

            var currentDllLists = new List<string>();
            currentDllLists.Add("libwin.dll");
            foreach (var dll in currentDllLists)
            {
                // libwin.dll is looked up in the process's current working directory, which can
                // differ from the executable's folder when the app is launched from elsewhere.
                if (!File.Exists(Path.Combine(Environment.CurrentDirectory, dll)))
                {
                    result.Add(dll);
                }
            }

            // The debug entry is appended even if libwin.dll was already missing, so the list can
            // then contain it twice.
            if (AppEnvCheck.IsDebug)
            {
                result.Add("libwin.dll");
            }

            return result;
        }

        private static bool CheckSmartByteExist()
        {
            bool result = false;
            // Reads DisplayName from the x64 SmartByte service key under HKEY_LOCAL_MACHINE. A
            // missing key or value yields null and therefore false.
            string softName =
                (string)Utils.RegistryConfigHelper.GetValue("DisplayName", "", Registry.LocalMachine,
                    "SYSTEM\\CurrentControlSet\\Services\\SmartByte Network Service x64");
            // A DisplayName without "smartbyte" counts as absent.
            if (softName != null && softName.ToLower().Contains("smartbyte".ToLower()))
            {
                result = true;
            }

            Utils.LogHelper.WriteLog(LogLevel.ERROR, string.Format("CheckSmartByteExist isExist: {0}", result));
            return result;
        }

        /// <summary>
        /// Writes huoRongNextCheckTime, after which CheckHuoRong returns false while the value
        /// exists.
        /// </summary>
        public static void SetNotCheckHuoRongForNext14Days()
        {
            AddNotShowAgainToRegistry("huoRongNextCheckTime");
        }

        /// <summary>
        /// Same existence test as the other gates, for the localNetworkConnectionNextCheckTime key.
        /// </summary>
        public static bool NeedToCheckLocalNetworkConnetionNow()
        {
            return NeedToCheckNow("localNetworkConnectionNextCheckTime");
        }

        public static void SetNotCheckLocalNetworkConnectionForNext14Days()
        {
            AddNotShowAgainToRegistry("localNetworkConnectionNextCheckTime");
        }

        /// <summary>
        /// Deleting the value makes NeedToCheckLocalNetworkConnetionNow return true again. This is
        /// the only re-enable path among the gates here.
        /// </summary>
        public static void SetCheckLocalNetworkConnectionNow()
        {
            RemoveNextCheckTime("localNetworkConnectionNextCheckTime");
        }

        /// <summary>
        /// async void, so callers cannot await it, and an exception after the first await is not
        /// returned to any caller. It checks for a firewall exception for the exe in the current
        /// working directory.
        /// </summary>
        private static async void AddAppIntoFirewallWhitePepar()
        {
            string appDirectory = Environment.CurrentDirectory;
            var isExit = await NetFwTypeLibHelper.CheckExceptionByCom(appDirectory + "\\JalneRix.exe");
            // When the check reports no exception, any existing entry is removed before one is
            // added, so repeated runs do not stack duplicate entries.
            if (!isExit)
            {
                NetFwTypeLibHelper.RemoveExceptionByCom(appDirectory + "\\JalneRix.exe");
                NetFwTypeLibHelper.AddExceptionByCom(appDirectory + "\\JalneRix.exe");
            }
        }
    }
}
