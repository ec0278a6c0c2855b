/*
 * Wraps the native VPN library behind DLLInterface. It covers initialization, API warm-up,
 * opening, updating and closing the tunnel, log routing and the log level. Each call turns a
 * library result code into a bool plus an ErrorInfoObject from ErrorInfoService. SDKInit hands the
 * library the static callback fields defined here; they log events, show dialogs and notifications
 * through MainViewModel, persist flags in the cache and registry, and restart the tunnel. The
 * success and state-change callbacks move their work onto the thread pool so the library's calling
 * thread returns at once. Static state links both sides: OpenVPN records the start type and
 * selected node and clears the same-country flag, which the callbacks later read to decide on
 * prompts and reconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NorviLio.DI;
using NorviLio.Enums;
using NorviLio.Logging;
using NorviLio.Model;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.View.Converters;
using NorviLio.View.MessageBox;
using NorviLio.ViewModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// 调用Win sdk操作类
    /// </summary>
    public class DLLHelper
    {
        /// <summary>
        /// 当前启动VPN类型
        /// </summary>
        private static StartVPNTypes _startVPNType = StartVPNTypes.StartByButton;

        /// <summary>
        /// 当前关闭VPN类型
        /// </summary>
        private static StartVPNTypes _closeVPNType = StartVPNTypes.StartByButton;

        /// <summary>
        /// Carries the user-facing text and follow-up flags for a failed library call. Failure
        /// paths get one from ErrorInfoService.GetErrorInfo, which is passed the raw code and a
        /// fallback resource key; success paths return the parameterless form instead.
        /// </summary>
        public class ErrorInfoObject
        {
            /// <summary>
            /// 错误的视提示信息
            /// </summary>
            public string ErrorStr
            {
                get;
                private set;
            }

            /// <summary>
            /// 错误类型,是否需要重启应用
            /// </summary>
            public bool IsNeedRebotApp
            {
                get;
                private set;
            }

            /// <summary>
            /// 错误类型,是否需要重启系统
            /// </summary>
            public bool IsNeedRebootOS
            {
                get;
                private set;
            }

            /// <summary>
            /// 错误类型,是否需要联系客服
            /// </summary>
            public bool IsNeedContactCustomer
            {
                get;
                private set;
            }

            /// <summary>
            /// 错误号
            /// </summary>
            public int ErrorCode
            {
                // Get-only, so only the five-argument constructor can assign it; the parameterless
                // constructor leaves it at 0, while the other properties keep private setters.
                get;
            }

            public ErrorInfoObject(string errorStr, bool isNeedRebotApp, bool isNeedRebootOS,
                bool isNeedContactCustomer, int errorCode)
            {
                ErrorStr = errorStr;
                IsNeedRebotApp = isNeedRebotApp;
                IsNeedRebootOS = isNeedRebootOS;
                IsNeedContactCustomer = isNeedContactCustomer;
                ErrorCode = errorCode;
            }

            /// <summary>
            /// Every success path in this class returns this form, with ErrorStr left null and all
            /// flags false, so callers should check the tuple's bool before reading ErrorStr.
            /// </summary>
            public ErrorInfoObject()
            {

            }
        }

        /// <summary>
        /// 设置log级别
        /// </summary>
        /// <param name="logLevel"></param>
        public static void SetLogLevel(LogLevel logLevel)
        {
            // Applies the level to the native library at once, then persists it so
            // SDKLowlevelInit, through readLogLevel, can start with the same level; a level other
            // than INFO is kept for one hour only.
            LogHelper.WriteLog(LogLevel.INFO, "SetLogLevel：logLevel = " + logLevel);
            DLLInterface.SetLogLevel(logLevel.ToDescriptionString());
            saveLogLevel(logLevel);
        }

        /// <summary>
        /// 处理系统消息
        /// </summary>
        /// <param name="winMessageTypes"></param>
        public static void HandleWinMessage(WinMessageTypes winMessageTypes)
        {
            // Runs on the caller's thread and blocks it until the library returns;
            // HandleWinMessageAsync makes the same call on the thread pool.
            LogHelper.WriteLog(LogLevel.INFO, @"Call WinDLL_HandleWinMessage：" + winMessageTypes.ToDescriptionString());
            DLLInterface.HandleWinMessage(winMessageTypes.ToDescriptionString());
        }

        public static async Task HandleWinMessageAsync(WinMessageTypes winMessageTypes)
        {
            // NOTE 睡眠唤醒时长会造成UI线程卡顿 Task.Run是为了防止卡顿(虽然底层Win线程争抢资源还会造成看似非UI线程的卡顿)
            await Task.Run(() =>
            {
                // Both the log line and the library call run inside the pool task, so the awaiting
                // caller resumes only after the library returns.
                LogHelper.WriteLog(LogLevel.INFO, @"Call WinDLL_HandleWinMessage：" + winMessageTypes.ToDescriptionString());
                DLLInterface.HandleWinMessage(winMessageTypes.ToDescriptionString());
            });
        }

        /// <summary>
        /// 当前启动VPN类型
        /// </summary>
        public static StartVPNTypes StartVPNType
        {
            // Written by OpenVPN on every start and read back when this class restarts the tunnel
            // by itself (the disconnected branch of OnStateChangedAction and the TCP connection
            // limit restart), so those restarts reuse the type of the last start.
            get => _startVPNType;
            set
            {
                if (_startVPNType != value)
                {
                    _startVPNType = value;
                }
            }
        }

        /// <summary>
        /// 关闭VPN类型
        /// </summary>
        public static StartVPNTypes CloseVPNType
        {
            // Written by CloseVPN, CloseVPNSync and by the failure callback for errno 102, which
            // marks the close as StartByAuto.
            get => _closeVPNType;
            set
            {
                if (_closeVPNType != value)
                {
                    _closeVPNType = value;
                }
            }
        }

        /// <summary>
        /// 开启VPN
        /// </summary>
        /// <param name="startVPNType">启动类型</param>
        /// <param name="vpnConnectConfig">vpn连接参数配置</param>
        /// <returns>启动VPN是否成功 | 错误类型 | 错误答问提示信息</returns>
        public static Tuple<bool, int, ErrorInfoObject> OpenVPN(StartVPNTypes startVPNType,
            MainViewModel.VPNConnectConfig vpnConnectConfig)
        {
            // These three resets happen before the library call, so they take effect even when the
            // open fails: the start type, the link start time that the crash callback writes to
            // the registry, and the error number that the failure callback overwrites.
            StartVPNType = startVPNType;
            DIEvents.VPNLinkStartTime = DateTime.Now;
            LastVPNConnectErrorNumber = 0;

            // A null or empty VPNSelectNode falls back to "00". For example, a config with node ""
            // sends "00" and stores "00" in vpnLastSelectNode, which later turns on the
            // same-country check in OnDealSucceedAction.
            string node = "00"; // 默认“智能连接”
            if (!string.IsNullOrEmpty(vpnConnectConfig.VPNSelectNode))
            {
                node = vpnConnectConfig.VPNSelectNode;
            }
            vpnLastSelectNode = node;

            // reset the switch if same country when vpn connected flag
            switchConnectedContryIfSameWithLoacal = false;

            LogHelper.WriteLog(LogLevel.INFO, LogAppService.onStartVpn(startVPNType.ToDescriptionString()));

            // Only RoutingTypes.Auto yields true; every other routing type is sent as false.
            bool isAuto = vpnConnectConfig.RoutingType == RoutingTypes.Auto;
            string openVPNParam = JsonHelper.MakeOpenVPNParam(node, isAuto);
            LogHelper.WriteLog(LogLevel.INFO, @"Open VPN config：" + openVPNParam);
            // Zero is success here. The code describes only this call; the connected state is
            // handled separately, in OnStateChangedAction, when the library reports it.
            int openResult = DLLInterface.OpenVPN(openVPNParam);
            LogHelper.WriteLog(LogLevel.INFO, @"Open VPN resultCode：" + openResult.ToString());
            if (openResult != 0)
            {
                // The second argument is the fallback resource key sent along with the code; the
                // tuple then carries false, the raw code and this object.
                ErrorInfoObject errorInfoObject =
                    ErrorInfoService.GetErrorInfo(openResult, Resources.KEY_SDK_WIN_DLL_OPEN_VPN_ERROR_UNKNOWN);
                string resultStr = string.Format(" errorcode：{0}; errorStr = {1}", openResult, errorInfoObject.ErrorStr);
                LogHelper.WriteLog(LogLevel.INFO, LogVpnService.startVpnResult("NO", resultStr));

                return Tuple.Create(false, openResult, errorInfoObject);
            }

            LogHelper.WriteLog(LogLevel.INFO,
                LogVpnService.startVpnResult("YES", string.Format(" errorcode：{0};", openResult)));

            return Tuple.Create(true, openResult, new ErrorInfoObject());
        }

        /// <summary>
        /// 更新VPN.
        /// </summary>
        /// <param name="vpnConnectConfig">vpn连接参数配置</param>
        /// <returns>启动VPN是否成功 | 错误类型 | 错误答问提示信息</returns>
        public static Tuple<bool, int, ErrorInfoObject> UpdateVPN(MainViewModel.VPNConnectConfig vpnConnectConfig)
        {
            // Unlike OpenVPN, VPNSelectNode is passed as it is with no "00" fallback, and
            // StartVPNType, the link start time and the same-country flag are left untouched. A
            // null node also stores null in vpnLastSelectNode, so its getter reloads the value
            // from MainViewModel on the next read.
            bool isAuto = vpnConnectConfig.RoutingType == RoutingTypes.Auto;
            string openVPNParam = JsonHelper.MakeOpenVPNParam(vpnConnectConfig.VPNSelectNode, isAuto);
            LogHelper.WriteLog(LogLevel.INFO, LogVpnService.reloadVpnConfig(openVPNParam));

            // save vpn last select node
            vpnLastSelectNode = vpnConnectConfig.VPNSelectNode;

            // The new config goes through UpdateConfig rather than a fresh open; as in OpenVPN,
            // any non-zero result is a failure.
            int result = DLLInterface.UpdateConfig(openVPNParam);
            if (result != 0)
            {
                ErrorInfoObject errorInfoObject =
                    ErrorInfoService.GetErrorInfo(result, Resources.KEY_SDK_WIN_DLL_UPDATE_CONFIG_ERROR_UNKNOWN);
                string resultStr = string.Format(" errorcode : {0}; errorStr = {1}", result, errorInfoObject.ErrorStr);
                LogHelper.WriteLog(LogLevel.INFO, LogVpnService.reloadVpnConfigStatus("failed", resultStr));

                return Tuple.Create(false, result, errorInfoObject);
            }

            LogHelper.WriteLog(LogLevel.INFO, LogVpnService.reloadVpnConfigStatus("succeed", " result : " + result + ";"));
            return Tuple.Create(true, result, new ErrorInfoObject());
        }

        /// <summary>
        /// 关闭VPN.
        /// </summary>
        public static void CloseVPN(StartVPNTypes type)
        {
            // Only a close whose type is not StartByAuto clears the persisted IsVPNConnected flag,
            // so an automatic close leaves it true. Because the flag is checked first, an already
            // false flag causes no cache save.
            CloseVPNType = type;
            // Set VPN connected flag as false if close VPN by user.
            if (type != StartVPNTypes.StartByAuto && DLLCacheData.Instance.IsVPNConnected)
            {
                DLLCacheData.Instance.IsVPNConnected = false;
                MainViewModel.Instance.SaveCacheData();
            }
            LogHelper.WriteLog(LogLevel.INFO, LogAppService.onStopVpn(type.ToDescriptionString()));

            // The switch to the disconnected status is handled in OnStateChangedAction, not here.
            DLLInterface.CloseVPN();
        }

        /// <summary>
        /// 安全关闭应用使用
        /// </summary>
        public static void CloseVPNSync(StartVPNTypes type)
        {
            // Same bookkeeping as CloseVPN; only the final library call differs, CloseVPNSync
            // instead of CloseVPN.
            CloseVPNType = type;
            if (type != StartVPNTypes.StartByAuto && DLLCacheData.Instance.IsVPNConnected)
            {
                DLLCacheData.Instance.IsVPNConnected = false;
                MainViewModel.Instance.SaveCacheData();
            }
            LogHelper.WriteLog(LogLevel.INFO, LogAppService.onStopVpn(type.ToDescriptionString()));

            DLLInterface.CloseVPNSync();
        }

        /// <summary>
        /// 初始化DLL(底层初始化)
        /// </summary>
        /// <returns></returns>
        public static Tuple<bool, ErrorInfoObject> SDKLowlevelInit()
        {
            // The folder is made under Environment.CurrentDirectory, matching the relative path
            // ./Log/Lets.log given in the init config, so the log file's folder exists before the
            // library starts.
            string currentDirectory = Environment.CurrentDirectory;
            if (!System.IO.Directory.Exists(currentDirectory + "\\" + "Log"))
            {
                System.IO.Directory.CreateDirectory(currentDirectory + "\\" + "Log");
            }

            // This is the only difference from SDKInit's config: the level comes from the registry
            // through readLogLevel, which yields INFO unless an unexpired, valid override is
            // stored.
            string logLevelDescrition = readLogLevel();

            string init_config = JsonHelper.MakeInitParam(SystemEnvHelper.GetOperatingSystemVersion(), SystemEnvHelper.GetCurrentUILang().ToLower(), AppEnvHelper.GetAppEnv().MarketingVersion, AppEnvHelper.GetAppEnv().ClientPackage, @"./Log/Lets.log", logLevelDescrition, true, AppEnvHelper.GetAppEnv().ClientPackage, AppEnvHelper.GetAppEnv().ApiEnv);

            JObject jObject = JObject.Parse(init_config);
            // The null-conditional covers a config with no client object; without a client object
            // or a disable_ipv6 key, the copy is logged unchanged.
            if (jObject["client"]?["disable_ipv6"] != null)
            {
                ((JObject)jObject["client"]).Remove("disable_ipv6");
            }

            string loggedInitConfig = jObject.ToString();
            LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.WinDLL_LowlevelInit init_config = " + loggedInitConfig);
            // The start time taken here is passed to the second TraceAppInitSpeed call, which
            // brackets the native init.
            var trace_time = DateTime.Now;
            App.TraceAppInitSpeed("before  DLLInterface.LowlevelInit");
            // The library receives init_config, not loggedInitConfig. The copy with "disable_ipv6"
            // removed is only used for the log line above.
            int lowlevelInitResult = DLLInterface.LowlevelInit(init_config);
            App.TraceAppInitSpeed("after  DLLInterface.LowlevelInit", trace_time);
            // Zero is success for LowlevelInit, as it is for LibInit; WarmAPI uses a different
            // success code.
            if (lowlevelInitResult != 0)
            {
                ErrorInfoObject errorInfoObject = ErrorInfoService.GetErrorInfo(lowlevelInitResult, Resources.KEY_SDK_WIN_DLL_INIT_ERROR_UNKNOWN);
                LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.LowlevelInit Fail Result = " + lowlevelInitResult + ", errorStr = " + errorInfoObject.ErrorStr);
                return Tuple.Create(false, errorInfoObject);
            }

            LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.LowlevelInit Success Result = " + lowlevelInitResult);
            return Tuple.Create(true, new ErrorInfoObject());
        }

        /// <summary>
        /// 初始化DLL
        /// </summary>
        /// <returns></returns>
        public static Tuple<bool, ErrorInfoObject> SDKInit()
        {
            // Builds the same init config as SDKLowlevelInit, except that the log level is fixed
            // at INFO rather than read from the registry.
            string currentDirectory = Environment.CurrentDirectory;
            if (!System.IO.Directory.Exists(currentDirectory + "\\" + "Log"))
            {
                // NOTE: Log目录不存在时创建它
                System.IO.Directory.CreateDirectory(currentDirectory + "\\" + "Log");
            }

            string init_config = JsonHelper.MakeInitParam(SystemEnvHelper.GetOperatingSystemVersion(), SystemEnvHelper.GetCurrentUILang().ToLower(), AppEnvHelper.GetAppEnv().MarketingVersion, AppEnvHelper.GetAppEnv().ClientPackage, @"./Log/Lets.log", LogLevel.INFO.ToDescriptionString(), true, AppEnvHelper.GetAppEnv().ClientPackage, AppEnvHelper.GetAppEnv().ApiEnv);

            JObject jObject = JObject.Parse(init_config);
            if (jObject["client"]?["disable_ipv6"] != null)
            {
                ((JObject)jObject["client"]).Remove("disable_ipv6");
            }

            string loggedInitConfig = jObject.ToString();
            LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.WinDLL_LibInit init_config = " + loggedInitConfig);
            var trace_time = DateTime.Now;
            App.TraceAppInitSpeed("before  DLLInterface.WinDLL_LibInit");
            // The library receives init_config, not loggedInitConfig. The stripped copy is only
            // logged. These static delegate fields are the callbacks passed to the library, and
            // they stay referenced for the life of the process.
            int libInitresult = DLLInterface.LibInit(
                init_config,
                OnAsyncCallback,
                OnCrashCallback,
                OnDealFailedCallback,
                OnDealSucceedCallback,
                OnStateChangedCallback,
                OnNodeChangedCallback,
                OnTrafficUpdatedCallback,
                OnSDKCallback
            );
            App.TraceAppInitSpeed("after  DLLInterface.WinDLL_LibInit", trace_time);
            if (libInitresult != 0)
            {
                // Uses the same fallback key as SDKLowlevelInit, so both init steps report with
                // the same fallback text.
                ErrorInfoObject errorInfoObject = ErrorInfoService.GetErrorInfo(libInitresult, Resources.KEY_SDK_WIN_DLL_INIT_ERROR_UNKNOWN);
                LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.WinDLL_LibInit Fail Result = " + libInitresult + ", errorStr = " + errorInfoObject.ErrorStr);
                return Tuple.Create(false, errorInfoObject);
            }

            LogHelper.WriteLog(LogLevel.INFO, "DLLInterface.WinDLL_LibInit Success Result = " + libInitresult);
            return Tuple.Create(true, new ErrorInfoObject());
        }

        /// <summary>
        /// Builds a warm-up config with three host entries, each pairing a host with its IP list
        /// parsed from a JSON array string in the app environment. It adds the DNS servers of the
        /// TAP adapter and isInstalled, then passes the config to the library.
        /// </summary>
        public static Tuple<bool, ErrorInfoObject> WarmAPI(bool isInstalled)
        {
            var agentDNSs = new List<JsonHelper.AgentDNS>();
            // DNSData may be null, which leaves agentDNSs empty; otherwise each address becomes
            // one entry on port "53" over "udp", so two DNS addresses give two entries.
            var netSettings = NetAdapterHelper.GetTapSettings(NetAdapterHelper.GetNorviLioTapGuid());
            if (netSettings.DNSData != null)
            {
                foreach (var ip in netSettings.DNSData)
                {
                    agentDNSs.Add(new JsonHelper.AgentDNS(ip, "53", "udp"));
                }
            }
            string config = JsonUtils.ToJSON(
                new JsonHelper.WarmAPIConfig(
                    new JsonHelper.HostnameConfig(
                        new JsonHelper.HostnameConfigNode(AppEnvHelper.GetAppEnv().InitHost, JsonUtils.FromJSON<List<string>>(AppEnvHelper.GetAppEnv().InitIPs)),
                        new JsonHelper.HostnameConfigNode(AppEnvHelper.GetAppEnv().PurchaseHost, JsonUtils.FromJSON<List<string>>(AppEnvHelper.GetAppEnv().PurchaseIPs)),
                        new JsonHelper.HostnameConfigNode(AppEnvHelper.GetAppEnv().GeneralHost, JsonUtils.FromJSON<List<string>>(AppEnvHelper.GetAppEnv().GeneralIPs))
                    ),
                    agentDNSs,
                    isInstalled
                )
            );

            var trace_time = DateTime.Now;
            App.TraceAppInitSpeed("before DLLInterface.WinDLL_WarmAPI");
            int warmAPIresult = DLLInterface.WarmAPI(config);
            App.TraceAppInitSpeed("after DLLInterface.WinDLL_WarmAPI", trace_time);
            // Success here is a result of exactly 1, not 0 as in the other calls; 0 or any other
            // value takes the failure path.
            if (warmAPIresult != 1)
            {
                ErrorInfoObject errorInfoObject = ErrorInfoService.GetErrorInfo(warmAPIresult, Resources.KEY_SDK_WIN_DLL_WARM_API_ERROR_UNKNOWN);
                LogHelper.WriteLog(LogLevel.INFO, @"DLLInterface.WinDLL_WarmAPI Fail Result = " + warmAPIresult + @"; errorStr = " + errorInfoObject.ErrorStr);
                return Tuple.Create(false, errorInfoObject);
            }

            LogHelper.WriteLog(LogLevel.INFO, @"DLLInterface.WinDLL_WarmAPI Success Result = " + warmAPIresult);
            return Tuple.Create(true, new ErrorInfoObject());
        }

        /// <summary>
        /// DLL日志回调
        /// </summary>
        public static void InitDllLog()
        {
            // Assigns LogHelper.OnWriteLogDelegate so that entries handed to it go to
            // DLLInterface.WriteLog. When an exception is present, its ToString text is appended
            // on a new line after the message.
            LogHelper.OnWriteLogDelegate = (logLevel, info, ex) =>
            {
                var logLevelDescription = logLevel.ToDescriptionString();
                var msg = info;
                if (ex != null)
                {
                    msg += Environment.NewLine + ex.ToString();
                }
                DLLInterface.WriteLog(logLevelDescription, msg);
            };
        }

        /// <summary>
        /// 以错误号触发VPN处理失败回调
        /// </summary>
        public static void DealFailedCallback(int errno)
        {
            // Wraps a local error number in the same OnDealFailedeExtend shape the failure handler
            // parses, so it runs through the same switch. The status is the literal
            // "status_CSharp", and the handler runs on the thread pool so this caller does not
            // wait for any dialog.
            OnDealFailedeExtend onDealFailedeExtend = new OnDealFailedeExtend { Errno = errno };
            string extendJson = JsonUtils.ToJSON(onDealFailedeExtend);
            _ = Task.Run(() =>
            {
                OnDealFailedCallback("status_CSharp", extendJson);
            });
        }

        /// <summary>
        /// 异步调用结果回调
        /// </summary>
        public static readonly DLLInterface.OnAsyncCallbackDelegate OnAsyncCallback =
            (refnum, result) =>
            {
            };

        /// <summary>
        /// VPN内部错误回调
        /// </summary>
        public static readonly DLLInterface.OnCrashCallbackDelegate OnCrashCallback = info =>
        {
            // This callback ends the process. After logging, it stores four values under one
            // registry key, sends the message through APIHelperService, reports the exception to
            // Sentry, and only then calls Environment.Exit.
            LogHelper.WriteLog(LogLevel.ERROR, @"DLLInterface CrashCallbackFun crash info：" + info);
            #region 写注册表信息->LastCrashExceptionMessage /LastCrashVPNLinkStartTime /LastCrashVPNLinkClosedTime /LastCrashMaxMemory
            SDKCrashException sdkCrashException = new SDKCrashException(@"DLLInterface CrashCallbackFun crash info：" + info);
            RegistryConfigHelper.SetValue("LastCrashExceptionMessage", "sdk crash callback:" + sdkCrashException.Message, Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
            // The start time is DIEvents.VPNLinkStartTime, which OpenVPN sets on each start; the
            // closed time is the moment of the crash callback.
            RegistryConfigHelper.SetValue("LastCrashVPNLinkStartTime", DIEvents.VPNLinkStartTime.ToString(), Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
            RegistryConfigHelper.SetValue("LastCrashVPNLinkClosedTime", DateTime.Now.ToString(), Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
            RegistryConfigHelper.SetValue("LastCrashMaxMemory", MainViewModel.Instance.MemoryMonitorService.GetMemoryUsageBytes(), Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
            #endregion

            MainViewModel.Instance.APIHelperService.writeWinLog(sdkCrashException.Message);
            Sentry.SentrySdk.CaptureException(sdkCrashException);
            Environment.Exit(0);
        };

        /// <summary>
        /// Holds the errno from the latest failure callback; OpenVPN resets it to 0 on each start.
        /// </summary>
        private static int LastVPNConnectErrorNumber = 0;
        /// <summary>
        /// 启动VPN处理失败回调
        /// </summary>
        public static readonly DLLInterface.OnDealFailedCallbackDelegate OnDealFailedCallback =
            async (status_CSharp, extend_CSharp) =>
        {
            // The async lambda returns to its caller at the first await that does not complete at
            // once; the rest, including the final log line, runs after the awaited dialog closes.
            LogHelper.WriteLog(LogLevel.ERROR,
                @"DLLInterface OnDealFailedFun, status：" + status_CSharp + @"; extend = " + extend_CSharp);
                // A failure cancels any pending auto reconnect, so a later disconnected state
                // restarts the tunnel only if the same-country flag is set.
                ReconnectOnDisconnected = false;

            // Extension and Upgrade are null-checked; when present, the upgrade dialog is shown in
            // addition to the error handling below, not in place of it.
            OnDealFailedeExtend onDealFailedeExtend = JsonUtils.FromJSON<OnDealFailedeExtend>(extend_CSharp);

            LastVPNConnectErrorNumber = onDealFailedeExtend.Errno;

            #region 升级提示
            if (onDealFailedeExtend.Extension != null
                && onDealFailedeExtend.Extension.Upgrade != null)
            {
                VersionUpgradeMessageBox.ShowUpgradeDialog(onDealFailedeExtend.Extension.Upgrade, true);
            }
            #endregion

            // Codes 100, 101 and 108 open their dialogs on the thread pool and the handler moves
            // on at once. Codes 103 and 107 with a chosen node, 111, 112, 113 and unknown codes
            // await their dialog, so the steps after it wait for the user.
            switch (onDealFailedeExtend.Errno)
            {
                case 100:
                    _ = Task.Run(async () =>
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_100);
                    });
                    break;
                case 101:
                    _ = Task.Run(async () =>
                    {
                       await ShowErrorDialog(Resources.KEY_SDK_ERROR_101);
                    });
                    break;
                case 102:
                    // The coming close is marked as automatic before the expired prompt is shown.
                    CloseVPNType = StartVPNTypes.StartByAuto;
                    MainViewModel.Instance.ShowConnectVPNExpired();
                    break;
                case 103:
                    // With the default "00" node only a notification appears; with a chosen node
                    // the dialog offers a region switch, which ShowErrorDialog decides by matching
                    // KEY_SDK_ERROR_103_1. Code 107 follows the same pattern.
                    if (MainViewModel.Instance.VPNSelectNode == "00")
                    {
                        NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_103);
                    }
                    else
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_103_1);
                    }
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    break;
                case 104:
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_104);
                    break;
                case 105:
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_105);
                    break;
                case 106:
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_106);
                    break;
                case 107:
                    if (MainViewModel.Instance.VPNSelectNode == "00")
                    {
                        NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_107);
                    }
                    else
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_107_1);
                    }
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    break;
                case 108:
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    // The log upload starts first; the dialog then offers restarting the app as
                    // the left button or online support as the right.
                    _ = Task.Run(async () =>
                    {
                        var appDialogInfo = new AppDialogInfo
                        {
                            Title = Resources.KEY_TIPS,
                            Message = Resources.KEY_SDK_ERROR_108,
                            LeftButton = Resources.KEY_APP_RESTART,
                            RightButton = Resources.KEY_ONLINE_SUPPORT,
                            MessageType = MessageType.None
                        };

                        bool isYes = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                        // A true result restarts the app; any other result opens customer support.
                        if (isYes)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "Restart App Because of Tun-Start-Failed");
                            MainViewModel.Instance.RestartAPP(false);
                            return;
                        }
                        else
                        {
                            IntercomMessageBox.OpenCustomerUrlAsync();
                        }
                    });
                    break;
                case 109:
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_109);
                    break;
                case 110:
                    NotifierHelper.ShowInformation(Resources.KEY_SDK_ERROR_110);
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                    break;
                case 111:
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_111);
                        MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                        break;
                    }
                case 112:
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_112);
                        MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                        break;
                    }
                case 113:
                    {
                        await ShowErrorDialog(Resources.KEY_SDK_ERROR_113);
                        MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);
                        break;
                    }
                default:
                    // For unlisted codes the log upload starts first, then the library's own Name
                    // and Message from the extend JSON are shown with only a close button, so the
                    // dialog result is ignored.
                    MainViewModel.Instance.AutoUploadLog(AutoLogTypes.VPNConnectErrLog);

                    var appDialogInfo = new AppDialogInfo
                    {
                        Title = onDealFailedeExtend.Name,
                        Message = onDealFailedeExtend.Message,
                        LeftButton = null,
                        RightButton = Resources.KEY_COMMON_CLOSE,
                        MessageType = MessageType.None
                    };
                    await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                    break;
            }

            LogHelper.WriteLog(LogLevel.ERROR, @"DLLInterface OnDealFailedFun End");
        };

        /// <summary>
        /// Picks the left button from the message text: the two node-specific messages (103_1 and
        /// 107_1) get a region-switch button, and every other message gets online support. Cancel
        /// is always the right button.
        /// </summary>
        private static async Task ShowErrorDialog(string message)
        {
            bool switchRegion = message == Resources.KEY_SDK_ERROR_103_1 || message == Resources.KEY_SDK_ERROR_107_1;
            string leftButton = switchRegion ? Resources.KEY_SDK_ERROR_SWITCH_REGION : Resources.KEY_ONLINE_SUPPORT;
            var appDialogInfo = new AppDialogInfo
            {
                Title = Resources.KEY_TIPS,
                Message = message,
                LeftButton = leftButton,
                RightButton = Resources.KEY_COMMON_CANCEL,
                MessageType = MessageType.None
            };

            bool isYes = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
            // A true result runs the left button's action, either switching to the network setting
            // tab or opening support; a false result does nothing.
            if (isYes)
            {
                if (switchRegion)
                {
                    // The network setting tab is the node picker; the tabs show in the wide layout.
                    MainViewModel.Instance.StateToRecover = System.Windows.WindowState.Maximized;
                    MainViewModel.Instance.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.NetworkSetting;
                }
                else
                {
                    IntercomMessageBox.OpenCustomerUrlAsync();
                }

                return;
            }
        }

        /// <summary>
        /// Holds the last parsed success payload. Each success callback overwrites it, and the
        /// same-country dialog task reads it again when the user answers.
        /// </summary>
        private static OnDealExtendResult OnExtendResult { get; set; }
        /// <summary>
        /// VPN处理成功回调
        /// </summary>
        public static readonly DLLInterface.OnDealSucceedCallbackDelegate OnDealSucceedCallback =
            (status_CSharp, extend_CSharp) =>
            {
                // NOTE: 为防止触发DLL锁使回调卡住影响VPN连接，涉及DLL序列化交互的为异步执行
                _ = Task.Run(() =>
                {
                    // The callback itself returns at once, and every step of OnDealSucceedAction
                    // runs on a pool thread; OnStateChangedAction is offloaded the same way.
                    OnDealSucceedAction(status_CSharp, extend_CSharp);
                });
            };

        private static void OnDealSucceedAction(string status_CSharp, string extend_CSharp)
        {
            LogHelper.WriteLog(LogLevel.INFO,
                @"DLLInterface OnDealSucceedFun, status：" + status_CSharp + @"; extend = " + extend_CSharp);

            // Location must be present in the payload, because its Ip and Country are read below
            // without a null check; the Ip is stored under LastCrashCrashLocal.
            OnExtendResult = JsonUtils.FromJSON<OnDealExtendResult>(extend_CSharp);

            RegistryConfigHelper.SetValue("LastCrashCrashLocal", OnExtendResult.Location.Ip, Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
            if (OnExtendResult.Upgrade != null)
            {
                VersionUpgradeMessageBox.ShowUpgradeDialog(OnExtendResult.Upgrade, false);
            }

            // An empty formatted code skips the update, and a code equal to the stored local one
            // also skips (for example, stored "DE" and formatted "de" compare equal ignoring
            // case). Only a different code is saved as both the local and the pending country,
            // with a UTC timestamp.
            var localCountryCode = CountryHelper.GetLocalCountryCode2();
            var countryCode = CountryHelper.FormatCountryCode(OnExtendResult.Location.Country);
            if (String.IsNullOrEmpty(countryCode))
            {
                LogHelper.WriteLog(LogLevel.INFO, "OnDealSucceedCallback: location country is invalid, skip pending update. raw value: " + OnExtendResult.Location.Country);
            }
            else if (localCountryCode.Equals(countryCode, StringComparison.InvariantCultureIgnoreCase))
            {
                LogHelper.WriteLog(LogLevel.INFO, "OnDealSucceedCallback: countryCode is " + localCountryCode + " not changed, skip pending update.");
            }
            else
            {
                // Both save results are only logged; a false from either does not stop the
                // timestamp update.
                bool localSaved = CountryHelper.SetLoaclCountryCode2(countryCode);
                bool pendingSaved = CountryHelper.SetPendingDeviceCountry(countryCode);
                CountryHelper.SetPatchDeviceSendCountryTime(DateTime.UtcNow);
                LogHelper.WriteLog(
                    LogLevel.INFO,
                    $"OnDealSucceedCallback: countryCode changed from {localCountryCode} to {countryCode}. localSaved={localSaved}, pendingSaved={pendingSaved}."
                );
            }

            #region 保存已成功连接过的标记
            // Set once: after the first success the flag stays true, and the cache is not saved
            // again here.
            if (!DLLCacheData.Instance.IsHasLinkedSuccess)
            {
                DLLCacheData.Instance.IsHasLinkedSuccess = true;
                MainViewModel.Instance.SaveCacheData();
            }
            #endregion

            // Everything below runs only for a connected status, compared ignoring case; the End
            // log line is written on this path only.
            if ("connected".Equals(OnExtendResult.Status, StringComparison.InvariantCultureIgnoreCase))
            {
                MainViewModel.Instance.MemoryMonitorService.StartMonitor();
                string nodeCountry = OnExtendResult.Remote.Country;
                MainViewModel.Instance.CurrentConnectCountry = nodeCountry;
                LogHelper.WriteLog(LogLevel.INFO, @"DLLInterface.GetNodeCountry() = " + MainViewModel.Instance.CurrentConnectCountry);
                LogHelper.WriteLog(LogLevel.INFO, @"Remote Country:" + nodeCountry);

                // AQGE-1059 fix that auto connect to auto should notify the user if new node is the same country with current location
                if (vpnLastSelectNode == "00" && MainViewModel.Instance.HasWindowShown() && OnExtendResult.Location.Country == nodeCountry)
                {
                    // The prompt needs all three conditions: the last start used "00", the main
                    // window has been shown, and the raw location country equals the node country
                    // by exact, case-sensitive match.
                    _ = Task.Run(async () =>
                    {
                        var appDialogInfo = new AppDialogInfo
                        {
                            Title = Resources.KEY_TIPS,
                            Message = Resources.KEY_VPN_SAME_COUNTRY_WARNING,
                            LeftButton = Resources.KEY_VPN_SWITCH,
                            RightButton = Resources.KEY_VPN_SWITCH_IGNORE,
                            MessageType = MessageType.None
                        };

                        bool isYes = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                        if (isYes)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "OnDealSucceedCallback-> User choose to switch node country because it is the same as local country. Node country: " + nodeCountry + ". Node IP: " + OnExtendResult.Remote.Ip + ". Local country: " + OnExtendResult.Location.Country + ". Local IP: " + OnExtendResult.Location.Ip);
                            // Setting the flag before the stop lets the disconnected branch of
                            // OnStateChangedAction start the tunnel again with StartVPNType; the
                            // flag stays set until OpenVPN clears it.
                            switchConnectedContryIfSameWithLoacal = true;
                            MainViewModel.Instance.ExecStopVPNAsync(StartVPNTypes.StartByAuto);
                            // move reconnect to disconnected handling, see OnStateChangedAction
                        } else {
                            LogHelper.WriteLog(LogLevel.INFO, "OnDealSucceedCallback-> User choose to stay with node country when it is the same as local country. Node country: " + nodeCountry + ". Node IP: " + OnExtendResult.Remote.Ip + ". Local country: " + OnExtendResult.Location.Country + ". Local IP: " + OnExtendResult.Location.Ip);
                        }
                    });
                }

                // NOTE: 下面RefreshNodeList处理和SendDeviceAttribute上传设备属性这两个操作和连接成功后的临时缓存、VPN状态立即跳转的UI逻辑无关
                // 因此并行异步执行
                _ = Task.Run(async () =>
                {
                    // The node list is replaced only when the response and its data exist and
                    // report success; otherwise the old list stays.
                    var rspNode = await MainViewModel.Instance.APIHelperService.GetRequesOfNodesCommand(true);
                    if (rspNode?.data != null && rspNode.data.IsSuccess())
                    {
                        MainViewModel.Instance.NodeList = rspNode.data.List;
                    }
                });
                _ = Task.Run(async () =>
                {
                    // Device info is fetched before the attributes are sent, in that order within
                    // one task, while the node refresh runs in parallel.
                    await MainViewModel.Instance.GetDeviceInfo(true);
                    await MainViewModel.Instance.SendDeviceAttribute();
                });

                LogHelper.WriteLog(LogLevel.INFO, @"DLLInterface OnDealSucceedFun End");
            }
        }

        /// <summary>
        /// VPN状态改变回调
        /// </summary>
        public static readonly DLLInterface.OnStateChangedCallbackDelegate OnStateChangedCallback =
            (current_CSharp, old_CSharp) =>
            {
                _ = Task.Run(() =>
                {
                    // The state callback returns at once; OnStateChangedAction runs on a pool
                    // thread.
                    OnStateChangedAction(current_CSharp, old_CSharp);
                });
            };

        private static void OnStateChangedAction(string current_CSharp, string old_CSharp)
        {
                LogHelper.WriteLog(LogLevel.INFO,
                        string.Format(@"DLLInterface OnStateChangedFun, current：{0}  old: {1}" ,current_CSharp, old_CSharp));
                // States are compared by exact, case-sensitive match, unlike the ignore-case
                // "connected" check in OnDealSucceedAction.
                if (current_CSharp == "connected")
                {
                    // Reaching connected cancels any pending auto reconnect.
                    ReconnectOnDisconnected = false;
                    LogHelper.WriteLog(LogLevel.INFO, "DLLInterface OnStateChangedFun Connected DispatcherAction Start");
                    var mainViewModel = MainViewModel.Instance;
                    mainViewModel.StopTimeTick();
                    mainViewModel.CurrentVPNStatus = MainViewModel.VPNStatus.Connected;
                    #region 保存当前连接节点数据
                    // The config that was being connected becomes the last successful one before
                    // the queue is checked.
                    mainViewModel.LastSuccessVPNConfig = mainViewModel.ConnectingVPNConfig;
                    if (!DLLCacheData.Instance.IsVPNConnected)
                    {
                        DLLCacheData.Instance.IsVPNConnected = true;
                        MainViewModel.Instance.SaveCacheData();
                    }
                    #endregion

                    #region 当节点连接时切换节点要立即重连
                    MainViewModel.VPNConnectConfig expectVPNConfig;
                    // A config queued while connecting is applied now through ExecUpdateVPN; the
                    // restart argument is true only for Platinum users.
                    if (mainViewModel.TryGetLatestVPNConnectConfigFromQueue(out expectVPNConfig))
                    {
                        var isDefaultRustart = MainViewModel.Instance.LevelType == UserLevelType.Platinum;
                        mainViewModel.ExecUpdateVPN(expectVPNConfig, isDefaultRustart, null); // Auto-restart if connecting Platinum node.
                    }
                    #endregion

                    LogHelper.WriteLog(LogLevel.INFO, "DLLInterface OnStateChangedFun Connected DispatcherAction End");

                    try
                    {
                        // A failure here is logged and swallowed, so the connected handling above
                        // stays in effect.
                        SDKInitHelper.Instance.EchoSsystemNetEnv();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("OnStateChangedCallback"), ex);
                    }
                }
                else if (current_CSharp == "disconnected")
                {
                    LogHelper.WriteLog(LogLevel.INFO, "DLLInterface OnStateChangedFun Disconnected DispatcherAction Start");
                    var mainViewModel = MainViewModel.Instance;
                    mainViewModel.CurrentVPNStatus = MainViewModel.VPNStatus.Disconnected;
                    mainViewModel.StopTimeTick();
                    // The memory monitor stops only on a disconnecting-to-disconnected transition;
                    // a drop straight from any other state keeps it running.
                    if (old_CSharp == "disconnecting")
                    {
                        MainViewModel.Instance.MemoryMonitorService.StopMonitor();
                    }
                    // AQGE-1789 fix that user wants to switch to another node that is not the same as local when VPN remote country is the same as local
                    if (switchConnectedContryIfSameWithLoacal)
                    {
                        // The same-country flag is checked before ReconnectOnDisconnected. Either
                        // one restarts with the last start type and returns before the End log
                        // lines. This method clears neither flag.
                        LogHelper.WriteLog(LogLevel.DEBUG, "reconnect due to last connected node contry is the same as local country");
                        mainViewModel.ExecStartVPN(DLLHelper.StartVPNType);
                        return;
                    }
                    else if (ReconnectOnDisconnected)
                    {
                        LogHelper.WriteLog(LogLevel.DEBUG, "reconnect due to auto reconnect on disconnected");
                        mainViewModel.ExecStartVPN(DLLHelper.StartVPNType);
                        return;
                    }
                    LogHelper.WriteLog(LogLevel.INFO, "DLLInterface OnStateChangedFun Disconnected DispatcherAction End");
                }
                else if (current_CSharp == "disconnecting")
                {
                    // do nothing
                } else {
                    // Any state other than connected, disconnected or disconnecting cancels a
                    // pending auto reconnect.
                    ReconnectOnDisconnected = false;
                }

                LogHelper.WriteLog(LogLevel.INFO, string.Format(@"DLLInterface OnStateChangedFun End"));
        }

        /// <summary>
        /// 节点切换时，当前连接的国家改变的回调
        /// </summary>
        public static readonly DLLInterface.OnNodeChangedCallbackDelegate OnNodeChangedCallback =
            (node_CSharp) =>
            {
                // Only logs the node; the current country is set from the success payload or by
                // UpdateCurrentConnectCountry.
                LogHelper.WriteLog(LogLevel.INFO, @"DLLInterface OnNodeChangedFun, node：" + node_CSharp);
            };

        /// <summary>
        /// Reads the country from the library on a pool thread, and only if the status is Connected
        /// when the task runs; otherwise the stored country is left as it is.
        /// </summary>
        public static void UpdateCurrentConnectCountry()
        {
            var mainViewModel = MainViewModel.Instance;
            _ = Task.Run(() =>
            {
                if (mainViewModel.CurrentVPNStatus == MainViewModel.VPNStatus.Connected)
                {
                    mainViewModel.CurrentConnectCountry = DLLInterface.GetNodeCountry();
                }
            });
        }

        /// <summary>
        /// 流量更改回调
        /// </summary>
        public static readonly DLLInterface.OnTrafficUpdatedCallbackDelegate OnTrafficUpdatedCallback =
            (txRate, rxRate, txTotal, rxTotal) =>
            {
                // Only logs the two rates and two totals; no other state is updated.
                LogHelper.WriteLog(LogLevel.ALL, string.Format(@"DLLInterface OnTrafficUpdatedFun, txRate: {0},  rxRate: {1}, txTotal:{2}, rxTotal:{3}", txRate, rxRate, txTotal, rxTotal));
            };

        /// <summary>
        /// Connection Limit Event Handler
        /// </summary>
        private static DateTime lastConnectionLimitEventTime = DateTime.MinValue;
        /// <summary>
        /// One lock serializes TCP limit handling; lastConnectionLimitEventTime is read and written
        /// only while it is held.
        /// </summary>
        private static object connectionLimitLocker = new object();
        public static void SimulateConnLimitTCP()
        {
            // C# locks are re-entrant, so taking this lock here and again inside OnSDKCallback on
            // the same thread does not deadlock, and a simulated event cannot interleave with a
            // real one.
            lock (connectionLimitLocker)
            {
                OnSDKCallback("connlimit", "tcp");
            }
        }

        /// <summary>
        /// Lock and handle sdk customized callback event.
        /// </summary>
        public static readonly DLLInterface.OnSDKCallbackDelegate OnSDKCallback =
            (classify, info) =>
            {
                // Only the connlimit classify is acted on. Any other classify, and any info
                // besides tcp, udp or ios remote tcp, is logged above and dropped.
                LogHelper.WriteLog(LogLevel.DEBUG,
                    @"falcon event. classify=" + classify + ". info=" + info);
                if (classify == "connlimit")
                {
                    switch (info)
                    {
                        case "tcp":
                            lock (connectionLimitLocker)
                            {
                                // The netstat snapshot is taken and logged for every TCP limit
                                // event, throttled or not, while the lock is held.
                                string tcpConnNamesPIDs = GetFormattedTcpConnectionStatsFromNetstat();
                                LogHelper.WriteLog(LogLevel.INFO,
                                    "TCP connection limit, connections:\n" + tcpConnNamesPIDs);


                                // A restart needs more than 10 seconds since the last one. With
                                // events at 0 s, 4 s and 11 s, the first restarts (the MinValue
                                // start makes the gap huge), the second is skipped and the third
                                // restarts. A gap of exactly 10.0 s is skipped.
                                if ((DateTime.Now - lastConnectionLimitEventTime).TotalSeconds > 10.0)
                                {
                                    lastConnectionLimitEventTime = DateTime.Now;

                                    _ = Task.Run(() =>
                                    {
                                        // The restart runs on a pool thread, so the lock is
                                        // released without waiting for it.
                                        MainViewModel.Instance.ExecReStartVPN(DLLHelper.StartVPNType);
                                    });

                                    // NOTE: No need to do anything, if reconnect is failed, the logic of OnDealFailedCallback will execute.
                                    NotifierHelper.ShowInformation(Resources.KEY_SDK_CONNECTION_LIMIT_REACHED);
                                    LogHelper.WriteLog(LogLevel.INFO, "TCP connection limit event, try to reconnect VPN");
                                }
                            }
                            break;
                        case "udp":
                            break;
                        case "ios remote tcp":
                            LogHelper.WriteLog(LogLevel.INFO,
                                @"unexpected falcon event. classify=" + classify + ". info=" + info);
                            break;
                    }
                }
            };

        /// <summary>
        /// Builds a text table of TCP connection counts per process. It runs netstat -ano, counts
        /// matching lines per PID, then lists the PIDs by count, largest first, with their process
        /// names.
        /// </summary>
        private static string GetFormattedTcpConnectionStatsFromNetstat()
        {
            StringBuilder sb = new StringBuilder();
            // Columns are right-aligned to widths 10, 10 and 25, with a 50-dash rule under the
            // header.
            sb.AppendLine(string.Format("{0,10} {1,10} {2,25}", "Count", "PID", "ProcessName"));
            sb.AppendLine(new string('-', 50));

            try
            {
                // 1. 运行 netstat -ano
                Dictionary<int, int> pidCounts = new Dictionary<int, int>();
                ProcessStartInfo psi = new ProcessStartInfo("netstat", "-ano")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process proc = Process.Start(psi))
                {
                    string output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();

                    // Output is split on Environment.NewLine, and blank lines are dropped.
                    string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    // 匹配 TCP 行: TCP <local> <remote> <state> <pid>
                    var regex = new Regex(@"^\s*TCP\s+\S+\s+\S+\s+\S+\s+(\d+)", RegexOptions.IgnoreCase);

                    foreach (string line in lines)
                    {
                        var match = regex.Match(line);
                        if (match.Success)
                        {
                            // (\d+) is the PID index
                            int pid = int.Parse(match.Groups[1].Value);
                            // Three matching lines for PID 1000 and one for PID 4 give counts
                            // {1000: 3, 4: 1}, and 1000 is printed first. A digit run too large
                            // for int throws into the outer catch before any row is written.
                            if (pidCounts.ContainsKey(pid))
                                pidCounts[pid]++;
                            else
                                pidCounts[pid] = 1;
                        }
                    }
                }

                // 2. 对 PID 按连接数排序，并获取进程名
                foreach (var kv in pidCounts.OrderByDescending(x => x.Value))
                {
                    string procName = "Unknown";
                    try
                    {
                        // A process that has exited or can't be read keeps the name Unknown, and
                        // its row is still written.
                        procName = Process.GetProcessById(kv.Key).ProcessName;
                    }
                    catch
                    {
                        // 如果进程已经结束，无法获取名称
                    }

                    sb.AppendLine(string.Format("{0,10} {1,10} {2,25}", kv.Value, kv.Key, procName));
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as netstat not starting, appends one Error line after
                // whatever was already written.
                sb.AppendLine("Error: " + ex.Message);
            }

            // The table always ends with a blank line, on success or error.
            sb.AppendLine();
            return sb.ToString();
        }

        public static NetworkSettings GetNetworkSettings()
        {
            // Deserializes the JSON string the library returns; no result code is checked, and
            // DisableNetIPv6 below works the same way.
            return JsonUtils.FromJSON<NetworkSettings>(DLLInterface.GetNetworkSettings());
        }

        public static DisableIPv6ResultInfo DisableNetIPv6()
        {
            return JsonUtils.FromJSON<DisableIPv6ResultInfo>(DLLInterface.DisableNetIPv6());
        }

        /// <summary>
        /// 读取注册表中临时设置且未过期的log级别，否则使用默认INFO级别
        /// </summary>
        internal static string readLogLevel()
        {
            // INFO is the result on every path that doesn't find a valid, unexpired override.
            string logLevelDescription = LogLevel.INFO.ToDescriptionString();
            try
            {
                // A missing logLevelTime reads as "0", the Unix epoch, which is already past, so
                // INFO is kept; a non-numeric value throws into the catch and also gives INFO.
                string logLevelTime = RegistryConfigHelper.GetValue("logLevelTime", "0", "SOFTWARE\\" + @"\Lets\\").ToString();
                DateTime expireTime = UnixTimeHelper.ConvertUnixSecondsToDateTime(Convert.ToDouble(logLevelTime));
                if (DateTime.Compare(expireTime, DateTime.Now) > 0)
                {
                    logLevelDescription = RegistryConfigHelper.GetValue("logLevel", LogLevel.INFO.ToDescriptionString(), "SOFTWARE\\" + @"\Lets\\").ToString();
                    // The stored text must equal the description of some LogLevel value; anything
                    // else falls back to INFO.
                    var validLevels = new HashSet<string>();
                    foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
                    {
                        validLevels.Add(level.ToDescriptionString());
                    }
                    if (!validLevels.Contains(logLevelDescription))
                    {
                        logLevelDescription = LogLevel.INFO.ToDescriptionString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("readLogLevel"), ex);
                logLevelDescription = LogLevel.INFO.ToDescriptionString();
            }
            return logLevelDescription;
        }

        /// <summary>
        /// 保存log级别到注册表，非INFO级别1小时后过期
        /// </summary>
        private static void saveLogLevel(LogLevel logLevel)
        {
            // INFO is stored by deleting both values, so readLogLevel falls back to its default; a
            // failed delete is only logged.
            if (logLevel == LogLevel.INFO)
            {
                try
                {
                    RegistryConfigHelper.DeleteValue("logLevelTime", "SOFTWARE\\" + @"\Lets\\");
                    RegistryConfigHelper.DeleteValue("logLevel", "SOFTWARE\\" + @"\Lets\\");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("saveLogLevel"), ex);
                }
            }
            else
            {
                string logLevelDescription = logLevel.ToDescriptionString();
                // Any other level expires one hour from now. Set at 14:00, it is returned by
                // readLogLevel until 15:00, and INFO after that.
                DateTime expireTime = DateTime.Now.AddHours(1);
                try
                {
                    // The expiry is written before the level, and both go under the same key that
                    // readLogLevel reads.
                    RegistryConfigHelper.SetValue("logLevelTime", UnixTimeHelper.ConvertDateTimeToUnixSeconds(expireTime).ToString(), Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
                    RegistryConfigHelper.SetValue("logLevel", logLevelDescription, Microsoft.Win32.RegistryValueKind.String, "SOFTWARE\\" + @"\Lets\\");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("saveLogLevel"), ex);
                }
            }
        }

        /// <summary>
        /// 缓存的上次选择的节点（vpn启动的时候存储）
        /// </summary>
        private static string _vpnLastSelectNode = null;
        /// <summary>
        /// A null backing value is filled from MainViewModel.Instance.VPNSelectNode on read.
        /// OpenVPN always stores a non-empty node, but UpdateVPN can store null, which triggers the
        /// reload on the next read.
        /// </summary>
        private static string vpnLastSelectNode
        {
            get
            {
                if (_vpnLastSelectNode == null)
                {
                    _vpnLastSelectNode = MainViewModel.Instance.VPNSelectNode;
                }
                return _vpnLastSelectNode;
            }
            set
            {
                _vpnLastSelectNode = value;
            }
        }

        /// <summary>
        /// 如果vpn正常断开的时候是否需要重新连接，默认false
        /// </summary>
        private static bool _ReconnectOnDisconnected = false;
        /// <summary>
        /// Read only in the disconnected branch of OnStateChangedAction; it is cleared by the
        /// failure callback, by the connected state and by any unrecognized state.
        /// </summary>
        public static bool ReconnectOnDisconnected
        {
            get
            {
                return _ReconnectOnDisconnected;
            }
            set
            {
                _ReconnectOnDisconnected = value;
            }
        }

        /// <summary>
        /// When auto connecting to auto node, it can be used to determine whether to reconnect smart node if connected new node is the same as current location country.
        /// This shall be used in combination with user response.
        /// </summary>
        private static bool switchConnectedContryIfSameWithLoacal = false;
    }
}
