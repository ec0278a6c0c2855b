using NorviLio.Logging;
using NorviLio.Enums;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.View;
using NorviLio.View.Controls;
using NorviLio.View.Converters;
using NorviLio.View.MessageBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Utils;

namespace NorviLio.ViewModel
{
    public partial class MainViewModel : NotifyObject
    {
        #region ==消息提示
        #region -- 错误数据请求处理 --

        /// <summary>
        /// Routes a failed API call to the dialog for its error kind. Any other exception type is
        /// ignored, so callers can pass every exception through here unchecked.
        /// </summary>
        public async Task GetApiAgentErrorRetryAsync(Exception exception)
        {
            if (!(exception is ApiAgentErrorException apiException))
                return;

            switch (apiException.ApiAgentError)
            {
                case ApiAgentError.Network:
                    // The agent's data for this API class is reset before the dialog is shown, so
                    // a retry starts from a fresh state rather than a half-finished request.
                    DLLInterface.APIAgentResetData(apiException.ApiClassify);
                    // 网络错误
                    bool isRetry = await DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo()
                    {
                        Title = Resources.KEY_APP_NETWORK_ERROR_TIP,
                        Message = Resources.KEY_APP_NETWORK_ERROR_MSG,
                        LeftButton = Resources.KEY_TRY_AGAIN,
                        RightButton = Resources.KEY_COMMON_GOT_IT,
                        MessageType = MessageType.None,
                        AppDialogName = "app-network-error",
                        GroupName = "app-network-error",
                    });
                    // The caller reads IsRetryAPI after this await to decide whether to repeat the
                    // request. The left button ("try again") yields true.
                    apiException.IsRetryAPI = isRetry;
                    if (isRetry)
                    {
                        // 点击重试
                        DialogDisplayService.ClearAppDialogGroupNameList();
                    }
                    break;
                case ApiAgentError.Server:
                    // 服务器错误
                    if (await DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo
                    {
                        Title = Resources.KEY_APP_SERVER_ERROR_TIP,
                        Message = Resources.KEY_APP_SERVER_ERROR_MSG,
                        LeftButton = Resources.KEY_ONLINE_SUPPORT,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        MessageType = MessageType.None,
                        AppDialogName = "app-server-error",
                        GroupName = "app-server-error",
                    }))
                    {
                        // The left button is online support. Cancel only closes the dialog.
                        Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_INTERCOM_COMMON);
                    }
                    break;
                case ApiAgentError.Changed:
                    // 账户改变
                    Instance?.ExecStopVPNAsync(StartVPNTypes.StartByAuto);  // 可连接状态下账户场景发生变化，需要自动断开VPN
                    _ = Task.Run(ShowChangedErrorDialog);
                    break;
                case ApiAgentError.Upgrade:
                    // 强制更新
                    APIUpgradeError upgradeError = apiException.ErrorData as APIUpgradeError;
                    AppDialogInfo dialogInfo = new AppDialogInfo
                    {
                        Title = Resources.KEY_TIPS,
                        Message = upgradeError.Desc,
                        UpgradeUrl = upgradeError.Url,
                        LeftButton = upgradeError.Button,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        IsForceUpgrade = true,
                        AppDialogType = AppDialogType.VersionUpgrade,
                        GroupName = "app-update-error",
                    };
                    // The forced-upgrade dialog is not awaited, so the method returns without a
                    // result and the caller's retry flag stays unset.
                    Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(dialogInfo);
                    break;
                // Ignore and Params errors fall through to the same generic unknown-error dialog
                // with a support link.
                case ApiAgentError.Ignore:
                case ApiAgentError.Unknown:
                case ApiAgentError.Params:
                    // 未知错误
                    if (await Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo()
                    {
                        Title = Resources.KEY_APP_UNKNOWN_ERROR_TIP,
                        Message = Resources.KEY_APP_UNKNOWN_ERROR_MSG,
                        LeftButton = Resources.KEY_ONLINE_SUPPORT,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        MessageType = MessageType.None,
                        AppDialogName = "app-unknown-error",
                        GroupName = "app-unknown-error",
                    }))
                    {
                        Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_INTERCOM_COMMON);
                    }
                    break;
            }
        }

        /// <summary>
        /// 账户状态异常时的提示
        /// </summary>
        async Task ShowChangedErrorDialog()
        {
            // The flag lets only one account-changed dialog be shown at a time. A second call
            // while it is open returns at once.
            if (!mIsShowChangedErrorDialog)
            {
                // 账户发生变化
                mIsShowChangedErrorDialog = true;

                GetDeviceInfo(false);

                // The user panel is switched to the auth guide before the dialog appears, so it is
                // already showing when the user dismisses it.
                CurrentUserInfoShowType = UserInfoShowType.AuthGuide;

                var appDialogInfo = new AppDialogInfo()
                {
                    Title = Resources.KEY_SAFE_TIP,
                    Message = Resources.KEY_DEVICE_REMOVED_BY_OTHER,
                    LeftButton = Resources.KEY_APIDIALOG_DEFAULTBTN_OK,
                    RightButton = Resources.KEY_HELP_CENTER,
                    MessageType = MessageType.None,
                    AppDialogName = "api-error-changed",
                    GroupName = "api-error-changed",
                };

                // Here the right button is help center, and a false result opens the
                // account-removed help page.
                if (!await Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo))
                {
                    TryOpenCustomerUrl(Resources.KEY_URL_HELPER_ACOOUNT_REMOVED);
                }

                // The flag is cleared only after the user dismisses the dialog, so the next
                // account change can show it again.
                MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Main;
                mIsShowChangedErrorDialog = false;
            }
        }

        #endregion

        #region -- 账户 --

        private string _gid;
        private string _rid;
        private bool _showHaveInviter;
        private int _mainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Main;
        private UserInfoLoginViewModel _userInfoLoginViewModel;
        private UserInfoRegisterViewModel _userInfoRegisterViewModel;
        private DeleteAccountViewModel _deleteAccountViewModel;
        private PasswordChangeViewModel _passwordChangeViewModel;

        /// <summary>
        /// This device's ID. The account panel tells this device's entry in DeviceList by it.
        /// </summary>
        public string GID
        {
            get => _gid;
            set
            {
                if (_gid != value)
                {
                    _gid = value;
                    RaisePropertyChanged(nameof(GID));
                    RaisePropertyChanged(nameof(InviteTipDisplayID));
                    RaisePropertyChanged(nameof(DeviceList));
                }
            }
        }

        public string RID
        {
            get => _rid;
            set
            {
                if (_rid != value)
                {
                    _rid = value;
                    RaisePropertyChanged(nameof(RID));
                }
            }
        }

        public UserLevelType LevelType => UserLevelTypeFactory.Create(CurrentAccount?.Level);

        /// <summary>
        /// The account's devices: this one first (flagged), then real devices before free slots, each
        /// numbered by its place.
        /// </summary>
        public List<UserDeviceItem> DeviceList
        {
            get
            {
                List<UserDeviceItem> devices = CurrentAccount?.List?.ToList() ?? new List<UserDeviceItem>();
                foreach (UserDeviceItem device in devices)
                {
                    device.IsCurrentDevice = device.GID.ToString() == GID;
                }
                devices = devices.OrderBy(device => device).ToList();
                for (int i = 0; i < devices.Count; i++)
                {
                    devices[i].ShowIndex = i;
                }
                return devices;
            }
        }

        /// <summary>
        /// More than two real devices: this one can neither log out nor delete the account until the
        /// others are removed. With two, the account panel logs out without asking.
        /// </summary>
        public bool IsMultiDevice => DeviceList.Count(device => device.Is_real_device) > 2;

        /// <summary>
        /// Called by the CurrentAccount setter: the values read from the account change with it.
        /// </summary>
        private void OnCurrentAccountChanged()
        {
            RaisePropertyChanged(nameof(LevelType));
            RaisePropertyChanged(nameof(DeviceList));
            RaisePropertyChanged(nameof(IsMultiDevice));
        }

        /// <summary>
        /// Each confirmation is asked once a session: the job it guards sets its flag when it runs.
        /// </summary>
        public bool IsShownLoginFreeDeductDialog { get; set; }

        public bool IsShownRegisterFreeDeductDialog { get; set; }

        public bool IsShownLogoutConfirmDialog { get; set; }

        /// <summary>
        /// The service offers this device the referrer code ("referrer-id" in its whitelist), so the
        /// invite tab shows the entry that opens InviteFillMessageBox.
        /// </summary>
        public bool ShowHaveInviter
        {
            get => _showHaveInviter;
            set
            {
                if (_showHaveInviter != value)
                {
                    _showHaveInviter = value;
                    RaisePropertyChanged(nameof(ShowHaveInviter));
                }
            }
        }

        // The forms are made when a view first asks for them, on the UI thread their brushes need.
        public UserInfoLoginViewModel UserInfoLoginViewModel => _userInfoLoginViewModel ??= new UserInfoLoginViewModel();

        public UserInfoRegisterViewModel UserInfoRegisterViewModel => _userInfoRegisterViewModel ??= new UserInfoRegisterViewModel();

        public DeleteAccountViewModel DeleteAccountViewModel => _deleteAccountViewModel ??= new DeleteAccountViewModel();

        public PasswordChangeViewModel PasswordChangeViewModel
        {
            get => _passwordChangeViewModel ??= new PasswordChangeViewModel();
            set
            {
                _passwordChangeViewModel = value;
                RaisePropertyChanged(nameof(PasswordChangeViewModel));
            }
        }

        /// <summary>
        /// Shows a reply's dialog, or its error when nothing else did. A successful reply is merged into
        /// the account by merge (when given), which is saved and published. Returns whether it succeeded.
        /// </summary>
        private bool ApplyAccountReply<T>(APIResponse<T> response, Func<T, LetsAccount, LetsAccount> merge) where T : Body_of_API_Base
        {
            if (response.data == null)
            {
                if (!response.isErrorConsumed && !string.IsNullOrWhiteSpace(response.errorMsg))
                {
                    NotifierHelper.ShowInformation(response.errorMsg, 3, "");
                }
                return false;
            }
            if (response.data.Data?.dialog != null)
            {
                DialogDisplayService.EnqueApiDialog(response.data.Data.dialog, false, false);
            }
            else if (!string.IsNullOrWhiteSpace(response.data.Error))
            {
                NotifierHelper.ShowInformation(response.data.Error, 3, "");
            }
            if (!response.data.IsSuccess())
            {
                return false;
            }
            if (merge != null)
            {
                DLLCacheData.Instance.CurrentLetsAccount = merge(response.data, CurrentAccount);
                APIHelperService.SaveCacheData(DLLCacheData.Instance);
                CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
            }
            return true;
        }

        /// <summary>
        /// Logs this device in to an account (needBind: the retry after the service asked to bind it,
        /// DialogDisplayService). The account's own data, its devices among them, are fetched after.
        /// </summary>
        public async Task ExecLogin(string userName, string password, bool needBind)
        {
            IsShownLoginFreeDeductDialog = true;
            IsShowCoverLoading = true;
            APIResponse<Body_of_device_API> response = await APIHelperService.Login(userName, password, needBind);
            IsShowCoverLoading = false;
            if (ApplyAccountReply(response, (reply, account) => reply.MergeIntoLetsAccount(account)))
            {
                Application.Current?.Dispatcher.Invoke(UserInfoLoginViewModel.ResetToDefault);
                CurrentUserInfoShowType = UserInfoShowType.UserInfo;
                GetAccountInfo();
            }
        }

        public async Task ExecRegister(string userName, string password)
        {
            IsShownRegisterFreeDeductDialog = true;
            IsShowCoverLoading = true;
            APIResponse<Body_of_user_API> response = await APIHelperService.Register(userName, password);
            IsShowCoverLoading = false;
            if (ApplyAccountReply(response, (reply, account) => reply.MergeIntoLetsAccount(account)))
            {
                Application.Current?.Dispatcher.Invoke(UserInfoRegisterViewModel.ResetToDefault);
                CurrentUserInfoShowType = UserInfoShowType.UserInfo;
            }
        }

        /// <summary>
        /// Removes a device from the account. Removing this one logs it out: the device's own data are
        /// fetched again; otherwise the account's device list is.
        /// </summary>
        public async Task<bool> ExecRemoveDevice(string gid)
        {
            bool isThisDevice = gid == GID;
            if (isThisDevice)
            {
                IsShownLogoutConfirmDialog = true;
            }
            APIResponse<Body_of_common_API> response = await APIHelperService.RemoveDevice(gid);
            if (!ApplyAccountReply(response, null))
            {
                return false;
            }
            if (isThisDevice)
            {
                await GetDeviceInfo(true);
            }
            else
            {
                GetAccountInfo();
            }
            return true;
        }

        public async Task ExecDeleteAccount(string userName, string password)
        {
            DeleteAccountViewModel.IsShownCofirmDialog = true;
            IsShowCoverLoading = true;
            APIResponse<Body_of_common_API> response = await APIHelperService.DeleteAccount(userName, password);
            IsShowCoverLoading = false;
            if (ApplyAccountReply(response, null))
            {
                MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Account;
                CurrentUserInfoShowType = UserInfoShowType.AuthGuide;
                await GetDeviceInfo(true);
            }
        }

        /// <summary>
        /// The account panel's change-password button: the dialog asks for the new password, which is
        /// sent and kept in the account; the panel then goes back to the account settings.
        /// </summary>
        public async Task ExecChangePassword()
        {
            Tuple<bool?, string> result = await PasswordChangeMessageBox.ShowPasswordChangeMessageBox();
            if (result?.Item1 == true)
            {
                string password = PasswordChangeViewModel.Password;
                IsShowCoverLoading = true;
                APIResponse<Body_of_PasswordChange_API> response = await APIHelperService.ChangePassword(password);
                IsShowCoverLoading = false;
                ApplyAccountReply(response, (reply, account) =>
                {
                    account.Password = password;
                    return account;
                });
            }
            CurrentUserInfoShowType = UserInfoShowType.AccountSetting;
        }

        public void SendGetAccountInfoRequest()
        {
            GetAccountInfo();
        }

        /// <summary>
        /// Fetches this device's data (level, dates, banner, whitelist) into the account.
        /// </summary>
        public async Task GetDeviceInfo(bool silentFlag = false)
        {
            RefershDeviceInfoDataTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            APIResponse<Body_of_device_API> response = await GetRegisterDeviceInfo(silentFlag);
            if (response.data != null)
            {
                if (response.data.Data?.dialog != null)
                {
                    DialogDisplayService.EnqueApiDialog(response.data.Data.dialog, false, false);
                }
                if (response.data.IsSuccess())
                {
                    CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                }
            }
            else if (!silentFlag && !response.isErrorConsumed && !string.IsNullOrWhiteSpace(response.errorMsg))
            {
                NotifierHelper.ShowInformation(response.errorMsg, 3, "");
            }
        }

        /// <summary>
        /// Sends the logs on its own for the reasons the service asks for (the account's auto_log list).
        /// </summary>
        public async void AutoUploadLog(AutoLogTypes autoLogType)
        {
            if (CurrentAccount?.Auto_log?.Contains(autoLogType.ToDescriptionString()) != true)
            {
                return;
            }
            APIResponse<Body_of_log_API> response = await APIHelperService.ExecUploadLogAsync(autoLogType);
            LogHelper.WriteLog(LogLevel.INFO, $"AutoUploadLog {autoLogType}: " + (response.data != null ? response.data.Status.ToString() : response.errorMsg));
        }

        #endregion

        #region -- 菜单与页面 --

        /// <summary>
        /// The menu items are built afresh on each read, so raising "MenuItems" (log upload, messages)
        /// rebuilds the menu button's menu.
        /// </summary>
        public ObservableCollection<IMenuItem> MenuItems => MainMenuViewModel.MenuItems;

        /// <summary>
        /// The main window's tab. A tab whose data are more than a minute old fetches them again when
        /// shown (the debug menu's RefreshApiCodeTime zeroes the times to force it).
        /// </summary>
        public int MainWindowTabSelectedIndex
        {
            get => _mainWindowTabSelectedIndex;
            set
            {
                if (_mainWindowTabSelectedIndex != value)
                {
                    _mainWindowTabSelectedIndex = value;
                    RaisePropertyChanged(nameof(MainWindowTabSelectedIndex));
                    TracePageEvent(value);
                    RefreshTabData(value);
                }
            }
        }

        private void RefreshTabData(int tabIndex)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            switch ((SideMenuConverter.SideMenuButtonType)tabIndex)
            {
                case SideMenuConverter.SideMenuButtonType.Account:
                    if (now - RefershUserInfoDataTimestamp > 60 && !string.IsNullOrEmpty(CurrentAccount?.Username))
                    {
                        GetAccountInfo();
                    }
                    break;
                case SideMenuConverter.SideMenuButtonType.Referral:
                    if (now - RefershInviteeInfoDataTimestamp > 60)
                    {
                        UpdateInviteShareInfo(false);
                    }
                    break;
                case SideMenuConverter.SideMenuButtonType.FreeTrial:
                    MemberShipForFreeViewModel?.UpdateReceiveInfo();
                    break;
                case SideMenuConverter.SideMenuButtonType.Message:
                    if (now - RefershBroadcastInfoDataTimestamp > 60)
                    {
                        GetRequesGetBrodcastInfo(true);
                    }
                    break;
            }
        }

        #endregion

        #region -- 链接 --

        /// <summary>
        /// Opens a web page in the default browser. With isAppendUserInfo (the support pages and the
        /// service's dialog links; a complete link passes false) the page learns this device's gid.
        /// </summary>
        public Task OpenURL(string url, bool isAppendUserInfo = true)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (isAppendUserInfo)
                    {
                        url += (url.Contains("?") ? "&" : "?") + "gid=" + Uri.EscapeDataString(GID ?? "");
                    }
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("OpenURL " + url), ex);
                }
            });
        }

        /// <summary>
        /// Opens a help or support page. A missing or non-web address (a banner without a link) opens
        /// nothing.
        /// </summary>
        public void TryOpenCustomerUrl(string url, object sender = null, object e = null)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                _ = OpenURL(url);
            }
            else
            {
                LogHelper.WriteLog(LogLevel.INFO, "TryOpenCustomerUrl: not a web address: " + url);
            }
        }

        /// <summary>
        /// A norvilio2:// link not yet carried out because the main window was not loaded; the window
        /// consumes it when it loads.
        /// </summary>
        public string NotConsumeUrlSchemeCommand { get; set; }

        /// <summary>
        /// A norvilio2:// link from a second start or the banner (the pipe, code 1), an image dialog or
        /// a dialog button. Exit ends the program at once; any other is carried out on the loaded main
        /// window, and until then it waits in NotConsumeUrlSchemeCommand and the window is brought up.
        /// </summary>
        public async Task ExecuteUrlSchemeAsync(int code, string url)
        {
            LogHelper.WriteLog(LogLevel.INFO, $"ExecuteUrlSchemeAsync code = {code}, url = {url}");
            Application application = Application.Current;
            if (application == null)
            {
                return;
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && string.Equals(uri.Host, "exit", StringComparison.OrdinalIgnoreCase))
            {
                ExitAPP();
                return;
            }
            bool isMainWindowLoaded = application.Dispatcher.Invoke(() => CurrentWindow is NorviLio.View.Pages.MainWindow && CurrentWindow.IsLoaded);
            if (!isMainWindowLoaded)
            {
                NotConsumeUrlSchemeCommand = url;
                application.Dispatcher.Invoke(ShowWindow);
                return;
            }
            await application.Dispatcher.InvokeAsync(() => ConsumeUrlSchemeAsync(url)).Task.Unwrap();
        }

        /// <summary>
        /// Carries out a norvilio2:// link: award opens the invite tab, purchase the official pay page,
        /// api?retry fetches the device's data again. False keeps the link for the next window load
        /// (the pay page could not be had); a link it does not know is dropped.
        /// </summary>
        public async Task<bool> ConsumeUrlSchemeAsync(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && string.Equals(uri.Scheme, "norvilio2", StringComparison.OrdinalIgnoreCase))
            {
                switch (uri.Host.ToLowerInvariant())
                {
                    case "award":
                        StateToRecover = WindowState.Maximized;
                        MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Referral;
                        return true;
                    case "purchase":
                        APIResponse<Body_of_official_pay_API> response = await APIHelperService.GetRequesOfOfficialPayInfo();
                        if (ApplyAccountReply(response, null) && !string.IsNullOrWhiteSpace(response.data.Redirect_url))
                        {
                            await OpenURL(response.data.Redirect_url, false);
                        }
                        return response.data != null;
                    case "api":
                        if (uri.Query.Contains("retry"))
                        {
                            await GetDeviceInfo();
                            return true;
                        }
                        break;
                }
            }
            LogHelper.WriteLog(LogLevel.INFO, "ConsumeUrlSchemeAsync: unknown link " + url);
            return true;
        }

        /// <summary>
        /// Starts the app again (isAutoStartSinAPI: to the tray, as the Run entry starts it). The tunnel
        /// is closed and the single-instance watcher stopped first, so the new process does not hand its
        /// start back to this one.
        /// </summary>
        public async void RestartAPP(bool isAutoStartSinAPI)
        {
            LogHelper.WriteLog(LogLevel.INFO, "RestartAPP");
            await ExecStopVPNAsyncAndWaitResult(3000);
            await SingleInstance.StopSingleInstanceWatcherAsync();
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, isAutoStartSinAPI ? "/silent" : "") { UseShellExecute = false });
            Application.Current?.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        /// <summary>
        /// Ends the program (norvilio2://exit, the tray's close item), whatever window is open; the
        /// tunnel is closed first.
        /// </summary>
        public async void ExitAPP()
        {
            LogHelper.WriteLog(LogLevel.INFO, "ExitAPP");
            await ExecStopVPNAsyncAndWaitResult(3000);
            Application.Current?.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        public async void RestartOS()
        {
            LogHelper.WriteLog(LogLevel.INFO, "RestartOS");
            await ExecStopVPNAsyncAndWaitResult(3000);
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }

        #endregion

        #region -- Toast Message --

        #region 枚举类型 UserInfoShowType
        /// <summary>
        /// 用戶信息展示類型
        /// </summary>
        public enum UserInfoShowType
        {
            /// <summary>
            /// 验证指引界面
            /// </summary>
            AuthGuide,
            /// <summary>
            /// 已經驗證，處於登錄界面
            /// </summary>
            Login,
            /// <summary>
            /// 已經驗證，處於註冊界面
            /// </summary>
            Register,
            /// <summary>
            /// 獲取到得用戶數據展示界面
            /// </summary>
            UserInfo,
            /// <summary>
            /// 账户设置界面
            /// </summary>
            AccountSetting,
            /// <summary>
            /// 修改密码界面
            /// </summary>
            ChangePassword,
            /// <summary>
            /// 删除账户界面
            /// </summary>
            DeleteAccount
        }
        #endregion

        #region 委托类型 VPNSelectNodeChangeDel
        private delegate void VPNSelectNodeChangeDel(int x);
        #endregion

        #region 枚举类型 VPNStatus
        /// <summary>
        /// VPN连接状态枚举值
        /// </summary>
        public enum VPNStatus
        {
            /// <summary>
            /// 正在连接状态
            /// </summary>
            Connecting,
            /// <summary>
            /// 已经连接状态
            /// </summary>
            Connected,
            /// <summary>
            /// 正在断开状态
            /// </summary>
            Disconnecting,
            /// <summary>
            /// 已经断开状态
            /// </summary>
            Disconnected
        }
        #endregion
        #endregion

        #endregion

        #region dialogs: toast and image-dialog members
        private readonly List<ToastMessageDetail> _toastMessages = new List<ToastMessageDetail>();
        private string _imageDialogUrl = string.Empty;
        private double _ImageDialogWidth;
        private double _ImageDialogHeight;

        /// <summary>
        /// Scale of the window sizes for the screen (App sets it); the image popup uses it too.
        /// </summary>
        public static double SizeConversionRate { get; set; } = 1.0;

        /// <summary>
        /// The dialog name and the API path the current toast comes from.
        /// </summary>
        public string CurrentToastName { get; set; }
        public string CurrentToastAPI { get; set; }

        /// <summary>
        /// The toast shown in the main window: the first of the queued toasts.
        /// </summary>
        public string CurrentToastMessage
        {
            get => _currentToastMessage;
            set
            {
                if (_currentToastMessage != value)
                {
                    _currentToastMessage = value;
                    RaisePropertyChanged(nameof(CurrentToastMessage));
                }
            }
        }

        /// <summary>
        /// The dialog service holds its dialogs back while a toast is visible; each change wakes it.
        /// </summary>
        public bool IsToastMessageVisable
        {
            get => _isToastMessageVisable;
            set
            {
                if (_isToastMessageVisable != value)
                {
                    _isToastMessageVisable = value;
                    RaisePropertyChanged(nameof(IsToastMessageVisable));
                    DialogDisplayService.CheckNeedShowDialog();
                }
            }
        }

        /// <summary>
        /// Queues a toast. The toasts are shown one after another, each for lifeTime seconds.
        /// </summary>
        public void AddToastMessage(string msg, int lifeTime)
        {
            lock (_toastMessages)
            {
                _toastMessages.Add(new ToastMessageDetail(msg, lifeTime));
                if (toastimer == null)
                {
                    toastimer = new System.Timers.Timer(1000);
                    toastimer.Elapsed += (s, e) => ToastTimerTick();
                    toastimer.Start();
                }
                UpdateToastMessage();
            }
        }

        public void RemoveFirstToastMessage()
        {
            lock (_toastMessages)
            {
                if (_toastMessages.Count > 0)
                {
                    _toastMessages.RemoveAt(0);
                }
                UpdateToastMessage();
            }
        }

        private void ToastTimerTick()
        {
            lock (_toastMessages)
            {
                if (_toastMessages.Count > 0 && --_toastMessages[0].ExpiryTime <= 0)
                {
                    _toastMessages.RemoveAt(0);
                }
                UpdateToastMessage();
            }
        }

        private void UpdateToastMessage()
        {
            CurrentToastMessage = _toastMessages.Count > 0 ? _toastMessages[0].Message : string.Empty;
            IsToastMessageVisable = _toastMessages.Count > 0;
        }
        #endregion
    }

    /// <summary>
    /// 提示Message及其超时时间
    /// </summary>
    public class ToastMessageDetail
    {
        private string message;
        private int expiryTime;

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// 超时时间
        /// </summary>
        public int ExpiryTime
        {
            get
            {
                return expiryTime;
            }
            set
            {
                expiryTime = value;
            }
        }

        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">要提示的信息</param>
        /// <param name="lifeTime">生存时间</param>
        public ToastMessageDetail(string message, int lifeTime = 3)
        {
            this.message = message;
            // The default lifetime is 3, in whatever unit the toast display counts ExpiryTime in.
            this.expiryTime = lifeTime;
        }
    }

    /// <summary>
    /// VPN操作去重处理器
    /// 用于处理重复的connect/disconnect操作请求
    /// 核心策略：如果队列中最后一个请求与当前请求相同，则直接返回其任务
    /// </summary>
    internal class VpnOperationDeduplicator
    {
        private readonly object _lock = new object();
        private Task _currentTask;
        private readonly Queue<(VpnOperationType type, Func<Task> operation, TaskCompletionSource<bool> tcs)> _pendingQueue 
            = new Queue<(VpnOperationType, Func<Task>, TaskCompletionSource<bool>)>();

        /// <summary>
        /// 执行VPN操作（带去重处理）
        /// 关键逻辑：
        /// 1. 如果当前没有任务在执行，直接执行
        /// 2. 如果有任务在执行：
        ///    - 检查队列中最后一个请求是否与当前请求类型相同
        ///    - 如果相同，直接返回队列中最后一个相同请求的Task（不会执行当前请求）
        ///    - 如果不同，将当前请求加入队列尾部（等待当前任务完成后执行）
        /// </summary>
        public Task ExecAsync(VpnOperationType operationType, Func<Task> operation)
        {
            lock (_lock)
            {
                // 如果当前没有任务执行，直接执行
                if (_currentTask == null || _currentTask.IsCompleted)
                {
                    var tcs = new TaskCompletionSource<bool>();
                    // RunOperation runs synchronously up to its first await. An operation that
                    // finishes synchronously runs its finally, which takes the same lock again
                    // (allowed because locks re-enter), before _currentTask is assigned.
                    _currentTask = RunOperation(operationType, operation, tcs);
                    // The running request also stays in the queue, so a same-type request arriving
                    // while it runs joins this task. Its completed tcs is skipped later when
                    // dequeued.
                    _pendingQueue.Enqueue((operationType, operation, tcs));
                    return tcs.Task;
                }

                // 如果有任务在执行，检查是否有相同类型的请求
                var queueArray = _pendingQueue.ToArray();
                
                // 从队列尾部向前查找是否有相同类型的请求
                for (int i = queueArray.Length - 1; i >= 0; i--)
                {
                    var (type, _, sameTypeTcs) = queueArray[i];
                    if (type == operationType)
                    {
                        // 找到最后一个相同类型的请求，直接返回其Task（避免重复执行）
                        return sameTypeTcs.Task;
                    }
                    
                    // 遇到不同类型的请求，停止搜索
                    if (type != operationType)
                    {
                        break;
                    }
                }

                // 没有找到相同类型的请求，将操作添加到队列尾部
                var newTcs = new TaskCompletionSource<bool>();
                // A request of the other type is appended and runs after everything already
                // queued.
                _pendingQueue.Enqueue((operationType, operation, newTcs));
                
                // 返回本次操作的Task，等待执行
                return newTcs.Task;
            }
        }

        private async Task RunOperation(VpnOperationType operationType, Func<Task> operation, TaskCompletionSource<bool> tcs)
        {
            try
            {
                await operation();
                tcs.SetResult(true);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
            finally
            {
                // 处理队列中的下一个任务
                (VpnOperationType type, Func<Task> operation, TaskCompletionSource<bool> tcs)? nextItem = null;
                lock (_lock)
                {
                    // _currentTask is cleared under the lock before the next item is picked, so a
                    // concurrent ExecAsync either sees the new task or starts fresh.
                    _currentTask = null;
                    
                    // 跳过已取消或已完成的任务
                    while (_pendingQueue.Count > 0)
                    {
                        nextItem = _pendingQueue.Peek();
                        // Entries whose tcs is already complete are dropped, including the entry
                        // of the operation that just finished. The one started stays at the head,
                        // as a first request does, so a same-type request joins it.
                        if (!nextItem.Value.tcs.Task.IsCompleted)
                        {
                            // 找到一个有效的任务，执行它
                            _currentTask = RunOperation(nextItem.Value.type, nextItem.Value.operation, nextItem.Value.tcs);
                            break;
                        }
                        _pendingQueue.Dequeue();
                    }
                }
            }
        }
    }
}
