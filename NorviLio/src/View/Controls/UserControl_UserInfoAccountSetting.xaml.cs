/*
 * Code-behind for the account settings panel, turning button clicks into view changes, dialogs and
 * account operations on the shared MainViewModel.Instance. Each handler picks the panel shown by
 * setting CurrentUserInfoShowType. Logout and account deletion are first gated on IsMultiDevice,
 * which shows an explanatory dialog and stops there. Logout calls ExecRemoveDevice with the GID of
 * the first listed device, on the view model taken from DataContext.
 */
using NorviLio.ViewModel;
using System.Windows;
using System.Windows.Controls;
using NorviLio.Properties;
using NorviLio.Service;
using System.Linq;
using NorviLio.View.Converters;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// UserControl_UserInfoAccountSetting.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl_UserInfoAccountSetting : UserControl
    {
        public UserControl_UserInfoAccountSetting()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Resets the password view model and switches to the change-password panel before awaiting
        /// ExecChangePassword, so the panel is already visible while that call runs.
        /// </summary>
        private async void ChangePasswordBtn_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.PasswordChangeViewModel.ResetPassword(true);
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.ChangePassword;
            await MainViewModel.Instance.ExecChangePassword();
        }

        private async void ButtonRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            // In multi-device mode logout is refused: a dialog is queued and awaited, a true
            // result returns to the user info panel, and the method exits without removing
            // anything.
            if (MainViewModel.Instance.IsMultiDevice)
            {
                var info = new AppDialogInfo
                {
                    Title = NorviLio.Properties.Resources.CANNOT_LOGOUT,
                    Message = NorviLio.Properties.Resources.LOGUT_DISABLE_MESSAGE,
                    LeftButton = NorviLio.Properties.Resources.GO_LOGOUT,
                    RightButton = NorviLio.Properties.Resources.KEY_COMMON_GOT_IT,
                    MessageType = MessageType.None,
                    AppDialogName = "user-logout-unqualified",
                };
                var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(info);
                if (result)
                {
                    MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.UserInfo;
                }
                return;
            }

            // The GID stays an empty string when DeviceList is empty; otherwise it is the first
            // device's GID as a string.
            var gid = string.Empty;
            var first = MainViewModel.Instance.DeviceList.FirstOrDefault();
            if (first != null)
            {
                gid = first.GID.ToString();
            }

            var isSuccess = false;
            // Removal happens only when DataContext is a MainViewModel; otherwise the click does
            // nothing past this point.
            if (DataContext is MainViewModel context)
            {
                // A match means the first listed device is this account's own GID, so the removal
                // logs this client out; any other GID is simply removed.
                if (gid == context.GID)
                {
                    // With more than one real device the removal runs at once, with no
                    // confirmation dialog and no loading cover.
                    if (context.DeviceList.Count(a => a.Is_real_device) > 1)
                    {
                        //同一帐号2台设备
                        isSuccess = await context.ExecRemoveDevice(gid);
                    }
                    else
                    {
                        // Result starts false, so if the confirmation dialog was already shown it
                        // is skipped and the removal goes ahead.
                        var result = false;
                        if (!MainViewModel.Instance.IsShownLogoutConfirmDialog)
                        {
                            //2台以下
                            var info = new AppDialogInfo
                            {
                                Title = NorviLio.Properties.Resources.KEY_LOGOUT_CONFIRM_TITLE,
                                Message = NorviLio.Properties.Resources.KEY_LOGOUT_TIP_1,
                                LeftButton = NorviLio.Properties.Resources.KEY_COMMON_CANCEL,
                                RightButton = NorviLio.Properties.Resources.KEY_COMMON_OK,
                                MessageType = MessageType.None,
                                AppDialogName = "user-logout-account",
                                InverseButtonUploadEvent = true,
                            };
                            result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(info);
                        }

                        // The removal runs only on a false result, which also covers the
                        // skipped-dialog case; a true result cancels the logout.
                        if (!result)
                        {
                            //display loading
                            MainViewModel.Instance.IsShowCoverLoading = true;

                            isSuccess = await context.ExecRemoveDevice(gid);

                            //hid loading
                            MainViewModel.Instance.IsShowCoverLoading = false;
                        }
                    }

                    // After a successful self-removal the window moves to the Account tab and the
                    // authentication guide panel, because this client is no longer signed in.
                    if (isSuccess)
                    {
                        //登出自己的GID，切换到未认证界面
                        context.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Account;
                        context.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.AuthGuide;
                    }
                }
                else
                {
                    // Removing a GID other than this client's own ignores the result and leaves
                    // the current view unchanged.
                    await context.ExecRemoveDevice(gid);
                }
            }
        }

        private async void DeleteAccount_Onclick(object sender, RoutedEventArgs e)
        {
            // Deletion is refused in multi-device mode with the same dialog-then-return pattern as
            // logout.
            if (MainViewModel.Instance.IsMultiDevice)
            {
                var info = new AppDialogInfo
                {
                    Title = NorviLio.Properties.Resources.CANNOT_DELETE,
                    Message = NorviLio.Properties.Resources.DELETE_ACCOUNT_DISABLE_MESSAGE,
                    LeftButton = NorviLio.Properties.Resources.GO_LOGOUT,
                    RightButton = NorviLio.Properties.Resources.KEY_COMMON_GOT_IT,
                    MessageType = MessageType.None,
                    AppDialogName = "user-delete-account-unqualified",
                };
                var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(info);
                if (result)
                {
                    MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.UserInfo;
                }
                return;
            }

            // Clears any earlier password entry and fills in the current username before the
            // delete-account panel is shown.
            MainViewModel.Instance.DeleteAccountViewModel.ResetPassword(true);
            MainViewModel.Instance.DeleteAccountViewModel.Account = MainViewModel.Instance.CurrentAccount.Username;
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.DeleteAccount;
        }

        private void BackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Going back also sends a fresh account-info request, so the user info panel is
            // refreshed after any change made in the sub-panels.
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.UserInfo;
            MainViewModel.Instance.SendGetAccountInfoRequest();
        }
    }
}
