/*
 * Starts a WPF desktop program that must run elevated and as a single instance, and drives it from
 * launch to a ready state. The constructor sets up logging and the UI culture. Application_Startup
 * then installs crash handlers, relaunches the process with elevation when needed, and forwards
 * norvilio2 links to a copy that is already running before it calls OnAppStartUp. OnAppStartUp
 * shows the window from cached data and hooks system events. ExecAppInitAsync then continues on a
 * worker thread through database load, environment check, SDK init, device registration and URL
 * scheme listening. Handlers queued on the static OnAppInitedDelegate run once setup reaches an
 * account, and the OS power, session and network handlers act only after MainViewModel reports the
 * SDK as initialized.
 */
using Hardcodet.Wpf.TaskbarNotification;
using NorviLio.DI;
using NorviLio.Enums;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Logging;
using NorviLio.Model;
using NorviLio.Notification;
using NorviLio.Notifier;
using NorviLio.Service;
using NorviLio.View.MessageBox;
using NorviLio.ViewModel;
using PelvaNia.GA4Analytics;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Utils;


namespace NorviLio
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Normalized language code chosen in the constructor; Application_Startup later sends it
        /// with the appStart log event.
        /// </summary>
        private string appLangCode;
        /// <summary>
        /// Culture of the OS, taken before the constructor overrides CurrentCulture, so
        /// MainViewModel.SysCulture can still report the system culture and not the app language.
        /// </summary>
        private CultureInfo sysCul = null;
        /// <summary>
        /// Set after the first crash is saved. When both the dispatcher and the AppDomain handlers
        /// fire for one failure, only the first one reaches SaveCrashInfo.
        /// </summary>
        private bool isCrashInfoSaved = false;

        /// <summary>
        /// The static initializer runs on first use of App, so this marks process start for the
        /// elapsed times that TraceAppInitSpeed writes.
        /// </summary>
        private static readonly DateTime _appStartTime = DateTime.Now;
        /// <summary>
        /// Set in ExecAppInitAsync to true when the cache has no installed flag for the current
        /// marketing version yet.
        /// </summary>
        private bool IsCurrentVersionFirstOpen = false;

        /// <summary>
        /// Passed on to LogHelper and to MainViewModel; nothing in this class changes it from true.
        /// </summary>
        private static bool isSelfContained = true;

  
        /// <summary>
        /// Backing field of OnAppInitedDelegate. Because it is static, handlers added to it stay
        /// for the life of the process.
        /// </summary>
        static OnAppInitedDelegate _onAppInitedDelegate = null;

        public static DateTime AppStartTime => _appStartTime;

        /// <summary>
        /// Both are assigned only in an elevated run: LogFolderPath is the "log" folder beside the
        /// program, TempLogFolderPath a backup folder under the user temp path.
        /// </summary>
        public static string LogFolderPath { get; set; }
        public static string TempLogFolderPath { get; set; }

        public App()
        {
            // Reading Instance creates the MainViewModel singleton before any other startup code
            // uses it; the local itself is never read.
            var viewModelSelfHoldLife = MainViewModel.Instance;
            // Forces software rendering for every window of this process.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            // These defaults stay in effect if reading the app environment below throws: log4net
            // on, level WARN.
            LogHelper.IsSupportLog4netLogger = true;
            LogHelper.IsSelfContained = isSelfContained;
            LogHelper.UpdateLog4NetLevel(LogLevel.WARN);

            try
            {

                var log4NetLoggerLevel = AppEnvHelper.GetAppEnv().Log4NetLoggerLevel;
                var log4NetLoggerFilter = AppEnvHelper.GetAppEnv().Log4NetLoggerFilter;
                // The environment switch overrides the default set above in both directions, and
                // its filter and level replace the WARN default.
                if (AppEnvHelper.GetAppEnv().IsSupportLog4NetLogger)
                {
                    LogHelper.IsSupportLog4netLogger = true;
                }
                else
                {
                    LogHelper.IsSupportLog4netLogger = false;
                }

                LogHelper.Log4netLoggerFilter = log4NetLoggerFilter;
                LogHelper.UpdateLog4NetLevel(log4NetLoggerLevel);

                sysCul = CultureInfo.CurrentCulture;
                // Each of the four supported languages is accepted either by its display name or
                // by its culture code; for example "English" and "en-US" both become "en-US".
                string langCode = RegistryConfigHelper.GetValue("NorviLio_LANG", "", "SOFTWARE\\\\Lets\\\\").ToString() ?? string.Empty;
                if (langCode.Equals("中文繁体", StringComparison.InvariantCultureIgnoreCase) || langCode.Equals("zh-HK", StringComparison.InvariantCultureIgnoreCase))
                {
                    langCode = "zh-HK";
                }
                else if (langCode.Equals("中文简体", StringComparison.InvariantCultureIgnoreCase) || langCode.Equals("zh-CN", StringComparison.InvariantCultureIgnoreCase))
                {
                    langCode = "zh-CN";
                }
                else if (langCode.Equals("English", StringComparison.InvariantCultureIgnoreCase) || langCode.Equals("en-US", StringComparison.InvariantCultureIgnoreCase))
                {
                    langCode = "en-US";
                }
                else if (langCode.Equals("Pусский", StringComparison.InvariantCultureIgnoreCase) || langCode.Equals("ru", StringComparison.InvariantCultureIgnoreCase))
                {
                    langCode = "ru";
                }
                else
                {

                    // Any other value, including an empty one when nothing is saved, falls back to
                    // a code derived from the OS culture.
                    langCode = SystemEnvHelper.GetValidLangCode(CultureInfo.CurrentCulture);
                }
                appLangCode = langCode;

                // Setting both thread cultures and the resource culture makes every
                // Properties.Resources string read after this point come out in the chosen
                // language.
                CultureInfo cultureInfo = new CultureInfo(langCode);
                CultureInfo.CurrentCulture = cultureInfo;
                CultureInfo.CurrentUICulture = cultureInfo;
                NorviLio.Properties.Resources.Culture = cultureInfo;

            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failure here stops construction of the App.
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("App error"), ex);
                throw;
            }
        }




        /// <summary>
        /// 保存崩溃信息
        /// </summary>
        /// <param name="exception"></param>

        private void SaveCrashInfo(Exception exception)
        {
            //保存崩溃的信息到注册表中  供守护进程检查和上报

            RegistryConfigHelper.SetValue("LastCrashExceptionMessage", "app crash:" + exception?.Message, RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");
            RegistryConfigHelper.SetValue("LastCrashVPNLinkStartTime", DIEvents.VPNLinkStartTime.ToString(), RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");
            RegistryConfigHelper.SetValue("LastCrashVPNLinkClosedTime", DateTime.Now.ToString(), RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");
            // The memory reading comes from the MemoryMonitorService that MainViewModel holds.
            RegistryConfigHelper.SetValue("LastCrashMaxMemory", MainViewModel.Instance.MemoryMonitorService.GetMemoryUsageBytes(), RegistryValueKind.String, "SOFTWARE\\\\Lets\\\\");

            // The four registry values above are written even when the exception is null, as
            // happens when ExceptionObject is not an Exception; only the logging below is skipped
            // then.
            if (exception == null)
                return;
            LogHelper.WriteLog(LogLevel.ERROR, "Crash: ", exception);
            // The message goes to APIHelperService.writeWinLog in addition to the file log.
            MainViewModel.Instance.APIHelperService.writeWinLog(exception.Message);
        }

        /// <summary>
        /// 主线程未捕获的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Once a crash has been saved, later unhandled exceptions in the AppDomain are ignored
            // here.
            if (isCrashInfoSaved)
                return;
            // ExceptionObject can be a non-Exception object, and then ex is null.
            Exception ex = e.ExceptionObject as Exception;
            SaveCrashInfo(ex);
            isCrashInfoSaved = true;
        }

        /// <summary>
        /// 子线程未捕获的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shares isCrashInfoSaved with the AppDomain handler. The event is not marked Handled,
            // so WPF still treats the exception as unhandled after this.
            if (isCrashInfoSaved)
                return;
            SaveCrashInfo(e.Exception);
            isCrashInfoSaved = true;

        }

        /// <summary>
        /// The steps run in this order: the probe argument, then the elevation branch, the
        /// single-instance check, low-level SDK init, and finally OnAppStartUp. The outer catch
        /// logs and rethrows any failure.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // 捕捉线程内未经处理的异常  
                TaskScheduler.UnobservedTaskException += (s, ex) =>
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("UnobservedTaskException"), ex.Exception);
                    ex.SetObserved();
                };

                // 设置捕获未处理异常  
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                // Both crash handlers write through SaveCrashInfo. Unobserved task exceptions are
                // logged and marked observed, so faulted tasks started without await, such as
                // ExecAppInitAsync, never end the process.
                DispatcherUnhandledException += App_DispatcherUnhandledException;

                string[] args = Environment.GetCommandLineArgs();
                foreach (string arg in args)
                {
                    // Probe mode: any argument that reduces to "checkNetFramework" after
                    // RemoveSpecialCharacters, such as "--checkNetFramework", writes a
                    // ".check_result" file in the program folder and exits with code 0 before
                    // anything else runs.
                    if ("checkNetFramework".Equals(RemoveSpecialCharacters(arg), StringComparison.OrdinalIgnoreCase))
                    {
                        // BaseDirectory ends in a separator, so GetDirectoryName on it returns the
                        // program folder itself.
                        File.WriteAllText(System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/.check_result", "JalneRix.exe Started Successfully.");
                        Environment.Exit(0);
                    }
                }

                // parameters rebuilds every argument after the first for the elevated relaunch.
                // Each one is wrapped in quotes and preceded by a space, so the program path
                // followed by /silent gives the string  "/silent" with a leading space.
                int length = 0;
                string parameters = "";
                if (args != null)
                {

                    var arg = string.Join(",", args); // 用逗号拼接数组中的所有元素  
                    length = args.Length;

                    if (length > 1)
                    {
                        for (int i = 1; i < length; i++)
                        {
                            parameters += " \"" + args[i] + "\"";
                        }
                    }
                }


                // Environment.GetCommandLineArgs puts the program path first, so UserIndex in
                // Properties holds that element.
                if (args != null && args.Length > 0)
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "UserIndex = " + args[0]);
                    Properties["UserIndex"] = args[0];
                }

                // Everything from here to OnAppStartUp runs only in an elevated process; a
                // non-elevated one takes the else branch and relaunches itself.
                if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    LogFolderPath = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), @"log");
                    TempLogFolderPath = System.IO.Path.Combine(
                        System.IO.Path.GetTempPath(), @"NorviLio_log_backup");

                    // A backup log folder left under temp is merged into the log folder and then
                    // deleted.
                    var istemplogfolderExist = Directory.Exists(TempLogFolderPath);
                    LogHelper.WriteLog(LogLevel.INFO, string.Format("istemplogfolderExist:{0}, folderpath:{1}", istemplogfolderExist, TempLogFolderPath));
                    if (istemplogfolderExist)
                    {
                        try
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "detect old log folder,start recover.");

                            // The logger is disposed before copying so its open files do not block
                            // the copy. It is reset and given the environment level again on both
                            // success and failure, so logging resumes either way.
                            LogHelper.Dispose();
                            IOHelper.DirectoryCopy(TempLogFolderPath, LogFolderPath, true);
                            Directory.Delete(TempLogFolderPath, true);

                            LogHelper.ResetLogger();
                            LogHelper.UpdateLog4NetLevel(AppEnvHelper.GetAppEnv().Log4NetLoggerLevel);
                            
                            LogHelper.WriteLog(LogLevel.INFO, "old log folder recovered.");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.ResetLogger();
                            LogHelper.UpdateLog4NetLevel(AppEnvHelper.GetAppEnv().Log4NetLoggerLevel);
                            LogHelper.WriteLog(LogLevel.INFO, "Recover log failed", ex);
                        }
                    }


                    LogHelper.WriteLog(LogLevel.DEBUG, "App Start From Administrator User");
                    // Later relative paths, such as the parent folder that DeleteV2Exe uses,
                    // resolve from the program folder because of this call.
                    Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                    // Pairs with the "after" trace below to time the single-instance check.
                    DateTime stepStartTime = DateTime.Now;
                    TraceAppInitSpeed("before if (!SingleInstance.SingleInstanceWatcher())");

                    bool isCallForExistProcess = false;
                    // Only a norvilio2 link with host "exit" counts as a request to a running
                    // instance. If no other instance exists, this copy stops right after the
                    // watcher instead of starting.
                    if (args.Length > 1 && Uri.TryCreate(args[1], UriKind.Absolute, out Uri argUri) && string.Equals(argUri.Scheme, "norvilio2", StringComparison.OrdinalIgnoreCase))
                    {
                        var nvc = HttpUtility.ParseQueryString(argUri.Query);
                        if (string.Equals(argUri.Host, "exit", StringComparison.OrdinalIgnoreCase))
                        {
                            isCallForExistProcess = true;
                        }
                    }

                    LogHelper.WriteLog(LogLevel.DEBUG, "Exec SingleInstanceWatcher: isCallForExistProcess = " + isCallForExistProcess);
                    // A false result means another instance is already running, as the log line
                    // below states; the exit flag is passed to the watcher as well.
                    if (!SingleInstance.SingleInstanceWatcher(isCallForExistProcess))
                    {
                        LogHelper.WriteLog(LogLevel.DEBUG, "SingleInstanceWatcher: The Process have been exist: exist the new process");
                        // Only a norvilio2 link is forwarded to the running instance. Other
                        // arguments are dropped, and this copy shuts down whether or not the send
                        // succeeds.
                        if (args.Length > 1 && Uri.TryCreate(args[1], UriKind.Absolute, out Uri uri) && string.Equals(uri.Scheme, "norvilio2", StringComparison.OrdinalIgnoreCase))
                        {
                            // Awaited so the link is sent before the shutdown below; the result is
                            // only logged.
                            bool ret = await NamedPipeHelper.SendAsync(args[1]);
                            LogHelper.WriteLog(LogLevel.INFO, "Send Url Schema Result: " + ret);
                        }

                        // Shutdown goes through the dispatcher, and the return keeps this copy
                        // from running the rest of startup.
                        App.Current.Dispatcher.Invoke(App.Current.Shutdown);
                        return;
                    } 

                    TraceAppInitSpeed("after if (!SingleInstance.SingleInstanceWatcher())", stepStartTime);

                    // Reaching this point with the exit flag means no other instance was running,
                    // so there is nothing to stop and this copy ends.
                    if (isCallForExistProcess)
                    {
                        App.Current.Dispatcher.Invoke(App.Current.Shutdown);
                        return;
                    }  

                    
                    LogHelper.WriteLog(LogLevel.INFO, "Start ServiceCheck");
                    
                    
                    // The service is asked for by its display name, before the SDK low-level init
                    // and the OS version query below.
                    ServiceControllerHelper.OpenService("Windows Management Instrumentation");
                    LogHelper.WriteLog(LogLevel.INFO, "End ServiceCheck");

                    // Awaited, so low-level SDK init finishes before the launch events are logged
                    // and before OnAppStartUp runs.
                    await MainViewModel.ExecAppInitSDKLowLevel();

                    // The launch and start events carry the OS version code and the marketing
                    // version; appStart also carries the language code chosen in the constructor.
                    int versionCode = SystemEnvHelper.GetOperatingSystemVersionCode();
                    var marketingVersion = AppEnvHelper.GetAppEnv().MarketingVersion;
                    var appLauchEvent = LogAppService.onAppLaunch(versionCode.ToString(), marketingVersion);
                    LogHelper.WriteLog(LogLevel.INFO, appLauchEvent);
                    var appStartEvent = LogUiService.appStart(versionCode.ToString(), marketingVersion, appLangCode);
                    LogHelper.WriteLog(LogLevel.INFO, appStartEvent);

                    // OnAppStartUp is synchronous; it starts ExecAppInitAsync without waiting for
                    // it, and the rest of init continues there.
                    OnAppStartUp(args);
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "App Need Restart From Administrator User");
                    // Relaunch path: the same program is started again with elevation, and this
                    // copy then shuts down.
                    string appRestartPath = Assembly.GetExecutingAssembly().Location;
                    // When the executing assembly is a .dll, the .exe of the same name next to it
                    // is started instead; for example, "JalneRix.dll" becomes "JalneRix.exe".
                    if (appRestartPath.EndsWith("dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        appRestartPath = appRestartPath.Substring(0, appRestartPath.Length - 3) + "exe";
                    }

                    // UseShellExecute with the "runas" verb asks Windows for elevation. The new
                    // process gets every argument except the first, which was the program path.
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        WorkingDirectory = Environment.CurrentDirectory,
                        FileName = appRestartPath,
                        Arguments = parameters,
                        Verb = "runas"
                    };

                    try
                    {
                        LogHelper.WriteLog(LogLevel.DEBUG, "App Restart From Administrator User");
                        // If elevation is refused, Process.Start throws. That is logged, and this
                        // copy still shuts down below, so the program does not start at all.
                        Process.Start(startInfo);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("App Restart From Administrator User Error: "), ex);

                    }
                    TraceAppInitSpeed("Enter Restart");

                    App.Current.Dispatcher.Invoke(App.Current.Shutdown);

                }


            }
            catch (Exception ex)
            {
                // Rethrown from an async void handler, so the exception is raised on the
                // dispatcher and reaches App_DispatcherUnhandledException.
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("Application_Startup error"), ex);
                throw;
            }
        }

        /// <summary>
        /// Runs on the UI thread in two try blocks. The first builds state and the window from
        /// cached data and only logs a failure, so the second still hooks system events and starts
        /// ExecAppInitAsync. A failure in the second block is rethrown.
        /// </summary>
        private void OnAppStartUp(string[] args)
        {
            DateTime stepStartTime = DateTime.Now;
            TraceAppInitSpeed("before Start Windows");
            try
            {
                // StartWindowsLoadingStatus reports loading progress: here InitLoaclCacheData,
                // then Start, then StartWindowLoaded, with later stages set in ExecAppSetupAsync.
                MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.InitLoaclCacheData;
                TraceAppInitSpeed("before DLLCacheData.InitData");
                // The cached data returned by APIHelperService becomes the shared DLLCacheData
                // instance, which the rest of startup reads and writes.
                var info = MainViewModel.Instance.APIHelperService.GetDllCacheData();
                DLLCacheData.SetInstance(info);
                TraceAppInitSpeed("after DLLCacheData.InitData", stepStartTime);

                // Null-conditional because the cache may hold no account yet, as on a fresh
                // install; RID and GID stay null then.
                MainViewModel.Instance.RID = info.CurrentLetsAccount?.RID;
                MainViewModel.Instance.GID = info.CurrentLetsAccount?.GID;

                stepStartTime = DateTime.Now;
                TraceAppInitSpeed("before InitViewModel");
                MainViewModel.Instance.InitViewModel(info);
                TraceAppInitSpeed("after InitViewModel", stepStartTime);

                // Falls back to the current culture only when the constructor failed before
                // capturing sysCul.
                MainViewModel.Instance.SysCulture = sysCul == null ? CultureInfo.CurrentCulture : sysCul;
   
                MainViewModel.Instance.IsSelfContained = isSelfContained;
                MainViewModel.Instance.AppEngagementTime.Start();
                // GA4Service receives the current log level as an int and the debug switch from
                // the app environment.
                GA4Service.Init((int)MainViewModel.Instance.CurrentLogLevel, AppEnvHelper.GetAppEnv().IsSupportDebugOperation);
                // Computed before the window is shown so the window opens with the current scale;
                // see UpdateSizeConversion.
                UpdateSizeConversion();
                MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.Start;

                LogHelper.WriteLog(LogLevel.INFO, "App OnAppStartUp ShowWindow");

                var isSilentStartup = false;
                // The Run key entry written by AddAppToStartupAsync passes "/silent", which
                // reduces to "silent" here.
                foreach (string arg in args)
                {
                    if ("silent".Equals(RemoveSpecialCharacters(arg), StringComparison.OrdinalIgnoreCase))
                    {
                        isSilentStartup = true;
                        break;
                    }
                }

                // A normal start shows the window now. A silent start shows nothing and instead
                // queues a connection-status check that runs when init finishes.
                if (!isSilentStartup)
                {
                    MainViewModel.Instance.ShowWindow();
                    GA4Service.TraceScreenEvent("splash");
                    MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.StartWindowLoaded;
                }
                else
                {
                    GA4Service.TraceScreenEvent("background");
                    OnAppInitedDelegate += () =>
                    {
                        //启动后要触发check 以解决暂停VPN后去关机的问题
                        MainViewModel.Instance.CheckConnectedStatus();
                    };
                }
                // The push channel is named from the device's GID, which is known once init ends.
                OnAppInitedDelegate += NotificationHelper.Init;
            }
            catch (Exception ex)
            {
                // Only logged, so startup continues with the event hooks below.
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("App Open StartWindow Failed"), ex);
            }
            TraceAppInitSpeed("after Start Windows", stepStartTime);

            try
            {
                TraceAppInitSpeed("Enter OnAppStartUpAsync");

                // The network, power and session handlers below act only after SDK init has
                // succeeded; the display handler acts at any time.
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

                // ProcessExit stops the VPN synchronously; the Exit handler has an empty body.
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                this.Exit += App_Exit;

                this.Activated += App_Activated;
                this.Deactivated += App_Deactivated;

                // Not awaited: setup runs on a worker thread while this method returns to the
                // dispatcher.
                ExecAppInitAsync(args);
                // Old install folders are cleaned up in the background.
                Task.Run(DeleteOldeVersionFolder);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("OnAppStartUp error"), ex);
                throw;
            }
        }

        /// <summary>
        /// A multicast delegate, invoked in ExecAppSetupAsync or RegisterDevice once an account is
        /// available. Handlers added after that invoke do not run unless it is invoked again, and
        /// nothing here clears it, so a second invoke would run every handler again.
        /// </summary>
        public static OnAppInitedDelegate OnAppInitedDelegate { get => _onAppInitedDelegate; set => _onAppInitedDelegate = value; }

        /// <summary>
        /// The whole body runs through Task.Run, so the parts that touch WPF objects are sent back
        /// to the UI thread with Dispatcher.Invoke.
        /// </summary>
        private async Task ExecAppInitAsync(string[] args)
        {
            await Task.Run(async () =>
            {
                SentryService.Init(this);
                MainViewModel.Instance.CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                // The GA4 user id and the "user" property are set only when the cached account has
                // a GID.
                if (!string.IsNullOrEmpty(DLLCacheData.Instance.CurrentLetsAccount?.GID))
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "GA4Service UpdateUserInfo GID = " + DLLCacheData.Instance.CurrentLetsAccount.GID);
                    GA4Service.SetUserId(DLLCacheData.Instance.CurrentLetsAccount.GID);
                    LogHelper.WriteLog(LogLevel.DEBUG, "GA4Service UpdateUserInfo RID = " + DLLCacheData.Instance.CurrentLetsAccount.RID);
                    GA4Service.SetUserProperty("user", DLLCacheData.Instance.CurrentLetsAccount.RID);
                }
                // Not awaited; OS details are logged alongside the rest of init.
                SystemEnvHelper.LogAllOSInformationAsync();

                DateTime initStepTime = DateTime.Now;
                TraceAppInitSpeed("before AppPerformenceCheck.StartListen");
                AppPerformenceCheck.StartListen();
                TraceAppInitSpeed("after AppPerformenceCheck.StartListen", initStepTime);

                // IsAppIsInstalled is written once, and the cache is saved only on the run that
                // flips it.
                if (!DLLCacheData.Instance.IsAppIsInstalled)
                {
                    DLLCacheData.Instance.IsAppIsInstalled = true;
                    MainViewModel.Instance.SaveCacheData();
                }

                // Example: the cache knows 1.2.0 and the app is 1.3.0. Then isVersionInstalled is
                // false and IsCurrentVersionFirstOpen is true; SetAppVersionInstalled records
                // 1.3.0, and the cache is saved only when it returns true.
                bool isVersionInstalled = DLLCacheData.Instance.GetAppVersionInstalled(AppEnvHelper.GetAppEnv().MarketingVersion);
                IsCurrentVersionFirstOpen = !isVersionInstalled;
                if (DLLCacheData.Instance.SetAppVersionInstalled(AppEnvHelper.GetAppEnv().MarketingVersion, true))
                {
                    MainViewModel.Instance.SaveCacheData();
                }

                initStepTime = DateTime.Now;
                TraceAppInitSpeed("before AddAppToStartup");
                // AddAppToStartupAsync and DeleteV2Exe each start their own background task, so
                // the "after" traces measure only the scheduling.
                AddAppToStartupAsync();
                TraceAppInitSpeed("after AddAppToStartup", initStepTime);

                initStepTime = DateTime.Now;
                TraceAppInitSpeed("before DeleteV2Exe");
                DeleteV2Exe();
                TraceAppInitSpeed("after DeleteV2Exe", initStepTime);

                // Resources and TaskbarIcon must be used on the UI thread. Invoke blocks this
                // worker until the tray is set up, and the null check skips setup once the
                // application is gone.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    DateTime stepStartTime = DateTime.Now;
                    TraceAppInitSpeed("before Setup TaskbarIcon");

                    try
                    {
                        // FindResource throws on a missing key; the catch below logs it, and the
                        // tray is left as far as it got.
                        MainViewModel.Instance.ConnectedTaskBarIconsource = (ImageSource)FindResource("ConnectedTaskbarIcon");
                        MainViewModel.Instance.DisconnectedTaskBarIconsource = (ImageSource)FindResource("DisconnectedTaskbarIcon");
                        MainViewModel.Instance.ConnectingTaskBarIconsource = (ImageSource)FindResource("ConnectingTaskbarIcon");
                        TaskbarIcon taskbar = (TaskbarIcon)FindResource("Taskbar");
                        taskbar.Initialized += Taskbar_Initialized;
                        MainViewModel.Instance.TaskbarIcon = taskbar;
                        if (taskbar != null)
                        {
                            // The tray is the way back to a closed window, as the notification click is.
                            taskbar.TrayMouseDoubleClick += (s, e) => MainViewModel.Instance.ShowWindow();
                            // Its menu shows the window the same way, or ends the program as norvilio2://exit does.
                            MenuItem showItem = new MenuItem { Header = NorviLio.Properties.Resources.KEY_WINDOW_SHOW, Style = (Style)FindResource("LetsMenuItem") };
                            showItem.Click += (s, e) => MainViewModel.Instance.ShowWindow();
                            MenuItem closeItem = new MenuItem { Header = NorviLio.Properties.Resources.KEY_COMMON_CLOSE_APP, Style = (Style)FindResource("LetsMenuItem") };
                            closeItem.Click += (s, e) => MainViewModel.Instance.ExitAPP();
                            taskbar.ContextMenu = new ContextMenu { Style = (Style)FindResource("LetsContextMenu"), ItemsSource = new[] { showItem, closeItem } };
                            // Setting the tooltip to empty first makes the second assignment a
                            // real change and not a same-value set, so the text is applied afresh
                            // on each mouse move.
                            taskbar.TrayMouseMove += (s, e) =>
                            {
                                taskbar.ToolTipText = string.Empty;
                                taskbar.ToolTipText = NorviLio.Properties.Resources.KEY_APP_TOOLTIPTEXT;
                            };
                        }
                        TraceAppInitSpeed("after Setup TaskbarIcon", stepStartTime);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("ExecAppInitAsync"), ex);
                    }

                });

                // Awaited, so URL links from the arguments or the pipe are handled only after the
                // first setup pass returns.
                await ExecAppSetupAsync(args);


                DateTime ts = DateTime.Now;
                TraceAppInitSpeed("before SetupUrlScheme");
                // Fire-and-forget; SetupUrlScheme also starts the named-pipe listener.
                _ = Task.Factory.StartNew(() =>
                {
                    SetupUrlScheme(args);
                });
                TraceAppInitSpeed("after SetupUrlScheme", ts);

            });
        }


        /// <summary>
        /// Moves the loading status through InitLocalDatabase, CheckEnv and InitFalconSDK, then
        /// UpdatInternalNodeList, and then RigisterDevice or GetDeviceInfo, ending at Finished.
        /// Failure paths show a dialog, and the retry paths call this method again without awaiting
        /// it, so the earlier pass runs on to the DNS check.
        /// </summary>
        async Task ExecAppSetupAsync(string[] args)
        {

            MainViewModel mainViewModel = MainViewModel.Instance;

            TraceAppInitSpeed("Enter InitApp");
            DateTime stepStartTime = DateTime.Now;
            TraceAppInitSpeed("before  LoadDataAsync");
            mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.InitLocalDatabase;
            // Database load and the environment check run in order, and both are awaited.
            await DB.LetsDatabase.LoadDataAsync();
            TraceAppInitSpeed("after  LoadDataAsync", stepStartTime);

            stepStartTime = DateTime.Now;
            TraceAppInitSpeed("before  CheckEnvForStartAppAsync");
            mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.CheckEnv;
            AppEnvCheckResult appEnvCheckResult = await AppEnvCheck.CheckEnvForStartAppAsync();
            TraceAppInitSpeed("after  CheckEnvForStartAppAsync", stepStartTime);

            // When the environment check fails, only the dialog in the else branch and the DNS
            // check at the end run.
            if (appEnvCheckResult.IsSuccess)
            {
                bool isInitSuccess = false;
                // SDK init is skipped once IsSDKInitSuccess is set, as on a retry pass of this
                // method.
                if (mainViewModel.IsSDKInitSuccess)
                {
                    isInitSuccess = true;
                }
                else
                {
                    stepStartTime = DateTime.Now;
                    TraceAppInitSpeed("before  SDKInitHelper.InitAsync");
                    mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.InitFalconSDK;

                    // Init and WarmAPI each return a tuple whose first item means success; both
                    // must be true for isInitSuccess.
                    var initSDKRet = SDKInitHelper.Instance.Init();
                    InstallTypeService installTypeService = new InstallTypeService(MainViewModel.Instance);
                    // The install type is found after SDK init and before warming;
                    // UpdateCampaignCache and the registration choice below both depend on it.
                    mainViewModel.CurrentInstallType = installTypeService.CheckInstallType();
                    LogHelper.WriteLog(LogLevel.INFO, string.Format("CurrentInstallType:{0}", mainViewModel.CurrentInstallType));
                    UpdateCampaignCache(mainViewModel.CurrentInstallType);

                    // WarmAPI receives true only for NewInstall or ReInstall.
                    var warmRet = SDKInitHelper.Instance.WarmAPI(mainViewModel.CurrentInstallType == InstallType.ReInstall || mainViewModel.CurrentInstallType == InstallType.NewInstall);

                    isInitSuccess = initSDKRet.Item1 && warmRet.Item1;
                    TraceAppInitSpeed("after  SDKInitHelper.InitAsync", stepStartTime);
                }

                // Only Maximized is restored; any other saved state, Minimized included, recovers
                // to Normal.
                if (DLLCacheData.Instance.CurrentWindowState == WindowState.Maximized)
                {
                    mainViewModel.StateToRecover = WindowState.Maximized;
                }
                else
                {
                    mainViewModel.StateToRecover = WindowState.Normal;
                }

                // When init fails there is no dialog here, and the method goes straight to the DNS
                // check.
                if (isInitSuccess)
                {
                    LogHelper.WriteLog(LogLevel.INFO, "SDKInitHelper.InitAsync success");

                    mainViewModel.IsSDKInitSuccess = true;


                    //until success
                    stepStartTime = DateTime.Now;
                    TraceAppInitSpeed("before  SDKInitHelper.UpdateNodeList");
                    mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.UpdatInternalNodeList;
                    SDKInitHelper.Instance.UpdateNodeList();
                    TraceAppInitSpeed("after  SDKInitHelper.UpdateNodeList", stepStartTime);

                    //until have
                    if (mainViewModel.CurrentInstallType != InstallType.None)
                    {
                        // RegisterDevice returns false only after its non-upgrade failure dialog,
                        // and this pass then starts a fresh setup pass.
                        bool isSuccessRegister = await RegisterDevice(mainViewModel.CurrentInstallType);
                        if (isSuccessRegister)
                        {
                            // On success, a new InstallTypeService updates its record, and the
                            // device attributes are sent.
                            InstallTypeService installTypeService = new InstallTypeService(MainViewModel.Instance);
                            installTypeService.UpdateRecord();
                            MainViewModel.Instance.SendDeviceAttribute();
                        }
                        else
                        {
                            ExecAppSetupAsync(args);
                        }

                    }
                    else
                    {
                        MainViewModel.Instance.SendDeviceAttribute();
                        // With no account in memory, device info is fetched, and on success the
                        // account is read back from DLLCacheData.
                        if (mainViewModel.CurrentAccount == null)
                        {
                            mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.GetDeviceInfo;
                            var ret = await mainViewModel.GetRegisterDeviceInfo(true);
                            if (ret.data != null && ret.data.IsSuccess())
                            {
                                mainViewModel.CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                                // The user info view switches to UserInfo only when the account
                                // has a username and is not already showing it.
                                if (!string.IsNullOrEmpty(mainViewModel.CurrentAccount.Username) && mainViewModel.CurrentUserInfoShowType != MainViewModel.UserInfoShowType.UserInfo)
                                    mainViewModel.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.UserInfo;
                            }

                        }

                        // The order is: status Finished, then the queued handlers, then
                        // IsAppInited, then the hardware check.
                        if (mainViewModel.CurrentAccount != null)
                        {
                            mainViewModel.StartWindowsLoadingStatus = StartWindowsLoadingStatus.Finished;
                            OnAppInitedDelegate?.Invoke();
                            mainViewModel.IsAppInited = true;
                            VerifyHardwareInfo();
                        }
                        else
                        {
                            AppDialogInfo appDialogInfo = new AppDialogInfo
                            {
                                Title = NorviLio.Properties.Resources.KEY_ACCOUNT_CREATE_FAILED,
                                Message = NorviLio.Properties.Resources.KEY_ACCOUNT_CREATE_FAILED_CONTENT,
                                LeftButton = NorviLio.Properties.Resources.KEY_TRY_AGAIN,
                                RightButton = NorviLio.Properties.Resources.KEY_ONLINE_SUPPORT,
                                MessageType = NorviLio.View.Converters.MessageType.None
                            };

                            // A true result starts another setup pass; a false one opens the
                            // support page.
                            bool ret = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                            if (ret)
                            {
                                ExecAppSetupAsync(args);
                            }
                            else
                            {
                                IntercomMessageBox.OpenCustomerUrlAsync();
                            }
                        }

                    }
                }
            }
            else
            {
                AppDialogInfo appDialogInfo = new AppDialogInfo
                {
                    Title = appEnvCheckResult.TipTitle,
                    Message = appEnvCheckResult.TipContent,
                    LeftButton = NorviLio.Properties.Resources.KEY_APP_RESTART,
                    RightButton = NorviLio.Properties.Resources.KEY_ONLINE_SUPPORT,
                    ShowWithoutQueue = true,
                    AppDialogType = AppDialogType.Normal
                };
                // A true result restarts the program through RestartAPP(false), and a false one
                // opens the support page. Either way the failure is logged after the dialog
                // closes.
                bool ret = await mainViewModel.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                if (ret)
                {
                    LogHelper.WriteLog(LogLevel.INFO, "Restart App Because of StartVPN");
                    MainViewModel.Instance.RestartAPP(false);
                }
                else
                {
                    IntercomMessageBox.OpenCustomerUrlAsync();
                }
                LogHelper.WriteLog(LogLevel.INFO, "AppEnvCheck.CheckEnvForStartAppAsync failed: " + appEnvCheckResult.TipContent);
            }

            //check dns setting
            ChangeDNSSettingDueToLowWindowsVersion();
        }

        /// <summary>
        /// Returns true on success and also when an upgrade is required and accepted. It returns
        /// false after any other failure, once its retry dialog has been answered.
        /// </summary>
        async Task<bool> RegisterDevice(InstallType installType)
        {
            MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.RigisterDevice;
            NorviLio.Helpers.APIResponse<NorviLio.Model.Body_of_device_API> ret = null;
            TraceAppInitSpeed("before APIHelper.RegisterDeviceWithAlias");
            // Manufacturer and model stay empty strings if reading them throws, so registration
            // still goes ahead.
            string manufacturer = "";
            string model = "";
            try
            {
                manufacturer = SystemEnvHelper.GetComputerSystemManufacturer();
                model = SystemEnvHelper.GetComputerSystemType();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("RegisterDeviceWithAlias error"), ex);
            }

            // The machine name, the hardware strings and the install type go to the registration
            // API.
            ret = await MainViewModel.Instance.APIHelperService.RegisterDeviceWithAlias(SystemEnvHelper.GetMachineName(), manufacturer, model, installType);

            // Hardware info is checked right after the call, whatever its result.
            VerifyHardwareInfo();
            TraceAppInitSpeed("after APIHelper.RegisterDeviceWithAlias");

            bool isSuccess = true;
            if (ret.data != null && ret.data.IsSuccess())
            {
                // The response is merged into the current account and saved to the cache before
                // the in-memory fields below are updated.
                DLLCacheData.Instance.CurrentLetsAccount = ret.data.MergeIntoLetsAccount(MainViewModel.Instance.CurrentAccount);
                MainViewModel.Instance.APIHelperService.SaveCacheData(DLLCacheData.Instance);

                // The event value is 1 when the response Status is 1 and 0 otherwise, together
                // with the engagement stopwatch milliseconds.
                var apiEvent = new GA4_API_Success_LoginParam(ret.data.Status == 1 ? 1 : 0, MainViewModel.Instance.AppEngagementTime.ElapsedMilliseconds);
                GA4Service.TraceEvent("API_Success_Login", JsonConvert.SerializeObject(apiEvent));

                // A new install first drops any stored country code; a non-blank CountryLocal from
                // the response is then stored.
                if (MainViewModel.Instance.CurrentInstallType == InstallType.NewInstall)
                {
                    CountryHelper.ClearLocalCountryCode();
                }

                if (!string.IsNullOrWhiteSpace(ret.data.CountryLocal))
                {
                    CountryHelper.SetLoaclCountryCode2(ret.data.CountryLocal);
                }

                MainViewModel.Instance.CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                MainViewModel.Instance.GID = DLLCacheData.Instance.CurrentLetsAccount.GID;
                MainViewModel.Instance.RID = DLLCacheData.Instance.CurrentLetsAccount.RID;
                MainViewModel.Instance.StartWindowsLoadingStatus = StartWindowsLoadingStatus.Finished;


                //dialog

                if (ret.data.Data?.dialog != null)
                {
                    // The API dialog takes priority; the free-trial dialog and the error text are
                    // used only when it is absent.
                    MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(ret.data.Data?.dialog);
                }
                else
                {
                    var freeTrailDialog = ret.data.DialogData;

                    if (freeTrailDialog != null)
                    {
                        // With mainshow false the free-trial dialog is queued now; with true it is
                        // deferred to OnAppInitedDelegate, which is invoked a few lines below.
                        if (!freeTrailDialog.mainshow)
                        {
                            MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(freeTrailDialog, isLandingPage: false);
                        }
                        else
                        {
                            OnAppInitedDelegate += () =>
                            {
                                MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(freeTrailDialog, isLandingPage: false);
                            };
                        }

                    }

                    // Error text is shown only when there is no free-trial dialog: as a
                    // notification when the main window is current, otherwise queued in
                    // NotifierHelperMsg.
                    if (!string.IsNullOrWhiteSpace(ret.data.Error)&&freeTrailDialog==null)
                    {
                        if (MainViewModel.Instance.CurrentWindow != null && MainViewModel.Instance.CurrentWindow is NorviLio.View.Pages.MainWindow)
                        {
                            NotifierHelper.ShowInformation(ret.data.Error);
                        }
                        else
                        {
                            MainViewModel.Instance.NotifierHelperMsg.Enqueue(ret.data.Error);
                        }
                    }
                }

                //dialog

                OnAppInitedDelegate?.Invoke();
                // IsAppInited is set only after the queued handlers have run.
                MainViewModel.Instance.IsAppInited = true;
            }
            else
            {

                // Upgrade errors get a forced-upgrade dialog, and every other error goes through
                // the retry handling here.
                if (ret.ApiAgentError != ApiAgentError.Upgrade)
                {
                    if (ret.ApiAgentError == Exceptions.ApiAgentError.Network)
                    {
                        // A network error resets the API agent data with "init" before the dialog
                        // appears.
                        DLLInterface.APIAgentResetData("init");
                    }

                    if (ret.ApiAgentError == ApiAgentError.Changed)
                    {
                        // Changed retries the registration at once with the same install type;
                        // there is no counter, so it repeats for as long as the API answers
                        // Changed.
                        return await RegisterDevice(installType);
                    }

                    string title = NorviLio.Properties.Resources.KEY_ACCOUNT_CREATE_FAILED;
                    string dialogName = "installation-create-id-failed";
                    // When a GID is already known, the dialog talks about getting the account
                    // rather than creating it, under a different dialog name.
                    if (!string.IsNullOrEmpty(MainViewModel.Instance.GID))
                    {
                        title = NorviLio.Properties.Resources.KEY_ACCOUNT_GET_FAILED;
                        dialogName = "installation-get-id-failed";
                    }


                    AppDialogInfo appDialogInfo = new AppDialogInfo
                    {
                        Title = title,
                        Message = NorviLio.Properties.Resources.KEY_ACCOUNT_CREATE_FAILED_CONTENT,
                        LeftButton = NorviLio.Properties.Resources.KEY_TRY_AGAIN,
                        RightButton = NorviLio.Properties.Resources.KEY_ONLINE_SUPPORT,
                        MessageType = NorviLio.View.Converters.MessageType.None,
                        AppDialogName = dialogName,
                        CloseEventToSecond = true
                    };

                    // A false result sends a support email for the matching case and then shuts
                    // down; in both cases false is returned.
                    if (!await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo))
                    {
                        if (string.IsNullOrEmpty(MainViewModel.Instance.GID))
                        {
                            await SendEmailToCS(NorviLio.Properties.Resources.KEY_OUTLOOK_SUBJECT_CREATE_ID_FAILED, NorviLio.Properties.Resources.KEY_OUTLOOK_BODY_CREATE_ID_FAILED);
                        }
                        else
                        {
                            await SendEmailToCS(NorviLio.Properties.Resources.KEY_OUTLOOK_SUBJECT_GET_ID_FAILED, NorviLio.Properties.Resources.KEY_OUTLOOK_BODY_GET_ID_FAILED);
                        }

                        App.Current.Dispatcher.Invoke(App.Current.Shutdown);

                    }

                    // Set for every non-upgrade failure, including one where shutdown has already
                    // been requested.
                    isSuccess = false;
                }
                else
                {
                    //need upgrade, apierr=1001, apiErrorMsg=XXXX
                    MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();
                    // The error data is cast to APIUpgradeError, which supplies the dialog text,
                    // the link and the button label.
                    APIUpgradeError upgradeError = ret.GetApiAgentException().ErrorData as APIUpgradeError;
                    AppDialogInfo appDialogInfo = new AppDialogInfo
                    {
                        Title = NorviLio.Properties.Resources.KEY_TIPS,
                        Message = upgradeError.Desc,
                        UpgradeUrl = upgradeError.Url,
                        LeftButton = upgradeError.Button,
                        RightButton = NorviLio.Properties.Resources.KEY_COMMON_CLOSE_APP,
                        IsForceUpgrade = true,
                        AppDialogType = AppDialogType.VersionUpgrade,
                        GroupName = "app-update-error"
                    };

                    // A false result ends the process with exit code 0; a true one returns with
                    // isSuccess still true.
                    if (!await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo))
                    {
                        Environment.Exit(0);
                    }

                }
            }
            return isSuccess;

        }

        /// <summary>
        /// EscapeDataString percent-encodes both parts, so "ID failed" becomes "ID%20failed" and
        /// fits the mailto query. The cmd "start" command, given an empty title, opens the link
        /// with the default mail handler.
        /// </summary>
        async Task SendEmailToCS(string subject, string body)
        {
            var encodedSubject = Uri.EscapeDataString(subject);
            var encodedBody = Uri.EscapeDataString(body);

            string command = $"start \"\" \"mailto:support@helpdesk.example?subject={encodedSubject}&body={encodedBody}\"";
            string retCMD = await CMDHelper.RunCmdAsync(command);
            LogHelper.WriteLog(LogLevel.INFO, "stop wifi hostednetwork command = " + command + "\r\nresult: " + retCMD);
        }

        /// <summary>
        /// Recomputes the size rate. A window that is already shown is then closed and reopened so
        /// it picks up the new rate, and it always ends minimized.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                UpdateSizeConversion();
                if (MainViewModel.Instance.HasWindowShown())
                {
                    MainViewModel.Instance.CloseWindow();
                    LogHelper.WriteLog(LogLevel.INFO, "App SystemEvents_DisplaySettingsChanged ShowWindow");
                    MainViewModel.Instance.ShowWindow();
                    if (MainViewModel.Instance?.CurrentWindow != null)
                    {
                        MainViewModel.Instance.CurrentWindow.WindowState = WindowState.Minimized;
                    }
                }

            });
        }

        /// <summary>
        /// New, re-install and copy installs clear Self and UploadAdCampaignInfo. Upgrade sets Self
        /// only when UploadAdCampaignInfo is non-empty, and other types keep Self as it was. The
        /// cache is saved in every case.
        /// </summary>
        void UpdateCampaignCache(InstallType installType)
        {
            if (DLLCacheData.Instance.CampaignAttributeData == null)
            {
                DLLCacheData.Instance.CampaignAttributeData = new CampaignAttribute();
            }

            if (installType == InstallType.NewInstall || installType == InstallType.ReInstall || installType == InstallType.CopyInstall)
            {
                DLLCacheData.Instance.CampaignAttributeData.Status.Self = false;
                DLLCacheData.Instance.UploadAdCampaignInfo = string.Empty;
            }
            else if (installType == InstallType.Upgrade)
            {
                DLLCacheData.Instance.CampaignAttributeData.Status.Self = !string.IsNullOrEmpty(DLLCacheData.Instance.UploadAdCampaignInfo);
            }

            // Whenever Self ends false, Content takes the campaign from the app environment and a
            // timestamp in whole seconds since the Unix epoch, as a string.
            if (!DLLCacheData.Instance.CampaignAttributeData.Status.Self)
            {
                DLLCacheData.Instance.CampaignAttributeData.Content.Self = AppEnvHelper.GetAppEnv().ADCampaign;
                DLLCacheData.Instance.CampaignAttributeData.Content.TimeStamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString();
            }
            MainViewModel.Instance.SaveCacheData();
        }

        static void UpdateSizeConversion()
        {
            // The shorter side of the primary screen is divided by 1080 and the difference from 1
            // is halved. For example, 1920x1080 gives 1 and 1.0; 3840x2160 gives 2 and then 1.5;
            // 1366x768 gives about 0.711 and then 0.856.
            double rate = Math.Min(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight) / 1080;

            rate = (rate - 1) / 2 + 1;

            if (double.IsNaN(rate))
            {
                rate = 1;
            }
            else
            {
                // Clamped to 0.8..4. The low end applies when the shorter side is at most 648
                // pixels; the high end applies from 7560 pixels. A NaN ratio becomes 1.
                if (rate < 0.8)
                {
                    rate = 0.8;
                }
                if (rate > 4)
                {
                    rate = 4;
                }
            }

            MainViewModel.SizeConversionRate = rate;

        }

        /// <summary>
        /// UrlSchemeHelper.Setup runs first. A norvilio2 link passed on the command line is then
        /// handled as a pipe message with code 1, and only then does the listener start for links
        /// sent by later copies.
        /// </summary>
        private void SetupUrlScheme(string[] args)
        {

            UrlSchemeHelper.Setup();

            if (args.Length > 1 && Uri.TryCreate(args[1], UriKind.Absolute, out Uri uri) && string.Equals(uri.Scheme, "norvilio2", StringComparison.OrdinalIgnoreCase))
            {
                NamedPipeHelper_PipeResultCallBackEvent(1, args[1]);
            }

            NamedPipeHelper.PipeResultCallBackEvent += NamedPipeHelper_PipeResultCallBackEvent;
            NamedPipeHelper.ReceiveAsync();
        }

        private static void DeleteV2Exe()
        {
            Task.Run(() =>
            {

                string currentDirectory = Environment.CurrentDirectory;
                // The parent of the current directory, which Application_Startup set to the
                // program folder, so "Lets.exe" is looked for one level above it.
                DirectoryInfo dir = new DirectoryInfo(currentDirectory + "\\..\\");
                string rootPath = dir.FullName;

                LogHelper.WriteLog(LogLevel.DEBUG, "App currentDirectory = " + currentDirectory + "; rootPath = " + rootPath);

                string v2ExePath = rootPath + "Lets.exe";

                if (File.Exists(v2ExePath))
                {
                    try

                    {
                        File.Delete(v2ExePath);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        // On access denied, a read-only attribute is cleared and the delete is
                        // tried again; without that attribute the error is only logged.
                        FileAttributes attributes = File.GetAttributes(v2ExePath);

                        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            attributes &= ~FileAttributes.ReadOnly;
                            File.SetAttributes(v2ExePath, attributes);

                            File.Delete(v2ExePath);
                        }
                        else
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("Failed 1 to delete v2 Exe: " + v2ExePath), uae);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("Failed 2 to delete v2 Exe: " + v2ExePath), ex);
                    }
                }
            });
        }

        private void App_Deactivated(object sender, EventArgs e)
        {
            MainViewModel.Instance.IsAppActivated = false;
        }

        private void App_Activated(object sender, EventArgs e)
        {
            MainViewModel.Instance.IsAppActivated = true;
        }

        /// <summary>
        /// Each pipe message runs on the thread pool. Code 1 goes to ExecuteUrlSchemeAsync, and any
        /// other code is logged as an error with its text.
        /// </summary>
        private async void NamedPipeHelper_PipeResultCallBackEvent(int code, string msg)
        {
            await Task.Run(async () =>
            {
                if (code == 1)
                {
                    await MainViewModel.Instance.ExecuteUrlSchemeAsync(code, msg);
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "NamedPipeHelper_PipeResultCallBackEvent Failed: code = " + code + "; msg = " + msg);
                }
            });
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
        }

        private void Taskbar_Initialized(object sender, EventArgs e)
        {

        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend and Resume are acted on; other power modes are ignored.
            if (e.Mode == PowerModes.Suspend)
            {
                OnSystemEventSuspend();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                OnSystemEventResume();
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            OnSystemShutdown(e.Reason);
        }

        private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            OnNewtorkChange();
        }

        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            OnNewtorkChange();
        }

        static void OnSystemEventSuspend()
        {
            // This handler and the resume, shutdown and network handlers below do nothing until
            // IsSDKInitSuccess is set, so OS events during startup are dropped.
            if (MainViewModel.Instance.IsSDKInitSuccess)
            {
                LogHelper.WriteLog(LogLevel.INFO, "App Receive OS Message：" + WinMessageTypes.sleep.ToDescriptionString() + "; IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess);

                // Suspend stops the engagement stopwatch, and resume starts it again, so sleep
                // time is not counted.
                MainViewModel.Instance.AppEngagementTime.Stop();
                GA4Service.TraceScreenEvent("background");
                GA4Service.HandleEvent(GA4HandleEvent.DEVICE_SLEEP);
                DLLHelper.HandleWinMessage(WinMessageTypes.sleep);
            }
        }

        static void OnSystemEventResume()
        {
            if (MainViewModel.Instance.IsSDKInitSuccess)
            {
                LogHelper.WriteLog(LogLevel.INFO, "App Receive OS Message：" + WinMessageTypes.wake.ToDescriptionString() + "; IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess);

                GA4Service.HandleEvent(GA4HandleEvent.DEVICE_WAKE);
                MainViewModel.Instance.AppEngagementTime.Start();
                // On resume the current screen is reported again: the selected tab for the main
                // window, or "splash" for the start window.
                if (MainViewModel.Instance.CurrentWindow is NorviLio.View.Pages.MainWindow)
                {
                    MainViewModel.Instance.TracePageEvent(MainViewModel.Instance.MainWindowTabSelectedIndex);

                }
                else if (MainViewModel.Instance.CurrentWindow is NorviLio.View.Pages.StartWindow)
                {
                    GA4Service.TraceScreenEvent("splash");
                }

                // Resume notifies the SDK asynchronously, while suspend, shutdown and network
                // changes do it synchronously.
                DLLHelper.HandleWinMessageAsync(WinMessageTypes.wake);
            }
        }

        static void OnSystemShutdown(SessionEndReasons sessionEndReason)
        {
            if (MainViewModel.Instance.IsSDKInitSuccess)
            {
                LogHelper.WriteLog(LogLevel.INFO, "App Receive OS Message[OnSystemShutdown]：" + WinMessageTypes.shutdown.ToDescriptionString() + "; reason = " + sessionEndReason + "; IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess);
                // The SDK is notified first, and the VPN stop is then started without awaiting it.
                DLLHelper.HandleWinMessage(WinMessageTypes.shutdown);
                MainViewModel.Instance.ExecStopVPNAsync(StartVPNTypes.StartByAuto);
                try
                {
                    // Removes the "(lets)" subkey under the DNS policy config; a failed delete is
                    // only logged. ProcessExit removes the same key.
                    RegistryConfigHelper.DeleteSubKeyTree("(lets)", Registry.LocalMachine, "SYSTEM\\ControlSet001\\Services\\Dnscache\\Parameters\\DnsPolicyConfig\\");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("delete ConstantData.REGISTRY_PATH_DNS_CACHE Error"), ex);
                }
            }
        }

        static void OnNewtorkChange()
        {
            if (MainViewModel.Instance.IsSDKInitSuccess)
            {
                LogHelper.WriteLog(LogLevel.INFO, "App Receive OS Message：" + WinMessageTypes.netchange.ToDescriptionString() + "; IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess);

                MainViewModel.Instance.APIHelperService.WindowsNetworkChanged();
                GA4Service.HandleEvent(GA4HandleEvent.NET_CHANGE);
                DLLHelper.HandleWinMessage(WinMessageTypes.netchange);
            }
        }

        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            LogHelper.WriteLog(LogLevel.INFO, "App ProcessExit[CurrentDomain_ProcessExit]: IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess + ";  VPN Status = " + MainViewModel.Instance.CurrentVPNStatus + "; IsSDKInitSuccess = " + MainViewModel.Instance.IsSDKInitSuccess);
            // Unlike session end, this stops the VPN synchronously first and notifies the SDK
            // afterwards.
            if (MainViewModel.Instance.IsSDKInitSuccess)
            {

                MainViewModel.Instance.ExecStopVPNSync(StartVPNTypes.StartByAuto);

                DLLHelper.HandleWinMessage(WinMessageTypes.shutdown);

                try
                {
                    RegistryConfigHelper.DeleteSubKeyTree("(lets)", Registry.LocalMachine, "SYSTEM\\ControlSet001\\Services\\Dnscache\\Parameters\\DnsPolicyConfig\\");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("delete ConstantData.REGISTRY_PATH_DNS_CACHE Error"), ex);
                }
            }
        }

        /// <summary>
        /// Writes a TRACE line with the milliseconds since process start and, when a step start is
        /// given, the milliseconds for that step. Example: 1500 ms after start with a step begun
        /// 200 ms ago logs ConsumeFromStart = 1500 and ConsumeForStep = 200.
        /// </summary>
        public static void TraceAppInitSpeed(string keyword, DateTime? stepStartTime = null)
        {
            if (stepStartTime != null)
            {
                LogHelper.WriteLog(LogLevel.TRACE, string.Format("-------------------------- AppSpeed[MilliSec]: ConsumeFromStart = {0}; key = {1}; ConsumeForStep = {2}", Convert.ToInt64((DateTime.Now - AppStartTime).TotalMilliseconds), keyword, Convert.ToInt64((DateTime.Now - stepStartTime)?.TotalMilliseconds)));
            }
            else
            {
                LogHelper.WriteLog(LogLevel.TRACE, string.Format("-------------------------- AppSpeed[MilliSec]: ConsumeFromStart = {0}; key = {1}", Convert.ToInt64((DateTime.Now - AppStartTime).TotalMilliseconds), keyword));
            }
        }

        private async void DeleteOldeVersionFolder()
        {
            await Task.Run(() =>
            {
                // The current marketing version is both the version that is kept and the starting
                // value for the newest version found.
                var currentVerionInfo = new Version(AppEnvHelper.GetAppEnv().MarketingVersion);
                var latestVersionInfo = currentVerionInfo;

                DirectoryInfo current = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The parent of the program folder is the root that holds the "app-" version
                // folders.
                var appRootPath = current.Parent; //app
                var allAppDirInfos = appRootPath.GetDirectories();

                // The first pass finds the newest "app-" version; names that do not parse as a
                // Version are logged and skipped.
                foreach (var appDirInfo in allAppDirInfos)
                {
                    if (appDirInfo.Name.StartsWith("app-", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            var folderVersion = new Version(appDirInfo.Name.Substring(4));
                            if (latestVersionInfo.CompareTo(folderVersion) < 0)
                            {
                                latestVersionInfo = folderVersion;
                            }
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("DeleteOldeVersionFolder"), ex1);
                        }
                    }
                }

                var currentAppPath = System.IO.Path.Combine(appRootPath.FullName, current.Name);

                // The second pass deletes every "app-" folder except the current version, the
                // newest version and the folder the program runs from. Example: running from
                // app-1.2.0 next to app-1.1.0 and app-1.3.0 deletes only app-1.1.0.
                foreach (var appDirInfo in allAppDirInfos)
                {
                    if (appDirInfo.Name.StartsWith("app-", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            var folderVersion = new Version(appDirInfo.Name.Substring(4));
                            if (folderVersion.CompareTo(currentVerionInfo) != 0 && folderVersion.CompareTo(latestVersionInfo) != 0 && !string.Equals(System.IO.Path.Combine(appRootPath.FullName, appDirInfo.Name), currentAppPath, StringComparison.InvariantCultureIgnoreCase))
                            {
                                appDirInfo.Delete(recursive: true);
                            }
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("DeleteOldeVersionFolder"), ex1);
                        }
                    }
                    // A "packages" folder in the root is always deleted.
                    if (appDirInfo.Name.Equals("packages", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            appDirInfo.Delete(recursive: true);
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("DeleteOldeVersionFolder, delete packages"), ex1);
                        }

                    }
                }

                foreach (var fileInfo in appRootPath.GetFiles())
                {
                    // A process-start log file of that exact name in the root is deleted as well.
                    if (fileInfo.Name.Equals("squirrel-processstart.log", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            fileInfo.Delete();
                        }
                        catch (Exception ex1)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("Delete file: " + fileInfo.FullName), ex1);
                        }
                    }
                }

            });
        }
        private static void AddAppToStartupAsync()
        {
            Task.Run(() =>
            {
                bool enableStartup = false;
                try
                {
                    // The default is true when the value is missing; a value that cannot be
                    // converted to bool disables startup.
                    enableStartup = Convert.ToBoolean(RegistryConfigHelper.GetValue("LetsEnableStartup", true, "SOFTWARE\\\\Lets\\\\"));
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("AddAppToStartupAsync"), ex);
                    enableStartup = false;
                }
                if (enableStartup)
                {
                    string path = Process.GetCurrentProcess().MainModule.FileName;
                    // The entry is the quoted program path followed by /silent, which OnAppStartUp
                    // detects as a silent start.
                    path = "\"" + path + "\" /silent";
                    var startUpValue = RegistryConfigHelper.GetValue("JalneRix", "", "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run")?.ToString();
                    // The value is written only when it differs, compared case-insensitively, so
                    // an unchanged entry is left alone.
                    if (!path.Equals(startUpValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegistryConfigHelper.SetValue("JalneRix", path, RegistryValueKind.String, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                    }
                }
                else
                {
                    // When startup is disabled, or the setting could not be read, the Run entry is
                    // deleted.
                    RegistryConfigHelper.DeleteValue("JalneRix", "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
            });
        }

        /// <summary>
        /// Keeps only digits, '.', '_' and characters from 'A' to 'z', which also includes the six
        /// between 'Z' and 'a', such as '[' and '^'. For example, "--silent" and "/silent" both
        /// become "silent".
        /// </summary>
        static string RemoveSpecialCharacters(string str)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if ((str[i] >= '0' && str[i] <= '9') || (str[i] >= 'A' && str[i] <= 'z') || str[i] == '.' || str[i] == '_')
                {
                    result.Append(str[i]);
                }
            }
            return result.ToString();
        }

        static void ChangeDNSSettingDueToLowWindowsVersion()
        {
            var dnsStrategy = DLLInterface.GetDNSPolicy();

            // A value of 7 is used when the OS version cannot be read, so a failed read counts as
            // older than 10.
            int osVersionCode = 7;
            try
            {
                osVersionCode = SystemEnvHelper.GetOperatingSystemVersionCode();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("Fail to get os Version. treat os as windows 7"), ex);
            }

            // Only policy 0 on an OS version code below 10 is changed.
            if (dnsStrategy == 0 && osVersionCode < 10)
            {

                // The policy is set to 1 before the dialog is shown. The dialog has only a confirm
                // button, and the restart follows whatever it returns.
                DLLInterface.SetDNSPolicy(1);
                _ = Task.Run(async () =>
                {
                    AppDialogInfo appDialogInfo = new AppDialogInfo
                    {
                        Title = NorviLio.Properties.Resources.KEY_DNS_SETTING_CONFIRMATION_HEADER,
                        Message = NorviLio.Properties.Resources.KEY_DNS_INCOMPATIBLE_WARNING,
                        LeftButton = null,
                        RightButton = NorviLio.Properties.Resources.KEY_DNS_SETTING_CONFIRM,
                        MessageType = NorviLio.View.Converters.MessageType.None
                    };

                    await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                    LogHelper.WriteLog(LogLevel.INFO, "Restart App Because of incompatable DNS Setting with windows version less than 10");
                    MainViewModel.Instance.RestartAPP(true);
                });

            }
        }

        private static void VerifyHardwareInfo()
        {
            try
            {
                HardWareInfo hwInfo = HardWareInfo.GetCurrentHardwareInfo();
                // When current and cached info differ, non-null new info is stored and the cache
                // saved, and IsUpdateHardwareInfo is set in every such case. Any exception is
                // logged.
                if (!hwInfo.Equals(DLLCacheData.Instance.HardWareInfo))
                {
                    if (hwInfo != null)
                    {
                        DLLCacheData.Instance.HardWareInfo = hwInfo;
                        MainViewModel.Instance.SaveCacheData();
                    }
                    DLLCacheData.Instance.IsUpdateHardwareInfo = true;
                    LogHelper.WriteLog(LogLevel.DEBUG, "Ready to update hardware info: " + hwInfo.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("VerifyHardwareInfo"), ex);
            }
        }
    }
}
