/*
 * Code-behind for a registration form with a username field and a password field, where the
 * password can be typed either into a PasswordBox or into the plain RegistPasswordTextBox that the
 * show/hide button switches to. Both password inputs and the username box push their text into the
 * shared view model, cut to 20 characters. Three messenger registrations let the view model reset
 * the fields, move focus between the two password inputs, and resync the PasswordBox, always on
 * the UI thread. While a field holds its default resource text, caret, arrow, Delete and
 * mouse-drag handling keep the caret pinned at the start, and LostFocus handlers either restore
 * the default or show the error state.
 */
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.ViewModel;
using NorviLio.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// Interaction logic for UserControl_UserInfoRegister.xaml
    /// </summary>
    public partial class UserControl_UserInfoRegister : UserControl
    {
        /// <summary>
        /// Looked up again on every access through the MainViewModel singleton, so handlers always
        /// use the instance it currently holds.
        /// </summary>
        private UserInfoRegisterViewModel viewModel => MainViewModel.Instance.UserInfoRegisterViewModel;

        /// <summary>
        /// Each flag makes the next LostFocus of its field return early once. The Reset pair is set
        /// by the "Reset" message, and IsSwitchPasswordDisplay by pressing a show/hide button while
        /// a password input holds the focus.
        /// </summary>
        bool IsUsernameReset = false, IsPasswordReset = false, IsSwitchPasswordDisplay = false;
        public UserControl_UserInfoRegister()
        {
            InitializeComponent();
            this.RegistUsernameTextBox.Foreground = Brushes.Gray;
            this.RegistPasswordTextBox.Foreground = Brushes.Gray;

            // Messages can arrive on any thread, so each callback marshals onto the Dispatcher
            // before touching controls; the weak registration does not keep this control alive.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (m == "Reset")
                    {
                        // Only fields that hold focus right now are flagged, because only they
                        // will get the LostFocus that must be skipped after the reset.
                        if (this.RegistUsernameTextBox.IsFocused)
                        {
                            IsUsernameReset = true;
                        }
                        if (this.RegistPasswordTextBox.IsFocused || passwordBox.IsFocused)
                        {
                            IsPasswordReset = true;
                        }
                        // Assigning the PasswordBox raises PasswordChanged, which writes this
                        // value back into viewModel.Password.
                        passwordBox.Password = viewModel.defaultPassword;
                    }
                });
            });

            WeakReferenceMessenger.Default.Register<RegisterPwdFocusMsg>(this, (r, m) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    //When pwd icon is displayed, use transparent plaintext box to control focus
                    if (m.IsDisplay)
                    {
                        if (RegistPasswordTextBox.Visibility != Visibility.Visible)
                        {
                            RegistPasswordTextBox.Visibility = Visibility.Visible;
                        }
                        // Caret goes to 0 while the default text is shown, otherwise after the
                        // last typed character; the large horizontal offset scrolls so the end of
                        // the text is visible.
                        RegistPasswordTextBox.CaretIndex = IsPasswordDefault() ? 0 : viewModel.Password.Length;
                        RegistPasswordTextBox.ScrollToHorizontalOffset(1000);
                        RegistPasswordTextBox.Focus();
                    }
                    else
                    {
                        // Same SetSelection(length, 0) call used after truncation and resync
                        // before focusing the PasswordBox.
                        passwordBox.SetSelection(MainViewModel.Instance.UserInfoRegisterViewModel.Password.Length, 0);
                        passwordBox.Focus();
                    }
                });
            });
            //focus the preview textbox or password box
            WeakReferenceMessenger.Default.Register<UserInfoRegisterViewModel>(this, (r, m) =>
            {
                // BeginInvoke queues the work and returns at once, unlike the Invoke calls above.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The inequality check matters: setting Password raises PasswordChanged, which
                    // writes viewModel.Password, so assigning unconditionally would repeat work on
                    // every message.
                    if(passwordBox.Password != m.Password)
                    {
                        passwordBox.Password = m.Password;
                        passwordBox.SetSelection(m.Password.Length, 0);
                        passwordBox.Focus();
                    }
                    // With the icon flag off and the password equal to defaultPassword, focus goes
                    // to the plain text box with the caret before the default text.
                    if (!m.IsDisplayPasswordIcon && m.Password == m.defaultPassword)
                    {
                        RegistPasswordTextBox.CaretIndex = 0;
                        RegistPasswordTextBox.Focus();
                    }
                }));
            });
        }
        private void ButtonGoLogin_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.Login;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string url = NorviLio.Properties.Resources.KEY_URL_REGISTER_TERM;
            MainViewModel.Instance.OpenURL(url, false);
        }

        /// <summary>
        /// Handled for both keyboard focus and mouse capture, since a click could otherwise drop
        /// the caret inside the default text.
        /// </summary>
        private void UserNmae_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsUsernameDefault())
            {
                this.RegistUsernameTextBox.CaretIndex = 0;
                this.RegistUsernameTextBox.Select(0, 0);
            }
        }

        private void UserName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsUsernameDefault())
            {
                this.RegistUsernameTextBox.CaretIndex = 0;
                this.RegistUsernameTextBox.Select(0, 0);
            }
        }
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsPasswordDefault())
            {
                this.RegistPasswordTextBox.CaretIndex = 0;
                this.RegistPasswordTextBox.Select(0, 0);
            }
        }

        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsPasswordDefault())
            {
                this.RegistPasswordTextBox.CaretIndex = 0;
                this.RegistPasswordTextBox.Select(0, 0);
            }
        }

        /// <summary>
        /// Compares against the resource text, not against viewModel.defaultPassword used by the
        /// Reset message.
        /// </summary>
        bool IsPasswordDefault()
        {
            return viewModel.Password == NorviLio.Properties.Resources.KEY_PASSWORD_INPUT;
        }

        bool IsUsernameDefault()
        {
            return viewModel.UserName == NorviLio.Properties.Resources.KEY_LOGIN_USERNAME_INPUT;
        }

        /// <summary>
        /// Example: pasting 25 characters sets Password to the first 20, which raises this handler
        /// again; that nested pass sees 20 and forwards it, then the outer pass forwards the same
        /// 20.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var password = ((PasswordBox)sender).Password;
            if (password.Length > 20)
            {
                ((PasswordBox)sender).Password = password.Substring(0, 20);
                ((PasswordBox)sender).SetSelection(20, 0);
                ((PasswordBox)sender).Focus();
            }
            viewModel.Password = ((PasswordBox)sender).Password;
        }

        /// <summary>
        /// The default text counts as valid here, so entering an untouched field does not flag it.
        /// </summary>
        private void RegistPasswordTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(IsPasswordDefault() || viewModel.IsShowPasswordValid);
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(viewModel.IsShowPasswordValid);
        }

        /// <summary>
        /// Shared by both password inputs once their own switch flag has been checked; a pending
        /// Reset flag is consumed first and skips everything else.
        /// </summary>
        private void PasswordLostFocus()
        {
            if (IsPasswordReset)
            {
                IsPasswordReset = false;
                return;
            }
            // Empty or still default: hide the error and restore the default state.
            if (string.IsNullOrEmpty(viewModel.Password) || IsPasswordDefault())
            {
                viewModel.IsShowPasswordError = false;
                viewModel.ResetPassword(true);
            }
            else
            {
                if (!viewModel.IsDisplayPasswordIcon && string.IsNullOrEmpty(viewModel.Password))
                {
                    viewModel.Password = NorviLio.Properties.Resources.KEY_PASSWORD_INPUT;
                    return;
                }
                // A real but invalid value keeps grey border, black text and the error visible.
                if (!IsPasswordDefault() && !viewModel.IsShowPasswordValid)
                {
                    viewModel.UpdatePasswordValid(false);
                    viewModel.PasswordBrush = viewModel.GetGrey();
                    viewModel.PasswordTextBrush = Brushes.Black;
                    viewModel.ResetPasswordImage();
                    viewModel.IsShowPasswordError = true;
                }
                else
                {
                    // Valid value: restore normal styling and hide the error.
                    viewModel.ResetPassword(false);
                    viewModel.IsShowPasswordError = false;
                }
            }
        }

        private void RegistUsernameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowUsernameError = true;
            viewModel.UpdateUsernameValid(IsUsernameDefault() || viewModel.IsShowUsernameValid);
        }

        /// <summary>
        /// Mirrors PasswordLostFocus for the username, with the Reset flag checked first.
        /// </summary>
        private void RegistUsernameTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsUsernameReset)
            {
                IsUsernameReset = false;
                return;
            }
            // Empty or default: hide the error and put the default back.
            if (string.IsNullOrEmpty(viewModel.UserName)|| IsUsernameDefault())
            {
                viewModel.IsShowUsernameError = false;
                viewModel.ResetUsername(true);
            }
            else
            {
                if (!IsUsernameDefault() && !viewModel.IsShowUsernameValid)
                {
                    viewModel.UpdateUsernameValid(false);
                    viewModel.UsernameBrush = viewModel.GetGrey();
                    viewModel.UsernameTextBrush = Brushes.Black;
                    viewModel.ResetUsernameImage();
                    viewModel.IsShowUsernameError = true;
                }
                else
                {
                    viewModel.ResetUsername(false);
                    viewModel.IsShowUsernameError = false;
                }
            }
        }

        private void RegistPasswordTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter re-runs validation and shows the error; marking it handled stops the key from
            // going further.
            if (e.Key == Key.Return)
            {
                viewModel.UpdatePasswordValid(viewModel.IsShowPasswordValid);
                viewModel.IsShowPasswordError = true;
                e.Handled = true;
            }
            // Delete is swallowed while the default text is shown so it cannot be edited.
            if (e.Key == Key.Delete)
            {
                if (IsPasswordDefault())
                {
                    e.Handled = true;
                }
            }
            // Left and Right are blocked too, keeping the caret at 0 over the default text; other
            // keys pass through.
            if (IsPasswordDefault())
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same key rules as the password text box, applied to the username.
        /// </summary>
        private void RegistUsernameTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                viewModel.UpdateUsernameValid(viewModel.IsShowUsernameValid);
                viewModel.IsShowUsernameError = true;
                e.Handled = true;
            }
            if (e.Key == Key.Delete)
            {
                if (IsUsernameDefault())
                {
                    e.Handled = true;
                }
            }
            if (IsUsernameDefault())
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Swallowing mouse moves while the default text is shown prevents drag-selecting it.
        /// </summary>
        private void RegistUsernameTextBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsUsernameDefault())
            {
                e.Handled = true;
            }
        }
        private void RegistPasswordTextBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsPasswordDefault())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The switch flag is consumed here, so only one LostFocus is skipped per show/hide press.
        /// </summary>
        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsSwitchPasswordDisplay)
            {
                IsSwitchPasswordDisplay = false;
                return;
            }
            PasswordLostFocus();
        }

        private void RegistPasswordTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (IsSwitchPasswordDisplay)
            {
                IsSwitchPasswordDisplay = false;
                return;
            }
            PasswordLostFocus();
        }

        /// <summary>
        /// Preview handler, so the register command runs on mouse down before the element handles
        /// the click.
        /// </summary>
        private void UIElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.RegisterCommand.Execute(null);
        }
        private void HiddenPasswordBtn_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the button takes focus; if neither password input was focused the flag
            // stays false and the next LostFocus validates normally.
            IsSwitchPasswordDisplay = passwordBox.IsKeyboardFocused || RegistPasswordTextBox.IsKeyboardFocused;
        }

        private void BackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.AuthGuide;
        }

        private void RegistPasswordTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the value sent to the view model is cut; the box's Text is not assigned in this
            // handler.
            var password = ((TextBox)sender).Text;
            if (password.Length > 20)
            {
                password = password.Substring(0, 20);
            }
            viewModel.Password = password;
            // Example: 21 characters give a 20-character value, and the caret is moved to index
            // 20.
            if (password.Length == 20)
            {
                SetTextBoxToEnd(sender as TextBox);
            }
        }

        private void RegistUsernameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var username = ((TextBox)sender).Text;
            if (username.Length > 20)
            {
                username = username.Substring(0, 20);
            }
            viewModel.UserName = username;
            if (username.Length == 20)
            {
                SetTextBoxToEnd(sender as TextBox);
            }
        }
        /// <summary>
        /// Task.Run followed by Dispatcher.Invoke posts the caret move back to the UI thread, where
        /// it runs after the current TextChanged handler returns; the index 20 matches the length
        /// limit.
        /// </summary>
        private void SetTextBoxToEnd(TextBox textBox)
        {
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    textBox.CaretIndex = 20;
                    textBox.Focus();
                });
            });
        }
    }
}
