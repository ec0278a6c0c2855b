/*
 * Drives an in-app upgrade through Squirrel's UpdateManager and exposes its progress as bindable
 * state. It derives a release-feed folder from Url, checks it for a newer release, downloads that
 * release and applies it, then rewrites uninstall registry values and restarts. DoAppUpgradeAsync
 * picks a Windows 7-or-lower or a Windows 8-or-higher variant, while DoAppUpgrade downloads
 * through a WebClient and uses ManualResetEventSlim signals for start timeouts and user
 * cancellation. VersionUpgradeStatus is the central state, and its setter re-announces every
 * derived Is* flag so bound buttons, cancel links and progress views follow it. Static fields
 * shared with exit handling coordinate an install in progress with application shutdown: CanExist
 * and WaitForUpgradeFinish watch an event that GetInstalMRESlim arms and InstallUpgradeFinshed
 * releases.
 */
using NorviLio.Logging;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.ViewModel;
using Squirrel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using Utils;

namespace NorviLio.ViewModel
{
    /// <summary>
    /// Version Upgrade View Model
    /// </summary>
    public class VersionUpgradeViewModel : NotifyObject
    {

        /// <summary>
        /// Cached OS check, null until first successfully computed. Being static, it is shared by
        /// every instance and computed at most once per process.
        /// </summary>
        private static Nullable<bool> _isWin7OrLower = null;

        /// <summary>
        /// true if verison is win7, vista or lower
        /// </summary>
        public bool IsWin7OrLower
        {
            get
            {
                try
                {
                    // Only computes when nothing is cached yet. If parsing the OS version throws,
                    // the catch logs it and the field stays null, so this read returns false and
                    // the next read tries again.
                    if (_isWin7OrLower == null)
                    {
                        Version winVersion = new Version(SystemEnvHelper.GetOperatingSystemVersion());
                        // Version compares component by component, so for example 6.1.7601 is
                        // below 6.2 (true) and 10.0 is not (false).
                        Version win8Version = new Version("6.2");
                        _isWin7OrLower = (winVersion < win8Version);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"get property IsWin7OrLower"), e);
                }
                // Falls back to false when the check has never succeeded, which sends
                // DoAppUpgradeAsync down the Windows 8-or-higher path.
                return _isWin7OrLower.GetValueOrDefault(false);
            }
        }


        private static VersionUpgradeViewModel _instance = null;
        /// <summary>
        /// Singleton
        /// </summary>
        public static VersionUpgradeViewModel Instance
        {
            get
            {
                // Lazily created on first access and then reused; every caller shares this one
                // instance and therefore one upgrade state.
                if (_instance == null)
                {
                    _instance = new VersionUpgradeViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Written as the DisplayVersion registry value by UpdateRegistryValue just before a
        /// restart; if it is still null at that point, that null is what gets passed to the
        /// registry helper.
        /// </summary>
        public string RecommendedUpgradeCacheVersion { get; set; }

        /// <summary>
        /// Install-in-progress event: while it is non-null and unset, an apply step is running and
        /// CanExist returns false. GetInstalMRESlim arms it, and InstallUpgradeFinshed sets it and
        /// clears the field.
        /// </summary>
        private static ManualResetEventSlim _InstalUpgradeMRESlim = null;
        /// <summary>
        /// Set when the app has been asked to exit; the upgrade paths then skip the automatic
        /// restart, and DoAppUpgrade refuses to start applying a release.
        /// </summary>
        private static bool _IsExistRequested = false;
        private static object locker = new object();
        /// <summary>
        /// Upgrade Status Enum
        /// </summary>
        public enum UpgradeStatus
        {
            /// <summary>
            /// Normal flow is WaitingUpgrade, then Downloading, then Upgrading, then Restarting;
            /// UpgradeError can be entered from any step, and the UI flags below are all derived
            /// from this value.
            /// </summary>
            WaitingUpgrade, //have waiting version
            Downloading,    //download from server
            Upgrading,      //upgrading
            UpgradeError,   //happen error when upgrade
            Restarting      //restart and run new version
        }

        private UpgradeStatus _versionUpgradeStatus;

        /// <summary>
        /// current upgrade status
        /// </summary>
        public UpgradeStatus VersionUpgradeStatus
        {
            get
            {
                return _versionUpgradeStatus;
            }
            set
            {
                // Every Is* flag below is computed from the status, so each must be re-announced
                // here; a new status-derived property also needs its name added to this list or
                // bindings will not refresh.
                if (_versionUpgradeStatus != value)
                {
                    _versionUpgradeStatus = value;
                    RaisePropertyChanged("VersionUpgradeStatus");
                    RaisePropertyChanged("IsShowButton1");
                    RaisePropertyChanged("IsShowButton2");
                    RaisePropertyChanged("IsWaitingUpgrade");
                    RaisePropertyChanged("IsUpgrading");
                    RaisePropertyChanged("IsUpgradeError");
                    RaisePropertyChanged("IsUpgradeSuccess");
                    RaisePropertyChanged("IsShowCancel");
                    RaisePropertyChanged("IsShowDownloadPackage");
                }
            }
        }


        private string _title;
        /// <summary>
        /// upgrade title 
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // IsShowTitle depends on the title text, so both names are raised together.
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("IsShowTitle");
                }
            }
        }

        /// <summary>
        /// show title
        /// </summary>
        public bool IsShowTitle
        {
            get
            {
                return !String.IsNullOrEmpty(Title);
            }
        }

