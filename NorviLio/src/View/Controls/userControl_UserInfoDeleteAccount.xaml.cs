/*
 * Code-behind for the account-deletion form. It pairs a masked PasswordBox with a plain
 * PasswordTextBox that shows either the typed password or the placeholder. Both boxes push their
 * text, capped at 20 characters, into the shared DeleteAccountViewModel. The messenger handlers
 * registered in the constructor respond to the model by refilling the masked box and moving focus
 * and caret. While the placeholder is the password, key and mouse handlers hold the caret at 0, so
 * typed text lands before the placeholder and the model strips it. Confirm validates the input,
 * may ask for confirmation, and then calls MainViewModel's delete.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using NorviLio.Service;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using NorviLio.Properties;
using NorviLio.View.Converters;
using NorviLio.ViewModel;



namespace NorviLio.View.Controls
{
    public partial class UserControl_UserInfoDeleteAccount : UserControl
    {
        /// <summary>
        /// The shared model from MainViewModel, read once when the control is built.
        /// </summary>
        private DeleteAccountViewModel viewModel = MainViewModel.Instance.DeleteAccountViewModel;
        public UserControl_UserInfoDeleteAccount()
        {
            InitializeComponent();
            // Sent by ResetToDefault; any other string message is ignored.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (m == "Reset")
                    {
                        PasswordTextBox.Focus();
                    }
                }));
            });

            //Show输入框的光标，通过Show切换
            WeakReferenceMessenger.Default.Register<LoginPwdFocusMsg>(this, (r, m) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // When shown, the caret goes to 0 over the placeholder or after the last
                    // character otherwise, and a large horizontal offset scrolls to the right end
                    // of long text. When hidden, the caret goes to the end of the masked box.
                    if (m.IsDisplay)
                    {
                        if (PasswordTextBox.Visibility != Visibility.Visible)
                        {
                            PasswordTextBox.Visibility = Visibility.Visible;
                        }
                        PasswordTextBox.CaretIndex = IsPasswordDefault() ? 0 : viewModel.Password.Length;
                        PasswordTextBox.ScrollToHorizontalOffset(1000);
                        PasswordTextBox.Focus();
                    }
                    else
                    {
                        passwordBox.SetSelection(viewModel.Password.Length, 0);
                        passwordBox.Focus();
                    }
                }));
            });

            //回填输入框内容
            WeakReferenceMessenger.Default.Register<DeleteAccountViewModel>(this, (r, m) =>
            {
                // Queued with BeginInvoke, so it runs after the model's setter returns. The
                // equality check prevents a loop: assigning passwordBox.Password fires
                // PasswordChanged, which writes the same value back, and the Password setter
                // ignores a value that has not changed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (passwordBox.Password != m.Password)
                    {
                        passwordBox.Password = m.Password;
                        passwordBox.SetSelection(m.Password.Length, 0);
                        passwordBox.Focus();
                    }
                    // With the eye icon off and the placeholder as the password, focus moves to
                    // the plain box with the caret before the placeholder.
                    if (!m.IsDisplayPasswordIcon && m.Password == m.defaultPassword)
                    {
                        PasswordTextBox.CaretIndex = 0;
                        PasswordTextBox.Focus();
                    }
                }));
            });
        }


        private void BackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The back button switches MainViewModel back to the account-settings view.
            MainViewModel.Instance.CurrentUserInfoShowType =
                MainViewModel.UserInfoShowType.AccountSetting;
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var password = ((PasswordBox)sender).Password;
            // Pasting 25 characters keeps the first 20. Setting Password raises this handler
            // again, which then finds 20 characters and passes them on.
            if (password.Length > 20)
            {
                ((PasswordBox)sender).Password = password.Substring(0, 20);
                ((PasswordBox)sender).SetSelection(20, 0);
                ((PasswordBox)sender).Focus();
            }
            viewModel.Password = ((PasswordBox)sender).Password;
        }
        private void PasswordTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter validates the current text, shows the error state and is consumed.
            if (e.Key == Key.Return)
            {
                viewModel.UpdatePasswordValid(viewModel.IsShowPasswordValid);
                viewModel.IsShowPasswordError = true;
                e.Handled = true;
            }
            // While the placeholder shows, Delete and the arrow keys are swallowed, so the
            // placeholder cannot be edited in place and the caret stays at 0.
            if (e.Key == Key.Delete && IsPasswordDefault())
            {
                e.Handled = true;
            }
            if (IsPasswordDefault())
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = true; return;
                }
            }
        }

        private void PasswordTextBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Swallowing mouse moves over the placeholder stops a drag from selecting it.
            if (IsPasswordDefault())
            {
                e.Handled = true;
            }
        }

        private void PasswordTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the plain box never shows the red brush, whereas the masked box uses the
            // real validity.
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(true);
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(viewModel.IsShowPasswordValid);
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsPasswordDefault())
            {
                // Keyboard focus puts the caret at 0 with no selection while the placeholder
                // shows.
                PasswordTextBox.CaretIndex = 0;
                PasswordTextBox.Select(0, 0);
            }
        }

        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsPasswordDefault())
            {
                // Mouse capture does the same as keyboard focus, so a click cannot place the caret
                // inside the placeholder.
                PasswordTextBox.CaretIndex = 0;
                PasswordTextBox.Select(0, 0);
            }
        }

        private bool IsPasswordDefault()
        {
            // Same comparison as the model's defaultPassword.
            return viewModel.Password == NorviLio.Properties.Resources.KEY_PASSWORD_INPUT;
        }

        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // An exception is logged and its message shown, and the form stays as it was.
            try
            {
                // Invalid input only shows the red error state, and nothing further runs.
                if (!MainViewModel.Instance.DeleteAccountViewModel.IsShowPasswordValid)
                {
                    viewModel.IsShowPasswordError = true;
                    viewModel.UpdatePasswordValid(false);
                }

                if (viewModel.IsShowPasswordValid)
                {
                    // Deletion runs only when the awaited dialog result is false. After deleting,
                    // the error is hidden and the brushes are reset, but the password text is
                    // kept.
                    if (!viewModel.IsShownCofirmDialog)
                    {
                        var appDialogInfo = new AppDialogInfo
                        {
                            Title = NorviLio.Properties.Resources.KEY_DELETE_ACCOUNT_CONFIRM_TITLE,
                            Message = NorviLio.Properties.Resources.KEY_DELETE_ACCOUNT_DESCRIPTION,
                            LeftButton = NorviLio.Properties.Resources.KEY_COMMON_CANCEL,
                            RightButton = NorviLio.Properties.Resources.KEY_COMMON_OK,
                            MessageType = MessageType.None,
                            InverseButtonUploadEvent = true,
                            AppDialogName = "user-delete-account"
                        };

                        var diaglogResult = await MainViewModel.Instance.DialogDisplayService
                            .EnqueueAppDialogAndWaitResult(appDialogInfo);
                        if (!diaglogResult)
                        {
                            var account = viewModel.Account;
                            var password = viewModel.Password;
                            await MainViewModel.Instance.ExecDeleteAccount(account, password);
                            viewModel.IsShowPasswordError = false;
                            viewModel.ResetPassword(false);
                        }
                    }
                    else
                    {
                        // With IsShownCofirmDialog set, deletion runs without a dialog.
                        var account = viewModel.Account;
                        var password = viewModel.Password;
                        await MainViewModel.Instance.ExecDeleteAccount(account, password);
                        viewModel.IsShowPasswordError = false;
                        viewModel.ResetPassword(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, NorviLio.Logging.LogAppService.serviceException("UserControl_UserInfoDeleteAccount.Confirm_Click"), ex);
                NorviLio.Notifier.NotifierHelper.ShowInformation(ex.Message, 3, "");
            }
        }

        private void PasswordTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var password = ((TextBox)sender).Text;
            // Only the model's copy is cut to 20 characters; the box's own text is not changed
            // here.
            if (password.Length > 20)
            {
                password = password.Substring(0, 20);
            }
            viewModel.Password = password;
            // At exactly 20 characters, the caret is moved to the end.
            if (password.Length == 20)
            {
                SetTextBoxToEnd(sender as TextBox);
            }
        }
        private void SetTextBoxToEnd(TextBox textBox)
        {
            // Task.Run followed by Dispatcher.Invoke puts the caret move off until the UI thread
            // has finished handling the current text change.
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    textBox.CaretIndex = 20;
                    textBox.Focus();
                });
            });
        }

        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box with the placeholder hides the error; otherwise the error shows only
            // for invalid input. UpdatePasswordValid(false) then makes the error brush red, and
            // the icon goes back to grey.
            if (IsPasswordDefault())
            {
                MainViewModel.Instance.DeleteAccountViewModel.IsShowPasswordError = false;
            }
            else
            {
                MainViewModel.Instance.DeleteAccountViewModel.IsShowPasswordError = !MainViewModel.Instance.DeleteAccountViewModel.IsShowPasswordValid;
            }

            MainViewModel.Instance.DeleteAccountViewModel.UpdatePasswordValid(false);
            MainViewModel.Instance.DeleteAccountViewModel.PasswordImage = new BitmapImage(new Uri("../Images/passwordIcon.png", UriKind.Relative));
        }
    }
}
