/*
 * Builds the main menu's item list and handles clicks on it. GetMenuItem picks the items from the
 * current window, the main grid size and the log level, and appends debug items when the app
 * environment allows debug operations. Every item is wired to the single ExcuteItemAction handler,
 * which compares the clicked item's header text with the same resource strings and
 * DebugMenuItemEnum names used as captions, so a caption and its branch must change together. Log
 * upload runs through UploadLogAsyncAction, which toggles MainViewModel.Instance.IsLogUploading,
 * the flag that disables the log-upload item in the next list built.
 */
using NorviLio.Model;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Notification;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.View.Controls;
using NorviLio.View.Converters;
using NorviLio.View.MessageBox;
using PelvaNia.GA4Analytics;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Utils;

namespace NorviLio.ViewModel
{
    /// <summary>
    /// All menu state and behaviour live in static members that read MainViewModel.Instance, so
    /// instances carry no data of their own.
    /// </summary>
    public class MainMenuViewModel : NotifyObject
    {
        public MainMenuViewModel()
        {

        }


        /// <summary>
        /// Each read builds a new collection, so a binding sees the log level, window, unread count
        /// and upload flag as they are at the moment of the read; changes show only after the
        /// property is read again.
        /// </summary>
        public static ObservableCollection<IMenuItem> MenuItems
        {
            get
            {
                return GetMenuItem();
            }
        }

        /// <summary>
        /// Uploads the log and reports the outcome, either through a dialog the server returns or
        /// through the shared API error and retry handling.
        /// </summary>
        public static async Task UploadLogAsyncAction()
        {
            // Clears the app dialog group list before the call, so dialogs left from earlier
            // actions do not affect what this upload shows.
            MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();

            // The flag is set for the whole API call; GetMenuItem turns it into IsEnable = false
            // on the log-upload item, so a list built during the upload offers no second upload.
            MainViewModel.Instance.IsLogUploading = true;
            // Passes null as the request argument; the response carries either a server dialog in
            // data.Data.dialog or an error that GetApiAgentException turns into an exception.
            var response = await MainViewModel.Instance.APIHelperService.
                ExecUploadLogAsync(null);
            MainViewModel.Instance.IsLogUploading = false;

            // Null-conditional access, so a missing data or Data object counts as "no server
            // dialog" and sends the flow into the local error path rather than throwing.
            bool isApiDialog = (response.data?.Data?.dialog != null);
            if (!isApiDialog)
            {
                // Cleared again after the call, so local dialogs queued while the upload ran do
                // not stay grouped with the error handling that follows.
                MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList(); //clear local dialog for uploadlog API
                // The exception may be null when the response has no error; it is still passed to
                // GetApiAgentErrorRetryAsync below, and only a non-null one is tagged "general".
                ApiAgentErrorException exception = response.GetApiAgentException();
                if (exception != null)
                    exception.ApiClassify = "general";
                // The retry handling is awaited first, so IsRetryAPI is read only after that
                // handling has run and set it.
                await MainViewModel.Instance.GetApiAgentErrorRetryAsync(exception);

                // Retries only for network errors that the retry handling marked as retryable; any
                // other error, or a declined retry, ends the method here.
                if (exception != null && exception.IsRetryAPI && response.ApiAgentError == ApiAgentError.Network)
                {
                    // A retry is a full new pass, so the dialog group list is cleared again and
                    // IsLogUploading goes true and back to false once more.
                    await UploadLogAsyncAction();
                }
            }

            //display api dialog
            if (isApiDialog)
                MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(response.data.Data.dialog, isLandingPage: false);
        }

