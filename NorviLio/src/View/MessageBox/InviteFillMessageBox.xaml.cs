/*
 * A dialog that asks for a numeric referrer code and submits it to claim a free trial. As the user
 * types, the code is checked against a pattern of 1 to 20 digits, and the claim button and hint
 * colour follow the result. Clicking the button or pressing Enter sends the space-stripped code to
 * the API. It then shows any dialog or error that comes back, refreshes account and device data on
 * success, and always closes the window. A static counter goes up on Loaded and down on Closing,
 * so WindowCount reports how many of these windows are open.
 */
using NorviLio.Helpers;
using NorviLio.Notifier;
using NorviLio.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using NorviLio.Properties;
using NorviLio.Model;
using System.ComponentModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// InviteFillMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class InviteFillMessageBox : Window
    {
        /// <summary>
        /// Blue brush for the focused border, the caret and the hint in its valid state; an invalid
        /// hint turns red instead.
        /// </summary>
        private SolidColorBrush defBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1");
        private static int wCount = 0;
        public static int WindowCount
        {
            get { return wCount; }
        }

        public InviteFillMessageBox()
        {
            InitializeComponent();
            // With no window shown yet, the dialog centres on the screen; otherwise it is owned by
            // the current window and centres on that.
            if (!MainViewModel.Instance.HasWindowShown())
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Owner = MainViewModel.Instance.CurrentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            this.Loaded += InviteFillMessageBox_Loaded;
            Closing += InviteFillMessageBox_Closing;
            Deactivated += InviteFillMessageBox_Deactivated;
        }

        private void InviteFillMessageBox_Deactivated(object sender, EventArgs e)
        {
            // Moving focus to the cancel button takes it out of the text box, so
            // TuiJianMa_LostFocus runs and the border turns grey.
            cancel_Button.Focus();
        }

        private void InviteFillMessageBox_Closing(object sender, CancelEventArgs e)
        {
            wCount--;
        }

        private void InviteFillMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            TuiJianMa.Focus();
            TuiJianMaBorder.BorderBrush = defBrush;
            TuiJianMa.CaretBrush = defBrush;
            TuiJianMaValidationText.Foreground = defBrush;
            // The button starts disabled because an empty box fails the digit pattern in
            // TuiJianMa_TextChanged.
            claimFree_Button.IsEnabled = false;
            wCount++;
        }

        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ClaimFreeService_Click(object sender, RoutedEventArgs e)
        {
            //请求领取试用
            string tuijianma = TuiJianMa.Text.Replace(" ", "");  
            // Enter reaches this path even when the pattern fails, so spaces are dropped first:
            // "12 34" is sent as "1234".
            if (!string.IsNullOrEmpty(tuijianma))
            {
                MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();
                // The button stays disabled and the loading indicator stays shown while the
                // request is awaited.
                claimFree_Button.IsEnabled = false; 
                MainViewModel.Instance.IsShowStartWindowLoading = true;
                APIResponse<Body_of_device_API> returnValue = await MainViewModel.Instance.APIHelperService.ConnectInviterToDevice(tuijianma);
                claimFree_Button.IsEnabled = true;
                MainViewModel.Instance.IsShowStartWindowLoading = false;
                // A null data means the call failed; its message is shown only if isErrorConsumed
                // says nothing has handled it yet.
                if (returnValue.data != null)
                {
                    int status = returnValue.data.Status;
                    if (returnValue.data.Data?.dialog != null)
                    {
                        MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(returnValue.data.Data?.dialog, false, false);
                    }
                    if (returnValue.data.IsSuccess())
                    {
                        MainViewModel.Instance.CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                        await MainViewModel.Instance.GetDeviceInfo(true);
                    }
                }
                else if(!returnValue.isErrorConsumed)
                {
                    NotifierHelper.ShowInformation(returnValue.errorMsg, 3, "");
                }
            }
            else
            {
                NotifierHelper.ShowInformation(NorviLio.Properties.Resources.KEY_REFERRER_ID_NOT_EXIST, 3, "");
            }
            // The window closes after every outcome, including failures and an empty code.
            Close();
        }

        private void TuiJianMa_TextChanged(object sender, TextChangedEventArgs e)
        {
            // "12345" matches and enables the button, but "12a", a 21-digit string or an empty box
            // each disable it.
            Regex reg = new Regex("^[0-9]{1,20}$");
            claimFree_Button.IsEnabled = reg.IsMatch(TuiJianMa.Text);
            TuiJianMaValidationText.Foreground = claimFree_Button.IsEnabled ? defBrush : Brushes.Red;
        }

        private void TuiJianMa_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter calls the claim handler directly and does not go through the button.
                ClaimFreeService_Click(sender, e);
            }
        }

        private void TuiJianMa_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hint stays visible only when the text is non-empty and invalid.
            TuiJianMaValidationText.Visibility = claimFree_Button.IsEnabled || string.IsNullOrEmpty(TuiJianMa.Text) ? Visibility.Hidden : Visibility.Visible;
            TuiJianMaBorder.BorderBrush = Brushes.Gray;
        }

        private void TuiJianMa_GotFocus(object sender, RoutedEventArgs e)
        {
            TuiJianMaValidationText.Visibility = Visibility.Visible;
            TuiJianMaBorder.BorderBrush = defBrush;
        }
    }
}