        private string _message;
        /// <summary>
        /// upgrade message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Same pattern as Title: IsShowMessage is derived from the text and is
                // re-announced with it.
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                    RaisePropertyChanged("IsShowMessage");
                }
            }
        }

        /// <summary>
        /// show message
        /// </summary>
        public bool IsShowMessage
        {
            get
            {
                return !String.IsNullOrEmpty(Message);
            }
        }

        private string _url;
        /// <summary>
        /// upgrade download url
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    RaisePropertyChanged("Url");
                }
            }
        }

        private string _button1;
        /// <summary>
        /// button1 text
        /// </summary>
        public string Button1
        {
            get
            {
                return _button1;
            }
            set
            {
                if (_button1 != value)
                {
                    _button1 = value;
                    RaisePropertyChanged("Button1");
                    // IsShowButton1 depends on both the text and the status, so this setter and
                    // the status setter both notify it.
                    RaisePropertyChanged("IsShowButton1");
                }
            }
        }

        /// <summary>
        /// true if display button1, otherwise false
        /// </summary>
        public bool IsShowButton1
        {
            get
            {
                // Shown only while an upgrade is waiting and the button has text; for example,
                // during Downloading the button hides even if Button1 is set.
                return !String.IsNullOrEmpty(Button1) && IsWaitingUpgrade;
            }
        }

        private string _button2;
        /// <summary>
        /// button2 text
        /// </summary>
        public string Button2
        {
            get
            {
                return _button2;
            }
            set
            {
                if (_button2 != value)
                {
                    _button2 = value;
                    RaisePropertyChanged("Button2");
                    RaisePropertyChanged("IsShowButton2");
                }
            }
        }

        /// <summary>
        /// true if show button2, otherwise false
        /// </summary>
        public bool IsShowButton2
        {
            get
            {
                // Same rule as IsShowButton1, applied to the second button.
                return !String.IsNullOrEmpty(Button2) && IsWaitingUpgrade;
            }
        }

        private bool _isForceUpgrade;
        /// <summary>
        /// is force upgrade
        /// </summary>
        public bool IsForceUpgrade
        {
            get
            {
                return _isForceUpgrade;
            }
            set
            {
                if (_isForceUpgrade != value)
                {
                    _isForceUpgrade = value;
                    RaisePropertyChanged("IsForceUpgrade");
                }
            }
        }

        private string _errorInfo;
        /// <summary>
        /// error information
        /// </summary>
        public string ErrorInfo
        {
            get
            {
                return _errorInfo;
            }
            set
            {
                if (_errorInfo != value)
                {
                    _errorInfo = value;
                    RaisePropertyChanged("ErrorInfo");
                }
            }
        }


        /// <summary>
        /// if have new version wait for upgrade
        /// </summary>
        public bool IsWaitingUpgrade
        {
            get
            {
                return VersionUpgradeStatus == UpgradeStatus.WaitingUpgrade;
            }
        }

        /// <summary>
        /// if upgrading
        /// </summary>
        public bool IsUpgrading
        {
            get
            {
                // Downloading and Upgrading both count as busy, so one indicator covers the
                // download phase and the apply phase.
                return VersionUpgradeStatus == UpgradeStatus.Downloading || VersionUpgradeStatus == UpgradeStatus.Upgrading;
            }
        }

        private string _upgradingProgressTip = "";
        /// <summary>
        /// upgrading progress tip
        /// </summary>
        public string UpgradingProgressTip
        {
            get
            {
                return _upgradingProgressTip;
            }
            set
            {
                if (_upgradingProgressTip != value)
                {
                    _upgradingProgressTip = value;
                    RaisePropertyChanged("UpgradingProgressTip");
                }
            }
        }

        /// <summary>
        /// if upgrade error
        /// </summary>
        public bool IsUpgradeError
        {
            get
            {
                return VersionUpgradeStatus == UpgradeStatus.UpgradeError;
            }
        }

        /// <summary>
        /// if upgrade success
        /// </summary>
        public bool IsUpgradeSuccess
        {
            get
            {
                return VersionUpgradeStatus == UpgradeStatus.Restarting;
            }
        }

        /// <summary>
        /// if in downloading, could cancel
        /// </summary>
        public bool IsShowCancel
        {
            get
            {
                // Cancel is offered only while downloading; once Upgrading starts, the release is
                // being applied and no cancel is shown.
                return VersionUpgradeStatus == UpgradeStatus.Downloading;
            }
        }

        /// <summary>
        /// if upgrade error, could download package
        /// </summary>
        public bool IsShowDownloadPackage
        {
            get
            {
                // Offered only in the error state, so the user can fetch the package manually
                // after a failed attempt.
                return VersionUpgradeStatus == UpgradeStatus.UpgradeError;
            }
        }

        /// <summary>
        /// Button DownloadPackage recource string
        /// </summary>
        public string ButtonDownloadPackage
        {
            get
            {
                return Resources.KEY_DOWNLOAD_UPGRADE_PACKAGE_ONLINE;
            }
        }

        /// <summary>
        /// Holds a 0 to 100 value taken directly from the Squirrel progress callbacks or from
        /// WebClient's ProgressPercentage.
        /// </summary>
        double _ProgressBarPercentage;
        /// <summary>
        /// Upgrading Progress
        /// </summary>
        public double PrograssBarPercentage
        {
            get
            {
                return _ProgressBarPercentage;
            }
            set
            {
                // There is no equality check here, unlike the other setters, so every progress
                // report raises a notification even when the value has not changed.
                _ProgressBarPercentage = value;
                RaisePropertyChanged("PrograssBarPercentage");
            }
        }

        /// <summary>
        /// Holds the current Squirrel download and apply operations; the Windows 8-or-higher
        /// progress callback reads DownloadTask while that download is running.
        /// </summary>
        private Task? DownloadTask { get; set; }
        private Task? InstallTask { get; set; }

        /// <summary>
        /// Returns the existing event if it is still unset, and otherwise creates a fresh unset
        /// one. For example, null gives a new event, a set event is replaced, and an unset event is
        /// returned as is. Callers first check that no install is running and then rely only on the
        /// static field being armed.
        /// </summary>
        private static ManualResetEventSlim? GetInstalMRESlim()
        {
            if (_InstalUpgradeMRESlim == null)
            {
                _InstalUpgradeMRESlim = new ManualResetEventSlim(false);
            }
            else if (_InstalUpgradeMRESlim.IsSet)
            {
                _InstalUpgradeMRESlim = new ManualResetEventSlim(false);
            }
            return _InstalUpgradeMRESlim;
        }

        /// <summary>
        /// async void, so the caller returns immediately and cannot await completion; the wait runs
        /// on a thread-pool thread. If no install is armed, the task ends at once.
        /// </summary>
        public static async void WaitForUpgradeFinish()
        {
            await Task.Run(() =>
            {
                // The install side sets the event and drops it; the waiter keeps its own reference
                // and disposes it once woken.
                var installMRESlim = _InstalUpgradeMRESlim;
                if (installMRESlim != null)
                {
                    installMRESlim.Wait();
                    installMRESlim.Dispose();
                }
            });
        }
        /// <summary>
        /// Returns false only while an install event exists and has not been set; with no event, or
        /// one already released, exiting is allowed.
        /// </summary>
        public static bool CanExist()
        {
            lock (locker)
            {
                if (_InstalUpgradeMRESlim != null && !_InstalUpgradeMRESlim.IsSet)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Sets the event to wake any WaitForUpgradeFinish waiter, then drops it so CanExist
        /// becomes true. Because the field is nulled under the lock, repeated calls after the first
        /// do nothing.
        /// </summary>
        public void InstallUpgradeFinshed()
        {
            lock (locker)
            {
                _InstalUpgradeMRESlim?.Set();
                _InstalUpgradeMRESlim = null;
            }
        }

        /// <summary>
        /// Read and written under the same lock as the install event, so exit handling and the
        /// upgrade paths see a consistent value.
        /// </summary>
        public static bool IsExistRequested
        {
            get
            {
                lock (locker)
                {
                    return _IsExistRequested;
                }
            }
            set
            {
                lock (locker)
                {
                    _IsExistRequested = value;
                }
            }
        }
        /// <summary>
        /// Do App Upgrade
        /// </summary>
        public void DoAppUpgradeAsync(CancellationTokenSource cts)
        {
            // Uses the cached OS check to choose between the two Squirrel-based flows; both return
            // to the caller before the work finishes.
            if (IsWin7OrLower)
            {
                // This variant never arms the install event, so CanExist stays true for its whole
                // run.
                DoAppUpgradeWin7OrLower();
            }
            else
            {
                DoAppUpgradeWin8OrHigherAsync(cts);
            }
        }

        /// <summary>
        /// Upgrade on windows7 or vista
        /// </summary>
        private async void DoAppUpgradeWin7OrLower()
        {
            // Re-entry is refused once an apply or a restart has begun; calls made in the other
            // states start a new run.
            if (VersionUpgradeStatus == UpgradeStatus.Upgrading || VersionUpgradeStatus == UpgradeStatus.Restarting)
            {
                return;
            }

            // The work runs on the thread pool, so the property setters below raise change
            // notifications from a background thread.
            var myTask = Task.Run(async () =>
            {
                try
                {
                    VersionUpgradeStatus = UpgradeStatus.Downloading;
                    UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_DOWNLOADING, "0", "100");
                    PrograssBarPercentage = 0.0;

                    // With no Url the run ends here, and the status stays at Downloading.
                    if (String.IsNullOrEmpty(Url))
                    {
                        return;
                    }

                    string squirrelUrl = Url;
                    // Squirrel expects the feed folder, so a Url ending in .zip (in any case) is
                    // cut just after its last slash; for example, x/y/pkg.zip becomes x/y/. A Url
                    // with no slash is kept whole.
                    if (Url.ToLower().EndsWith(".zip"))
                    {
                        int lastindex = Url.LastIndexOf("/");
                        if (lastindex >= 0)
                        {
                            squirrelUrl = Url.Substring(0, lastindex + 1);
                        }
                    }

                    ReleaseEntry releaseEntry = null;

                    bool needUpgrade = false;
                    using (var updateManager = new UpdateManager(squirrelUrl))
                    {
                        LogHelper.WriteLog(LogLevel.INFO, "updateManager.CurrentlyInstalledVersion() = " + updateManager.CurrentlyInstalledVersion()?.ToString());

                        UpdateInfo updateInfo = null;
                        try
                        {
                            // A failed check sets a network-error state and returns, which also
                            // disposes the manager through the using block.
                            updateInfo = await updateManager.CheckForUpdate(intention: UpdaterIntention.Update);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"DoAppUpgradeWin7OrLower"), ex);
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = Resources.KEY_NETWORK_ERROR_TIP;
                            return;
                        }

                        // An empty ReleasesToApply means the installed version is current; the
                        // notice is shown, and the status is left at Downloading.
                        if (updateInfo.ReleasesToApply.Any())
                        {
                            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                            LogHelper.WriteLog(LogLevel.DEBUG, "Squirrel updateInfo = " + updateInfo.FutureReleaseEntry.Version?.ToString());

                            // Only FutureReleaseEntry, the newest release, is downloaded, and each
                            // progress report updates both the tip and the bar.
                            DownloadTask = updateManager.DownloadReleases([updateInfo.FutureReleaseEntry], (progress) =>
                            {
                                LogHelper.WriteLog(LogLevel.INFO, "download progress = " + progress);
                                UpgradingProgressTip = string.Format(Resources.KEY_APP_UPGRADE_DOWNLOADING, progress.ToString(), "100");
                                PrograssBarPercentage = progress;
                            });
                            await DownloadTask;

                            VersionUpgradeStatus = UpgradeStatus.Upgrading;
                            UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_UPGRADING, "0", "100");
                            PrograssBarPercentage = 0.0;

                            // releaseEntry is assigned only when apply progress reaches 100, so a
                            // non-null value after the await is what counts as a successful apply
                            // below.
                            InstallTask = updateManager.ApplyReleases(updateInfo, (progress) =>
                            {
                                LogHelper.WriteLog(LogLevel.DEBUG, "apply progress = " + progress);
                                UpgradingProgressTip = string.Format(Resources.KEY_APP_UPGRADE_UPGRADING, progress.ToString(), "100");
                                PrograssBarPercentage = progress;
                                if (progress >= 100)
                                {
                                    releaseEntry = updateInfo.FutureReleaseEntry;
                                }
                            });
                            await InstallTask;
                            needUpgrade = true;
                        }
                        else
                        {
                            //seems no need to upgrade, notify user here
                            NotifierHelper.ShowInformation(Resources.KEY_APP_VERSION_IS_THE_LATEST);
                        }

                    }//end using

                    // needUpgrade means the apply call returned; releaseEntry then tells whether
                    // it reported full completion.
                    if (needUpgrade)
                    {
                        if (releaseEntry != null)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "Update Version: " + (releaseEntry?.Version.ToString() ?? "No update"));
                            // These steps run before RestartApp because Squirrel's restart ends
                            // this process: the VPN is stopped (waiting with 3000 passed), the
                            // single-instance watcher is stopped, and the registry is updated
                            // first.
                            await MainViewModel.Instance.ExecStopVPNAsyncAndWaitResult(3000);
                            await SingleInstance.StopSingleInstanceWatcherAsync();
                            UpdateRegistryValue();
                            VersionUpgradeStatus = UpgradeStatus.Restarting;
                            UpdateManager.RestartApp();
                        }
                        else
                        {
                            // The apply returned without reaching 100 percent, so the run is
                            // reported as a failed upgrade.
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = Resources.KEY_UPGRAD_FAILED_1;
                        }
                    }//end if


                }
                catch (System.IO.FileNotFoundException notFoundEx)
                {
                    // Handled the same way as other errors, but catching it separately keeps the
                    // missing-file case visible in the log.
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Upgrade Error"), notFoundEx);
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = notFoundEx.Message;
                }
                catch (Exception ex)
                {
                    // Any other failure in the run, including one thrown by the restart
                    // preparation, ends in UpgradeError with the exception's message.
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Upgrade Error"), ex);
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = ex.Message;
                }

            });

            try
            {
                await myTask;
            }
            catch (OperationCanceledException oe)
            {
                // Only an OperationCanceledException that escapes the task is logged here; errors
                // caught inside the task have already set UpgradeError.
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"User Cancel Update"), oe);
            }
        }

        private async void DoAppUpgradeWin8OrHigherAsync(CancellationTokenSource cts)
        {
            // Same re-entry guard as the Windows 7 path.
            if (VersionUpgradeStatus == UpgradeStatus.Upgrading || VersionUpgradeStatus == UpgradeStatus.Restarting)
            {
                return;
            }

            // Passing cts.Token to Task.Run means a token that is already cancelled makes the task
            // cancelled before it starts, and the await below then throws
            // OperationCanceledException.
            var myTask = Task.Run(async () =>
            {
                try
                {
                    VersionUpgradeStatus = UpgradeStatus.Downloading;
                    UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_DOWNLOADING, "0", "100");
                    PrograssBarPercentage = 0.0;

                    if (String.IsNullOrEmpty(Url))
                    {
                        return;
                    }

                    string squirrelUrl = Url;
                    if (Url.ToLower().EndsWith(".zip"))
                    {
                        int lastindex = Url.LastIndexOf("/");
                        if (lastindex >= 0)
                        {
                            squirrelUrl = Url.Substring(0, lastindex + 1);
                        }
                    }

                    ReleaseEntry releaseEntry = null;

                    bool needUpgrade = false;
                    using (var updateManager = new UpdateManager(squirrelUrl))
                    {
                        LogHelper.WriteLog(LogLevel.INFO, "updateManager.CurrentlyInstalledVersion() = " + updateManager.CurrentlyInstalledVersion()?.ToString());

                        UpdateInfo updateInfo = null;
                        try
                        {
                            updateInfo = await updateManager.CheckForUpdate(intention: UpdaterIntention.Update);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"DoAppUpgradeWin8OrHigherAsync"), ex);
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = Resources.KEY_NETWORK_ERROR_TIP;
                            return;
                        }

                        if (updateInfo.ReleasesToApply.Any())
                        {
                            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                            LogHelper.WriteLog(LogLevel.DEBUG, "Squirrel updateInfo = " + updateInfo.FutureReleaseEntry.Version?.ToString());

                            DownloadTask = updateManager.DownloadReleases([updateInfo.FutureReleaseEntry], (progress) =>
                            {
                                // Cancellation is checked on each download progress report rather
                                // than through the Squirrel call itself.
                                if (cts.Token.IsCancellationRequested)
                                {
                                    DownloadTask.AsAsyncAction().Cancel();
                                }
                                LogHelper.WriteLog(LogLevel.INFO, "download progress = " + progress);
                                UpgradingProgressTip = string.Format(Resources.KEY_APP_UPGRADE_DOWNLOADING, progress.ToString(), "100");
                                PrograssBarPercentage = progress;
                            });
                            await DownloadTask;

                            // ThrowIfCancellationRequested throws OperationCanceledException,
                            // which the catch (Exception) below records as UpgradeError with the
                            // cancellation message.
                            if (cts.Token.IsCancellationRequested)
                            {
                                cts.Token.ThrowIfCancellationRequested();
                                return;
                            }

                            VersionUpgradeStatus = UpgradeStatus.Upgrading;
                            UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_UPGRADING, "0", "100");
                            PrograssBarPercentage = 0.0;

                            // Refuses to start a second apply while another is armed; the thrown
                            // exception lands in the catch below as UpgradeError.
                            if (_InstalUpgradeMRESlim != null && !_InstalUpgradeMRESlim.IsSet)
                            {
                                throw new Exception("Upgrade is in progress, please wait or try again latter");
                            }
                            // Arms the install event, so CanExist returns false and
                            // WaitForUpgradeFinish blocks until InstallUpgradeFinshed runs.
                            GetInstalMRESlim();

                            InstallTask = updateManager.ApplyReleases(updateInfo, (progress) =>
                            {
                                LogHelper.WriteLog(LogLevel.DEBUG, "apply progress = " + progress);
                                UpgradingProgressTip = string.Format(Resources.KEY_APP_UPGRADE_UPGRADING, progress.ToString(), "100");
                                PrograssBarPercentage = progress;
                                if (progress >= 100)
                                {
                                    releaseEntry = updateInfo.FutureReleaseEntry;
                                }
                            });
                            await InstallTask;
                            needUpgrade = true;

                        }
                        else
                        {
                            //seems no need to upgrade, notify user here
                            NotifierHelper.ShowInformation(Resources.KEY_APP_VERSION_IS_THE_LATEST);
                        }

                    }//end using

                    if (needUpgrade)
                    {
                        if (releaseEntry != null)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "Update Version: " + (releaseEntry?.Version.ToString() ?? "No update"));
                            await MainViewModel.Instance.ExecStopVPNAsyncAndWaitResult(3000);
                            await SingleInstance.StopSingleInstanceWatcherAsync();
                            UpdateRegistryValue();
                            // Releases the install event before restarting so exit waiters can
                            // continue. If exit was requested meanwhile, the restart is skipped
                            // and the app exits with the new release already applied.
                            InstallUpgradeFinshed();
                            if (!IsExistRequested)
                            {
                                VersionUpgradeStatus = UpgradeStatus.Restarting;
                                UpdateManager.RestartApp();
                            }
                        }
                        else
                        {
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = Resources.KEY_UPGRAD_FAILED_1;
                        }
                        // Runs after both the success and the failure branch, so the install event
                        // is released either way; the finally below covers the exception paths.
                        InstallUpgradeFinshed();
                    }//end if
                }
                catch (System.IO.FileNotFoundException notFoundEx)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Upgrade Error"), notFoundEx);
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = notFoundEx.Message;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Upgrade Error"), ex);
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = ex.Message;
                }
            }, cts.Token);

            try
            {
                await myTask;
            }
            catch (OperationCanceledException oe)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"User Cancel Update"), oe);
            }
            finally
            {
                InstallUpgradeFinshed();
                // The caller's token source is disposed here, so callers must not reuse it after
                // this call.
                cts.Dispose();
            }
        }

        /// <summary>
        /// Synchronous entry point: it starts the work on the thread pool and returns without
        /// waiting, and progress is reported only through the bound properties. The caller sets
        /// cancelMRES to cancel.
        /// </summary>
        public void DoAppUpgrade(ManualResetEventSlim cancelMRES)
        {
            if (VersionUpgradeStatus == UpgradeStatus.Upgrading || VersionUpgradeStatus == UpgradeStatus.Restarting)
            {
                return;
            }
            if (cancelMRES == null)
            {
                // A null cancel event is replaced by one that is never set, so the cancel checks
                // below need no null handling.
                cancelMRES = new ManualResetEventSlim();
            }

            // downloadMRES is set by the first handled WebClient progress event, and
            // checkUpdateMRES by the first positive CheckForUpdate progress. UpdateAppCore uses
            // both as 30-second start timeouts, and the finally disposes them.
            var downloadMRES = new ManualResetEventSlim(false);
            var checkUpdateMRES = new ManualResetEventSlim(false);
            LogHelper.WriteLog(LogLevel.ERROR, "DoAppUpgradeAsync ManualResetEventSlim created.");

            var myTask = Task.Run(async () =>
            {
                try
                {
                    VersionUpgradeStatus = UpgradeStatus.Downloading;
                    // During the online check the tip shows a verification message instead of a
                    // percentage.
                    UpgradingProgressTip = Resources.KEY_VERIFY_UPGRADE_INFO_ONLINE;
                    PrograssBarPercentage = 0.0;

                    if (String.IsNullOrEmpty(Url))
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "Download url is empty");
                        return;
                    }

                    var requestUrl = GetRequestURL();

                    // Returns null after CreateUpgradeTempFolder has already set the error state,
                    // so the run just stops.
                    var tempFolder = CreateUpgradeTempFolder();
                    if (string.IsNullOrEmpty(tempFolder))
                    {
                        return;
                    }
                    await UpdateAppCore(tempFolder, requestUrl, checkUpdateMRES, downloadMRES, cancelMRES);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // After a user cancel, the exception caused by tearing down the download
                        // is not shown as an error.
                        if (!cancelMRES.IsSet)
                        {
                            LogHelper.WriteLog(LogLevel.FATAL, "Upgrade Error", ex);
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = ex.Message;
                        }
                    }
                    catch (Exception anyEx)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"Upgrade Error"), anyEx);
                    }
                }
                finally
                {
                    try
                    {
                        // Disposed after UpdateAppCore ends; progress callbacks that fire later
                        // and hit the disposed events are caught inside those callbacks.
                        downloadMRES?.Dispose();
                        checkUpdateMRES?.Dispose();
                    }
                    catch (Exception eDisp)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"DoAppUpgradeAsync, myTask final"), eDisp);
                    }
                }
            });
        }

        /// <summary>
        /// Same feed-folder rule as the Squirrel variants: x/y/pkg.zip becomes x/y/, and any other
        /// Url is used unchanged.
        /// </summary>
        private string GetRequestURL()
        {
            string requestUrl = Url;
            if (Url.ToLower().EndsWith(".zip"))
            {
                int lastindex = Url.LastIndexOf("/");
                if (lastindex >= 0)
                {
                    requestUrl = Url.Substring(0, lastindex + 1);
                }
            }
            LogHelper.WriteLog(LogLevel.ERROR, "Get request url: " + requestUrl);
            return requestUrl;
        }

        /// <summary>
        /// Returns the packages folder, emptied by deleting and recreating it so stale downloads
        /// are removed. On any failure, such as a file still in use, it sets the error state and
        /// returns null.
        /// </summary>
        private string CreateUpgradeTempFolder()
        {
            string ret = null;
            try
            {
                // Builds the root\appfolder\packages path from the same helpers UpdateManager uses
                // for its own layout, so the file downloaded here lands where ApplyReleases looks
                // for release packages.
                ret = System.IO.Path.Combine(new string[] { GetLocalAppDataDirectory(), getApplicationFolderName(), "packages" });
                if (Directory.Exists(ret))
                {
                    Directory.Delete(ret, true);
                }
                Directory.CreateDirectory(ret);
            }
            catch (Exception ex)
            {
                VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                ErrorInfo = Resources.KEY_TEMP_FILE_OPENED_BY_OTHER;
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"DoAppUpgradeAsync Fail to get temp folder for download"), ex);
            }
            return ret;
        }

        /// <summary>
        /// Do Updgrade
        /// </summary>
        /// <param name="tempFolder"></param>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        private async Task UpdateAppCore(string tempFolder, string requestUrl, ManualResetEventSlim checkUpdateMRES, ManualResetEventSlim downloadMRES, ManualResetEventSlim cancelMRES)
        {
            ReleaseEntry releaseEntry = null;
            bool needUpgrade = false;

            using (var updateManager = new UpdateManager(requestUrl))
            {
                LogHelper.WriteLog(LogLevel.INFO, "updateManager.CurrentlyInstalledVersion() = " + updateManager.CurrentlyInstalledVersion()?.ToString());

                UpdateInfo updateInfo = null;
                UpgradingProgressTip = Resources.KEY_VERIFY_UPGRADE_INFO_ONLINE;
                try
                {
                    // The check is started but not awaited yet; its first positive progress report
                    // is taken as proof that the server answered.
                    var updateInfoTask = updateManager.CheckForUpdate(intention: UpdaterIntention.Update, progress: (x) =>
                    {
                        try
                        {
                            if (x > 0)
                            {
                                checkUpdateMRES?.Set();
                            }
                        }
                        catch (Exception ex2)
                        {
                            LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"DoAppUpgradeAsync check update info process"), ex2);
                        }
                    });

                    //wait check update info task start, if could not connect timeout
                    if (checkUpdateMRES.Wait(30000))
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "Connected to update server, checking update information");

                        updateInfo = await updateInfoTask;

                        if (updateInfoTask.IsFaulted)
                        {
                            VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                            ErrorInfo = Resources.KEY_NETWORK_ERROR_TIP;
                            LogHelper.WriteLog(LogLevel.INFO, "unable to get update detail", updateInfoTask.Exception);
                            return;
                        }
                        // A cancel that arrives during the check stops the run quietly, with no
                        // error status.
                        if (cancelMRES.IsSet)
                        {
                            return;
                        }
                    }
                    else
                    {
                        VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                        ErrorInfo = Resources.KEY_CONNECT_UPGRADE_SERVER_TIMEOUT;
                        LogHelper.WriteLog(LogLevel.INFO, "unable to get update detail, connect to server timeout");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Errors thrown by the awaited check land here and are shown as a network
                    // error.
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = Resources.KEY_NETWORK_ERROR_TIP;
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException($"unable to get update detail"), ex);
                    return;
                }

                if (updateInfo.ReleasesToApply.Any())
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "Squirrel updateInfo = " + updateInfo.FutureReleaseEntry.Version?.ToString());

                    LogHelper.WriteLog(LogLevel.ERROR, "try start download task");
                    //prepare webclient for download
                    using var customClient = CreateWebClient(cancelMRES, downloadMRES);
                    // The trailing slash makes relative release names resolve inside the feed
                    // folder. For example, base …/releases becomes …/releases/, and pkg.nupkg
                    // resolves to …/releases/pkg.nupkg; without the slash, the last segment would
                    // be replaced.
                    var baseUri = EnsureTrailingSlash(new Uri(requestUrl));
                    string release = updateInfo.FutureReleaseEntry.BaseUrl + updateInfo.FutureReleaseEntry.Filename;
                    if (!String.IsNullOrEmpty(updateInfo.FutureReleaseEntry.Query))
                    {
                        release += updateInfo.FutureReleaseEntry.Query;
                    }

                    // new Uri(base, relative) keeps an absolute release URL as it is and resolves
                    // a relative one against the feed folder.
                    var releaseUri = new Uri(baseUri, release).AbsoluteUri;
                    // The file name comes from the release feed, so the target must resolve
                    // directly inside packagesRoot. With root C:\p\, the name ..\x.nupkg resolves
                    // to C:\x.nupkg and fails the prefix test, and sub\x.nupkg has directory
                    // C:\p\sub and fails the second test.
                    var packagesRoot = System.IO.Path.GetFullPath(tempFolder);
                    if (!packagesRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        packagesRoot += System.IO.Path.DirectorySeparatorChar;
                    }
                    var localFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(packagesRoot, updateInfo.FutureReleaseEntry.Filename));
                    if (!localFile.StartsWith(packagesRoot, StringComparison.OrdinalIgnoreCase)
                        || !String.Equals(System.IO.Path.GetDirectoryName(localFile) + System.IO.Path.DirectorySeparatorChar, packagesRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Invalid release file name: " + updateInfo.FutureReleaseEntry.Filename);
                    }

                    // The download starts immediately; whether it actually started is judged by
                    // downloadMRES, which the progress handler sets.
                    Task webDownloadTask = customClient.DownloadFileTaskAsync(releaseUri, localFile);
                    // Waits up to 30 s for the first download progress; otherwise the download is
                    // cancelled and a connection-timeout error is shown.
                    if (downloadMRES.Wait(30000))
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "download task started");
                        //user cancelled ? 
                        if (cancelMRES.IsSet)
                        {
                            // On a user cancel the download is cancelled and the method returns
                            // with no error status; needUpgrade stays false, so there is no
                            // restart.
                            try
                            {
                                customClient?.CancelAsync();

                                LogHelper.WriteLog(LogLevel.ERROR, "cancel download task");
                            }
                            catch (Exception exCancel)
                            {
                                return;
                            }
                        }
                        else
                        {
                            LogHelper.WriteLog(LogLevel.ERROR, "Waiting for download task");
                            // If the download fails or is cancelled, this await throws and the
                            // exception propagates to DoAppUpgrade's catch, which hides it when
                            // the user had cancelled.
                            await webDownloadTask;

                            if (webDownloadTask.IsFaulted)
                            {
                                VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                                ErrorInfo = Resources.KEY_NETWORK_ERROR_TIP;
                                LogHelper.WriteLog(LogLevel.INFO, "unable to get update detail", webDownloadTask.Exception);
                                return;
                            }
                            else if (cancelMRES.IsSet)
                            {
                                customClient?.CancelAsync();
                                //user canceled
                                LogHelper.WriteLog(LogLevel.ERROR, "Upgrade canceled");
                            }
                            else
                            {
                                //download completed, install the package
                                VersionUpgradeStatus = UpgradeStatus.Upgrading;
                                UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_UPGRADING, "0", "100");
                                PrograssBarPercentage = 0.0;

                                LogHelper.WriteLog(LogLevel.ERROR, "Start install task");
                                // Refuses to apply while another install is armed or when exit was
                                // requested; either exception reaches DoAppUpgrade's catch as
                                // UpgradeError.
                                if (_InstalUpgradeMRESlim != null && !_InstalUpgradeMRESlim.IsSet)
                                {
                                    throw new Exception("Upgrade is in progress, please wait or try again latter");
                                }
                                if (IsExistRequested)
                                {
                                    throw new Exception("Exist App is required. Could not start upgrade process");
                                }
                                // Arms the install event right before applying, so CanExist blocks
                                // an exit from here until RestartApp releases it.
                                GetInstalMRESlim();
                                // The log folder is copied to the temp log folder before applying;
                                // a copy failure is logged and does not stop the upgrade.
                                if (Directory.Exists(App.LogFolderPath))
                                {
                                    try
                                    {
                                        IOHelper.DirectoryCopy(App.LogFolderPath, App.TempLogFolderPath, true);
                                    }
                                    catch (Exception exCopy)
                                    {
                                        LogHelper.WriteLog(LogLevel.ERROR, "Copy Log Fail!", exCopy);
                                    }
                                }
                                // As in the other paths, releaseEntry is assigned only at 100
                                // percent progress, and RestartApp treats null as a failed apply.
                                InstallTask = updateManager.ApplyReleases(updateInfo, (progress) =>
                                {
                                    LogHelper.WriteLog(LogLevel.DEBUG, "apply progress = " + progress);
                                    UpgradingProgressTip = string.Format(Resources.KEY_APP_UPGRADE_UPGRADING, progress.ToString(), "100");
                                    PrograssBarPercentage = progress;
                                    if (progress >= 100)
                                    {
                                        releaseEntry = updateInfo.FutureReleaseEntry;
                                    }
                                });
                                await InstallTask;
                                needUpgrade = true;
                            }
                        }
                    }
                    else
                    {
                        customClient?.CancelAsync();

                        VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                        ErrorInfo = Resources.KEY_CONNECT_UPGRADE_SERVER_TIMEOUT;
                    }
                }
                else
                {
                    //seems no need to upgrade, notify user here
                    NotifierHelper.ShowInformation(Resources.KEY_APP_VERSION_IS_THE_LATEST);
                }

            }//end using

            // Reached only after ApplyReleases returned; the check and download early returns
            // never set needUpgrade.
            if (needUpgrade)
            {
                await RestartApp(releaseEntry);
            }
        }

        /// <summary>
        /// Finishes a completed apply. With a release entry it stops the VPN and the
        /// single-instance watcher, updates the registry, releases the install event, and restarts
        /// unless exit was requested; with null it reports failure. Exceptions are logged and
        /// rethrown to DoAppUpgrade's catch.
        /// </summary>
        private async Task RestartApp(ReleaseEntry? releaseEntry)
        {
            try
            {
                LogHelper.WriteLog(LogLevel.INFO, "Update Version: " + (releaseEntry?.Version.ToString() ?? "No update"));
                LogHelper.WriteLog(LogLevel.ERROR, LogUiService.appThirdPartySDK("squirrel", "install update", "Success"));

                await MainViewModel.Instance.ExecStopVPNAsyncAndWaitResult(3000);
                await SingleInstance.StopSingleInstanceWatcherAsync();

                if (releaseEntry != null)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "install update finshed");
                    UpdateRegistryValue();
                    await MainViewModel.Instance.ExecStopVPNAsyncAndWaitResult(3000);
                    await SingleInstance.StopSingleInstanceWatcherAsync();
                    UpdateRegistryValue();
                    InstallUpgradeFinshed();

                    // When exit has been requested, the restart is skipped, and the status stays
                    // at Upgrading for that exit.
                    if (!IsExistRequested)
                    {
                        VersionUpgradeStatus = UpgradeStatus.Restarting;
                        UpdateManager.RestartApp();
                    }
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "install task finished with error");
                    InstallUpgradeFinshed();
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = Resources.KEY_UPGRAD_FAILED_1;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("Upgrade Error"), ex);
                throw;
            }
            finally
            {
                // The finally guarantees the install event is released even if stopping the VPN or
                // the watcher throws, and marks a null entry as a failed upgrade.
                if (releaseEntry == null)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "install task finished with error");
                    VersionUpgradeStatus = UpgradeStatus.UpgradeError;
                    ErrorInfo = Resources.KEY_UPGRAD_FAILED_1;
                }
                InstallUpgradeFinshed();
            }
        }

        /// <summary>
        /// Webclient
        /// </summary>
        /// <param name="cancelMRES"></param>
        /// <param name="downloadMRES"></param>
        /// <returns></returns>
        private WebClient CreateWebClient(ManualResetEventSlim cancelMRES, ManualResetEventSlim downloadMRES)
        {
            // ServicePointManager.SecurityProtocol is process-wide, so this TLS 1.0/1.1/1.2
            // setting applies to every later ServicePointManager connection in the app, not just
            // this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            WebClient ret = new WebClient();

            // Uses the system proxy, when there is one, with the current user's default
            // credentials.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
                ret.Proxy = proxy;
            }
            // Throttle state captured by the handler; starting at MinValue lets the first event
            // through. For example, events at 0, 200 and 600 ms are handled at 0 and 600.
            var lastSignalled = DateTime.MinValue;

            ret.DownloadProgressChanged += (sender, args) =>
            {
                var now = DateTime.Now;
                if (now - lastSignalled > TimeSpan.FromMilliseconds(500))
                {
                    lastSignalled = now;
                    LogHelper.WriteLog(LogLevel.INFO, "download progress = " + args.ProgressPercentage);

                    if (cancelMRES != null)
                    {
                        try
                        {
                            // A cancel takes effect on the next handled progress event, and that
                            // event does not update progress or the download-started signal.
                            if (cancelMRES.IsSet)
                            {
                                ret?.CancelAsync();
                                return;
                            }
                        }
                        catch (ObjectDisposedException ode)
                        {
                            //ignore this exception
                        }
                        catch (Exception ex)
                        {
                            //ignore
                        }
                    }
                    try
                    {
                        // Setting an already-set event has no effect, so repeated progress events
                        // are harmless; failures such as a disposed event are ignored.
                        downloadMRES?.Set();
                    }
                    catch (Exception ex)
                    {
                        //ignore
                    }

                    UpgradingProgressTip = String.Format(Resources.KEY_APP_UPGRADE_DOWNLOADING, args.ProgressPercentage.ToString(), "100");
                    PrograssBarPercentage = args.ProgressPercentage;
                }
            };
            return ret;
        }

        #region Squirrel Helper Functions

        /// <summary>
        /// Appends path to an URI.
        /// http://stackoverflow.com/questions/372865/path-combine-for-urls
        /// </summary>
        /// <param name="uri">test.com or test.com/tt</param>
        /// <param name="path">a or /a</param>
        /// <returns></returns>
        public static Uri AppendPathToUri(Uri uri, string path)
        {
            var uriBuilder = new UriBuilder(uri);
            if (!uriBuilder.Path.EndsWith("/")) uriBuilder.Path += "/";
            uriBuilder.Path += path;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Appending an empty path only adds the trailing slash when it is missing; for example,
        /// …/releases becomes …/releases/.
        /// </summary>
        public static Uri EnsureTrailingSlash(Uri uri)
        {
            return AppendPathToUri(uri, "");
        }

        /// <summary>
        /// With no entry assembly and no location given, it returns LocalApplicationData. Otherwise
        /// it walks up from the executable: one level for update.exe, which sits in
        /// root\App\Update.exe, and two levels for an app in root\App\app-1.0\x.exe, both giving
        /// root.
        /// </summary>
        public static string GetLocalAppDataDirectory(string assemblyLocation = null)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            if (assemblyLocation == null && entryAssembly == null)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            assemblyLocation = assemblyLocation ?? entryAssembly.Location;

            // Are we update.exe?
            if (Path.GetFileName(assemblyLocation).Equals("update.exe", StringComparison.OrdinalIgnoreCase))
            {
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(assemblyLocation), ".."));
            }

            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(assemblyLocation), @"..\.."));
        }

        /// <summary>
        /// Returns the name of the folder holding Update.exe; for example, C:\L\App\Update.exe
        /// gives App.
        /// </summary>
        private static string getApplicationFolderName()
        {
            var updateExe = new FileInfo(getUpdateExe());
            return updateExe.Directory.Name;
        }

        private static string getUpdateExe()
        {
            var assembly = Assembly.GetEntryAssembly();

            // Uses the entry assembly itself only when it is update.exe outside any app- or
            // SquirrelTemp path, meaning it is the installed copy in the app folder.
            if (
                assembly != null &&
                Path.GetFileName(assembly.Location).Equals("update.exe", StringComparison.OrdinalIgnoreCase) &&
                assembly.Location.IndexOf("app-", StringComparison.OrdinalIgnoreCase) == -1
                && assembly.Location.IndexOf("SquirrelTemp", StringComparison.OrdinalIgnoreCase) == -1)
            {
                return Path.GetFullPath(assembly.Location);
            }

            assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // Otherwise Update.exe is expected one level above the running executable; for
            // example, C:\L\App\app-1.0\x.exe gives C:\L\App\Update.exe. If it is missing, this
            // throws, and CreateUpgradeTempFolder turns that into the temp-folder error.
            var ret = new FileInfo(Path.Combine(Path.GetDirectoryName(assembly.Location), @"..\Update.exe"));

            if (!ret.Exists)
            {
                throw new Exception("Update.exe not found, not a Squirrel-installed app?");
            }

            return ret.FullName;
        }
        #endregion Squirrel Helper Functions


        /// <summary>
        /// update registry
        /// </summary>
        private void UpdateRegistryValue()
        {
            try
            {
                RegistryConfigHelper.SetValue("DisplayName", "norvilio", Microsoft.Win32.RegistryValueKind.String, Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\norvilio\\");
                RegistryConfigHelper.SetValue("DisplayVersion", RecommendedUpgradeCacheVersion, Microsoft.Win32.RegistryValueKind.String, Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\norvilio\\");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.FATAL, "VersionUpgradeViewModel.UpdateRegistryValue Fail to update registry", ex);
            }
        }

        /// <summary>
        /// Replaces only the last match and returns the source unchanged when Find is absent; for
        /// example, ("a.b.b", "b", "c") gives "a.b.c".
        /// </summary>
        private string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.LastIndexOf(Find);
            if (Place == -1)
                return Source;
            return Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }
    }
}