        /// <summary>
        /// Three layouts: the main window with the large grid gets 3 items, the main window
        /// otherwise gets 10, and any other window gets 2. The 25 debug items are appended after
        /// whichever layout applies.
        /// </summary>
        private static ObservableCollection<IMenuItem> GetMenuItem()
        {
            ObservableCollection<IMenuItem> returnMenuItems = new ObservableCollection<IMenuItem>();

            MainViewModel viewModel = MainViewModel.Instance;
            // The tag is appended to the log-upload caption to show the active log level. It is
            // empty for INFO, and for any level the switch does not list.
            string logLevelTag = "";
            // Default brushes, parsed from hex strings with BrushConverter and cast to
            // SolidColorBrush. They stay in effect for levels that the switch does not handle.
            System.Windows.Media.SolidColorBrush imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#040406");
            System.Windows.Media.SolidColorBrush textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#151718");
            // Only TRACE and DEBUG get their own icon and text brushes; INFO, WARN and ERROR
            // assign the same values as the defaults and differ only in the tag text. For example,
            // DEBUG gives the tag " (Debug)" and one brush for both icon and text.
            switch (viewModel.CurrentLogLevel)
            {
                case LogLevel.TRACE:
                    logLevelTag = " (Trace)";
                    imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0000");
                    textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0202");
                    break;
                case LogLevel.DEBUG:
                    logLevelTag = " (Debug)";
                    imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#000cff");
                    textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#000cff");
                    break;
                case LogLevel.INFO:
                    logLevelTag = "";
                    imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#040406");
                    textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#151718");
                    break;
                case LogLevel.WARN:
                    logLevelTag = " (Warn)";
                    imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#040406");
                    textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#151718");
                    break;
                case LogLevel.ERROR:
                    logLevelTag = " (Error)";
                    imageColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#040406");
                    textColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#151718");
                    break;
            }

            // A type check on the current window: only the main window gets the tab-navigation
            // items, because their click branches switch the main window's tabs.
            if (viewModel.CurrentWindow is NorviLio.View.Pages.MainWindow)
            {
                if (viewModel.IsShowMainGridLarge)
                {
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_FAQ, IconText = "A" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_MULTI_PLATFORM_DOWNLOAD_LINK, IconText = "B" });
                    // The level tag goes into CaptionTail rather than Caption, so Caption stays
                    // the plain KEY_LOG_UPLOAD text that ExcuteItemAction compares with.
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_LOG_UPLOAD, CaptionTail = logLevelTag, IconText = "D", IconColorBrush = imageColor, TextColorBrush = textColor, IsEnable = !viewModel.IsLogUploading });
                }
                else
                {
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_MY_ACCOUNT, IconText = ":" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_NETWORK_SETTING, IconText = "=" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_RECOMMENDED_REWARD, IconText = "V" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_MEMBERSHIP_FOR_FREE, IconText = "\\" });
                    // The unread flag and counter string are copied when the list is built; they
                    // change in the menu only when MenuItems is read again.
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_MESSAGE_CENTER, IconText = "?", IsHasUnreadMessage = MainViewModel.Instance.IsHasUnreadMessage, UnreadMessageCounterDisplayStr = MainViewModel.Instance.UnreadMessageCounterDisplayStr });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_SOFTWARE_SETTING, IconText = "W" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_FAQ, IconText = "A" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_MULTI_PLATFORM_DOWNLOAD_LINK, IconText = "B" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_ONLINE_SERVICE, IconText = "@" });
                    returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_LOG_UPLOAD, CaptionTail = logLevelTag, IconText = "D", IconColorBrush = imageColor, TextColorBrush = textColor, IsEnable = !viewModel.IsLogUploading });
                }
            }
            else
            {
                returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_ONLINE_SERVICE, IconText = "@" });
                returnMenuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = Resources.KEY_LOG_UPLOAD, CaptionTail = logLevelTag, IconText = "D", IconColorBrush = imageColor, TextColorBrush = textColor, IsEnable = !viewModel.IsLogUploading });
            }

            // Debug items are added only when the environment reports debug support, and always
            // after the regular items.
            if (AppEnvHelper.GetAppEnv().IsSupportDebugOperation)
                AddDebugMenuItems(returnMenuItems);

            return returnMenuItems;
        }


        /// <summary>
        /// Item names double as captions: AddDebugMenuItems uses ToString() of each value as the
        /// caption, and ExcuteItemAction compares the clicked header with the same ToString(), so
        /// renaming a value changes both sides at once.
        /// </summary>
        private enum DebugMenuItemEnum
        {
            PUSH_DEMO,
            PUSH_DEMO_WIN8,
            SHOW_DEMO_NOTIFIER,
            SHOW_DEMO_DIALOG,
            SHOW_DEMO_DIALOG_DELAY_5_SEC,
            LETS_TAP_ADD_DNS,
            LETS_TAP_REMOVE_DNS,
            RESTART_APP,
            RESTART_OS,
            AUTO_UPLOAD_LOG,
            WRITE_50000_LOG_MSG,
            RefreshApiCodeTime,
            SimulateConnLimitTCP,
            ShowAppStartEnvCheck,
            ShowMainEnvCheck,
            ShowConnectEnvCheck,
            APP_CRASH,
            SDK_CRASH,
            SDK_CRASH1,
            SDK_CRASH2,
            SDK_CRASH3,
            SDK_CRASH4,
            SDK_ERROR,
            Add_SDK_5MB_HeapMemory,
            Free_SDK_HeapMemory,
            Add_SDK_5MB_StackMemory,
            Free_SDK_StackMemory,
            GA4_CRASH,
            GA4_CRASH1,
            GA4_CRASH2,
            GA4_CRASH3,
            GA4_CRASH4,
            SENTRY_CRASH
        }

        /// <summary>
        /// A shared counter for the demo notifier and demo dialogs; every press of any of them
        /// takes the next number, so the first notifier press shows 1 and a dialog pressed next
        /// shows 2.
        /// </summary>
        private static int _demoDialogDisplayServiceIndex = 0;
        /// <summary>
        /// A single click handler for all items. It casts the argument to a WPF MenuItem, reads its
        /// header text and runs the first branch whose string matches. Branches that show dialogs
        /// or wait on work use Task.Run, so the synchronous handler returns at once.
        /// </summary>
        public static System.Action<object> ExcuteItemAction = new System.Action<object>((object OperObj) =>
        {
            System.Windows.Controls.MenuItem tmpMenuItem = OperObj as System.Windows.Controls.MenuItem;
            MainViewModel viewModel = MainViewModel.Instance;
            // Matching is by displayed text, so two resources with the same text would both
            // resolve to whichever branch comes first.
            string title = tmpMenuItem.Header.ToString();

            if (title == Resources.KEY_MY_ACCOUNT)
            {
                // Each tab branch also sets StateToRecover to Maximized before choosing the tab
                // index, taken as the int value of the SideMenuButtonType.
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Account;
            }
            else if (title == Resources.KEY_NETWORK_SETTING)
            {
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.NetworkSetting;
            }
            else if (title == Resources.KEY_RECOMMENDED_REWARD)
            {
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Referral;
            }
            else if (title == Resources.KEY_MEMBERSHIP_FOR_FREE)
            {
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.FreeTrial;
            }
            else if (title == Resources.KEY_MESSAGE_CENTER)
            {
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Message;
            }
            else if (title == Resources.KEY_SOFTWARE_SETTING)
            {
                viewModel.StateToRecover = WindowState.Maximized;
                viewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Settings;
            }
            else if (title == Resources.KEY_ONLINE_SERVICE)
            {
                // Started without being awaited, so the handler returns before the URL opens.
                IntercomMessageBox.OpenCustomerUrlAsync();
            }
            else if (title == Resources.KEY_FAQ)
            {
                MainViewModel.Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_USER_FAQ);
            }
            else if (title == Resources.KEY_MULTI_PLATFORM_DOWNLOAD_LINK)
            {
                MainViewModel.Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_DOWNLOAD_FOR_OTHER_PLATFORM);
            }
            else if (title == Resources.KEY_LOG_UPLOAD)
            {
                // Confirmation runs on a pool task so the handler can wait for the dialog result;
                // true means the left button, which is labelled with the upload text, was chosen.
                Task.Run(async () =>
                {
                    AppDialogInfo warningInfo = new AppDialogInfo() { Title = Resources.KEY_LOG_UPLOAD, Message = Resources.KEY_LOG_UPLOAD_TIP, LeftButton = Resources.KEY_LOG_UPLOAD, RightButton = Resources.KEY_COMMON_CANCEL, MessageType = View.Converters.MessageType.None };
                    bool IsUpload = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(warningInfo);
                    if (IsUpload)
                    {
                        await UploadLogAsyncAction();
                    }
                });
            }
            else if (title == Resources.KEY_DNS_SETTING)
            {
                Task.Run(async () =>
                {
                    // A nullable result: the app restarts only on an explicit true, while false or
                    // null leave it running.
                    bool? isRestart = await DNSSettingMessageBox.ShowDNSSettingMessageBox();
                    if (isRestart.HasValue && isRestart.Value)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, $"Restart App Because of DNS Setting");
                        MainViewModel.Instance.RestartAPP(isAutoStartSinAPI:false);
                    }
                });
            }
            else if (title == DebugMenuItemEnum.PUSH_DEMO.ToString())
            {
                NotificationHelper.ShowDemoNotification();
            }
            else if (title == DebugMenuItemEnum.PUSH_DEMO_WIN8.ToString())
            {
                NotificationHelper.ShowDemoNotificationWin8();
            }
            else if (title == DebugMenuItemEnum.SHOW_DEMO_NOTIFIER.ToString())
            {
                // Interlocked.Increment keeps the counter consistent when several handlers run at
                // once on pool threads, so each press gets its own number.
                int index = Interlocked.Increment(ref _demoDialogDisplayServiceIndex);
                NotifierHelper.ShowInformation($"demo notification: {index}", 3, "");
            }
            else if (title == DebugMenuItemEnum.SHOW_DEMO_DIALOG.ToString())
            {
                Task.Run(async () =>
                {
                    int index = Interlocked.Increment(ref _demoDialogDisplayServiceIndex);
                    AppDialogInfo warningInfo = new AppDialogInfo() { Title = $"test title: {index}", Message = $"test content: {index}", LeftButton = "left btn", RightButton = "right btn", MessageType = View.Converters.MessageType.None };
                    var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(warningInfo);
                    NotifierHelper.ShowInformation($"the response of {warningInfo.Title} is: {result}", 3, "");
                });
            }
            else if (title == DebugMenuItemEnum.SHOW_DEMO_DIALOG_DELAY_5_SEC.ToString())
            {
                Task.Run(async () =>
                {
                    // Waits five seconds before queuing, so this dialog can be queued while
                    // another one is still open.
                    await Task.Delay(5 * 1000);
                    int index = Interlocked.Increment(ref _demoDialogDisplayServiceIndex);
                    AppDialogInfo warningInfo = new AppDialogInfo() { Title = $"test title: {index}", Message = $"test content: {index}", LeftButton = "left btn", RightButton = "right btn", MessageType = View.Converters.MessageType.None };
                    var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(warningInfo);
                    NotifierHelper.ShowInformation($"the response of {warningInfo.Title} is: {result}", 3, "");
                });
            }
            else if (title == DebugMenuItemEnum.LETS_TAP_ADD_DNS.ToString())
            {
                // Sets the given address on the adapter found by GetNorviLioTapGuid; the remove
                // branch below calls the overload without an address.
                NetAdapterHelper.SetDNS(NetAdapterHelper.GetNorviLioTapGuid(), "26.26.26.53");
            }
            else if (title == DebugMenuItemEnum.LETS_TAP_REMOVE_DNS.ToString())
            {
                NetAdapterHelper.SetDNS(NetAdapterHelper.GetNorviLioTapGuid());
            }
            else if(title == DebugMenuItemEnum.RESTART_APP.ToString())
            {
                MainViewModel.Instance.RestartAPP(isAutoStartSinAPI: false);
            }
            else if(title == DebugMenuItemEnum.RESTART_OS.ToString())
            {
                MainViewModel.Instance.RestartOS();
            }
            else if (title == DebugMenuItemEnum.AUTO_UPLOAD_LOG.ToString())
            {
                Task.Run(async () =>
                {
                    // Same flow as the regular log-upload item, with the chosen button's label
                    // written to the log before any upload.
                    AppDialogInfo warningInfo = new AppDialogInfo() { Title = Resources.KEY_LOG_UPLOAD, Message = Resources.KEY_LOG_UPLOAD_TIP, LeftButton = Resources.KEY_LOG_UPLOAD, RightButton = Resources.KEY_COMMON_CANCEL, MessageType = View.Converters.MessageType.None };
                    bool IsUpload = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(warningInfo);
                    LogHelper.WriteLog(LogLevel.INFO, "upload_log, dialog result: " + (IsUpload ? warningInfo.LeftButton : warningInfo.RightButton));
                    if (IsUpload)
                    {
                        await UploadLogAsyncAction();
                    }
                });
            }
            else if (title == DebugMenuItemEnum.WRITE_50000_LOG_MSG.ToString())
            {
                // Writes 50,000 numbered INFO lines on a pool thread so the UI stays responsive.
                Task.Run(() =>
                {
                    for (int i = 0; i < 50000; i++)
                    {
                        // Reading and incrementing testLogCount, then writing the line, happen
                        // under one lock. If the item is pressed twice, the two loops interleave,
                        // but the numbers 0 to 99999 are each written once and in increasing
                        // order.
                        lock (testLogLocker)
                        {
                            var index = testLogCount++;
                            LogHelper.WriteLog(LogLevel.INFO, index.ToString());
                        }
                    }
                });
            }
            else if (title == DebugMenuItemEnum.APP_CRASH.ToString())
            {
                // Thrown straight out of the click handler, so it propagates to whatever invoked
                // the action.
                throw new Exception("Test Exception");
            }
            else if (title == DebugMenuItemEnum.RefreshApiCodeTime.ToString())
            {
                // Resets the five stored refresh timestamps on the main view model to zero.
                MainViewModel.Instance.RefershBroadcastInfoDataTimestamp = 0;
                MainViewModel.Instance.RefershDeviceInfoDataTimestamp = 0;
                MainViewModel.Instance.RefershInviteeInfoDataTimestamp = 0;
                MainViewModel.Instance.RefershNodeInfoDataTimestamp = 0;
                MainViewModel.Instance.RefershUserInfoDataTimestamp = 0;
            }
            else if (title == DebugMenuItemEnum.SimulateConnLimitTCP.ToString())
            {
                DLLHelper.SimulateConnLimitTCP();
            }
            else if(title == DebugMenuItemEnum.ShowAppStartEnvCheck.ToString())
            {
                // The IsDebug flag is static and set before the task starts. It is cleared only
                // after the check completes, so if two checks overlap, the first one to finish
                // clears it for both.
                AppEnvCheck.IsDebug = true;
                Task.Run(async () =>
                {
                    await MainViewModel.ExecAppInitSDKLowLevel();
                    AppEnvCheck.IsDebug = false;
                });
            }
            else if(title == DebugMenuItemEnum.ShowMainEnvCheck.ToString())
            {
                AppEnvCheck.IsDebug = true;
                Task.Run(async () =>
                {
                    await MainViewModel.Instance.EnvCheck();
                    AppEnvCheck.IsDebug = false;
                });
            }
            else if(title == DebugMenuItemEnum.ShowConnectEnvCheck.ToString())
            {
                AppEnvCheck.IsDebug = true;
                Task.Run(async () =>
                {
                    await MainViewModel.Instance.CheckOSEnvForOpenVPNAsync();
                    AppEnvCheck.IsDebug = false;
                });
            }
            else if (title == DebugMenuItemEnum.SDK_CRASH.ToString())
            {
                DLLInterface.CrashIt(0);
            }
            else if (title == DebugMenuItemEnum.SDK_CRASH1.ToString())
            {
                DLLInterface.CrashIt(1);
            }
            else if (title == DebugMenuItemEnum.SDK_CRASH2.ToString())
            {
                DLLInterface.CrashIt(2);
            }
            else if (title == DebugMenuItemEnum.SDK_CRASH3.ToString())
            {
                DLLInterface.CrashIt(3);
            }
            else if (title == DebugMenuItemEnum.SDK_CRASH4.ToString())
            {
                DLLInterface.CrashIt(4);
            }
            else if (title == DebugMenuItemEnum.SDK_ERROR.ToString())
            {
                // Prompts for a code with the default "100" at the default dialog position. A
                // cancelled prompt returns an empty string, which TryParse rejects.
                string errorCode = Microsoft.VisualBasic.Interaction.InputBox("请输入SDK Error Code", "SDK Error Code", "100", -1, -1);
                if (int.TryParse(errorCode, out int code))
                {
                    // Only positive codes are passed on; zero, negative or non-numeric input does
                    // nothing. For example, accepting the default calls DealFailedCallback(100).
                    if(code > 0)
                        DLLHelper.DealFailedCallback(code);
                }
            }
            else if (title == DebugMenuItemEnum.Add_SDK_5MB_HeapMemory.ToString())
            {
                // 5 * 1024 * 1024 = 5,242,880 bytes passed as a single heap allocation size.
                DLLInterface.InternalPProfAllocMemoryOnHeap(5 * 1024 * 1024);
            }
            else if (title == DebugMenuItemEnum.Free_SDK_HeapMemory.ToString())
            {
                DLLInterface.InternalPProfFreeMemoryAllocOnHeap();
            }
            else if (title == DebugMenuItemEnum.Add_SDK_5MB_StackMemory.ToString())
            {
                // The stack allocation takes no size, so the call is repeated five times.
                for(int i = 0; i < 5; i++)
                    DLLInterface.InternalPProfAllocMemoryOnStack();
            }
            else if (title == DebugMenuItemEnum.Free_SDK_StackMemory.ToString())
            {
                DLLInterface.InternalPProfFreeMemoryAllocOnStack();
            }
            else if (title == DebugMenuItemEnum.GA4_CRASH.ToString())
            {
                GA4Service.CrashIt(GA4CrashTestType.TestCashType_Native);
            }
            else if (title == DebugMenuItemEnum.GA4_CRASH1.ToString())
            {
                GA4Service.CrashIt(GA4CrashTestType.TestCashType_KotlinException);
            }
            else if (title == DebugMenuItemEnum.GA4_CRASH2.ToString())
            {
                GA4Service.CrashIt(GA4CrashTestType.TestCashType_ObjectCStyle);
            }
            else if (title == DebugMenuItemEnum.GA4_CRASH3.ToString())
            {
                GA4Service.CrashIt(GA4CrashTestType.TestCashType_KotlinNPE);
            }
            else if (title == DebugMenuItemEnum.GA4_CRASH4.ToString())
            {
                GA4Service.CrashIt(GA4CrashTestType.TestCashType_Undefined);
            }
            else if (title == DebugMenuItemEnum.SENTRY_CRASH.ToString())
            {
                throw new Exception("Sentry Test Exception");
            }

        });

        /// <summary>
        /// The lock and counter shared by all runs of WRITE_50000_LOG_MSG, so numbering continues
        /// across presses instead of restarting at zero. They are declared after ExcuteItemAction,
        /// which is safe because the lambda reads them only when it is invoked.
        /// </summary>
        static object testLogLocker = new object();
        static int testLogCount = 0;

        /// <summary>
        /// Appends 25 debug items, all with icon text "D" and the shared handler; the order added
        /// here is the order shown after the regular items.
        /// </summary>
        static void AddDebugMenuItems(ObservableCollection<IMenuItem> menuItems)
        {
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SHOW_DEMO_NOTIFIER.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SHOW_DEMO_DIALOG.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SHOW_DEMO_DIALOG_DELAY_5_SEC.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.RefreshApiCodeTime.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SimulateConnLimitTCP.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.ShowAppStartEnvCheck.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.ShowMainEnvCheck.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.ShowConnectEnvCheck.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SENTRY_CRASH.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.APP_CRASH.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_CRASH.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_CRASH1.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_CRASH2.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_CRASH3.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_CRASH4.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.SDK_ERROR.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.Add_SDK_5MB_HeapMemory.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.Free_SDK_HeapMemory.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.Add_SDK_5MB_StackMemory.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.Free_SDK_StackMemory.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.GA4_CRASH.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.GA4_CRASH1.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.GA4_CRASH2.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.GA4_CRASH3.ToString(), IconText = "D" });
            menuItems.Add(new MyMeunItem(ExcuteItemAction) { Caption = DebugMenuItemEnum.GA4_CRASH4.ToString(), IconText = "D" });
        }
    }
}
