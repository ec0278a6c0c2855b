/*
 * Runs a modal password-change dialog and hands back the user's choice and the confirmed password.
 * A fresh PasswordChangeViewModel is installed on MainViewModel before the window is built, and
 * every handler reaches it through the viewModel property. The dialog has a plain TextBox and a
 * PasswordBox. Messenger registrations in the constructor keep the PasswordBox in sync with the
 * view model and move focus between the two boxes. When the view model's Password equals the
 * localized empty-tip resource, it is treated as placeholder text: the caret is pinned to 0 and
 * arrow keys and mouse selection are blocked.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.Properties;
using NorviLio.View.Converters;
using NorviLio.View.Controls;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// PasswordChangeMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordChangeMessageBox : Window
    {
        /// <summary>
        /// Re-read from MainViewModel on every access, so it always points at the view model that
        /// ShowPasswordChangeMessageBox installed last.
        /// </summary>
        PasswordChangeViewModel viewModel => MainViewModel.Instance.PasswordChangeViewModel;

        /// <summary>
        /// The dialog is shown on the UI thread through the dispatcher. The thread-pool task stays
        /// blocked in Invoke until ShowDialog returns. If Application.Current is null, the task
        /// result is null rather than a tuple.
        /// </summary>
        public static async Task<Tuple<bool?, string>> ShowPasswordChangeMessageBox()
        {
            return await Task.Run(() =>
            {
                return Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Must run before the window is constructed, because the constructor and all
                    // handlers read the view model through viewModel.
                    MainViewModel.Instance.PasswordChangeViewModel = new PasswordChangeViewModel();
                    var passwordChangeMessageBoxInstance = new PasswordChangeMessageBox();                      
                    passwordChangeMessageBoxInstance.PasswordTextBox.Focus();
                    passwordChangeMessageBoxInstance.ShowDialog();                                             
                    // DialogResult is true only after a successful Confirm_Click, and Password
                    // stays empty unless the dialog was confirmed.
                    return Tuple.Create(passwordChangeMessageBoxInstance.DialogResult, passwordChangeMessageBoxInstance.Password);
                });
            });
        }
        /// <summary>
        /// Holds the password copied from the view model at confirmation, which is what the caller
        /// receives.
        /// </summary>
        private string _password = "";

        public string Password
        {
            get { return this._password; }
            set
            {
                if (this._password != value)
                {
                    this._password = value;
                }
            }
        }
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public PasswordChangeMessageBox()
        {
            InitializeComponent();
            // Bindings go to the main view model, so XAML paths reach the password state through
            // its PasswordChangeViewModel property.
            DataContext = MainViewModel.Instance;
            // With no main window shown yet, the dialog centres on the screen. Otherwise it is
            // owned by, and centred on, the current window.
            if (!MainViewModel.Instance.HasWindowShown())
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.Owner = MainViewModel.Instance.CurrentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            Loaded += PasswordChangeMessageBox_Loaded;
            
            // Switches which box has focus. IsDisplay shows the plain TextBox. Otherwise focus
            // goes back to the PasswordBox with the caret at the end.
            WeakReferenceMessenger.Default.Register<PwdChangePwdFocusMsg>(this, (r, m) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (m.IsDisplay)
                    {
                        if (this.PasswordTextBox.Visibility!=Visibility.Visible)
                        {
                            this.PasswordTextBox.Visibility=Visibility.Visible;
                        }
                        // With placeholder text the caret sits at 0 so typing starts before the
                        // tip. Otherwise it goes to the end, e.g. 8 for an 8-character password.
                        this.PasswordTextBox.CaretIndex = IsPasswordDefault() ? 0 : viewModel.Password.Length;
                        // A large horizontal offset scrolls the text box to its right end, so the
                        // caret position just set is in view.
                        this.PasswordTextBox.ScrollToHorizontalOffset(1000);
                        this.PasswordTextBox.Focus();
                    }
                    else
                    {
                        this.passwordBox.SetSelection(viewModel.Password.Length, 0);
                        this.passwordBox.Focus();
                    }
                }));
            });

            // The view model itself serves as the message, carrying the current Password and
            // display state to the PasswordBox.
            WeakReferenceMessenger.Default.Register< PasswordChangeViewModel>(this, (r, m) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The write is skipped when the box already holds the text, for example when
                    // the value just came from PasswordBox_OnPasswordChanged, so the caret and
                    // focus are not reset needlessly.
                    if (this.passwordBox.Password!=m.Password)
                    {                                     
                        this.passwordBox.Password = m.Password;
                        this.passwordBox.SetSelection(m.Password.Length, 0);
                        this.passwordBox.Focus();
                    }
                    // When the placeholder is shown in the plain text box, the caret goes back to
                    // 0.
                    if (m.IsDisplayPasswordIcon==false && m.Password==m.defaultPassword)
                    {                                         
                        this.PasswordTextBox.CaretIndex = 0;                                             
                        this.PasswordTextBox.Focus();
                    }
                }));
            });
        }

        /// <summary>
        /// Focusing the box turns on error display and re-runs validation with true.
        /// </summary>
        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(true);
        }

        /// <summary>
        /// While the placeholder is shown, keyboard focus leaves the caret at 0 with nothing
        /// selected, so the tip cannot be partly edited.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsPasswordDefault())
            {
                PasswordTextBox.CaretIndex = 0;
                PasswordTextBox.Select(0, 0);
            }
        }
        
        /// <summary>
        /// Same caret pinning for mouse capture, which would otherwise place the caret where the
        /// user clicked.
        /// </summary>
        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsPasswordDefault())
            {
                PasswordTextBox.CaretIndex = 0;
                PasswordTextBox.Select(0, 0);
            }
        }

        /// <summary>
        /// The placeholder is stored in the view model's Password itself, so this compares it with
        /// the localized empty-tip resource.
        /// </summary>
        bool IsPasswordDefault()
        {
            return viewModel.Password == Properties.Resources.KEY_CHANGE_PASSWORD_EMPTY_TIP;
        }

        private void RegistPasswordTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(true);
        }

        private void PasswordChangeMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Validation is forced first. An invalid entry leaves the dialog open. A valid one stores
        /// Password and sets DialogResult to true before closing.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UpdatePasswordValid(false) may change IsShowPasswordValid, which is why the flag
                // is read again below instead of using an else branch.
                if (!MainViewModel.Instance.PasswordChangeViewModel.IsShowPasswordValid)
                {
                    MainViewModel.Instance.PasswordChangeViewModel.IsShowPasswordError = true;
                    MainViewModel.Instance.PasswordChangeViewModel.UpdatePasswordValid(false);
                }

                if (MainViewModel.Instance.PasswordChangeViewModel.IsShowPasswordValid )
                {                    
                    Password = viewModel.Password;
                    this.DialogResult = true;
                }
                else
                {
                    // Returning here skips Close, so the user can correct the password.
                    return;
                }
            }
            catch (Exception)
            {
                //ignore    
            }

            // This is also reached after a swallowed exception. If DialogResult was never set,
            // ShowDialog then returns false.
            this.Close();
        }

        /// <summary>
        /// 响应取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult on a modal window already ends ShowDialog with false. Close
            // follows it.
            this.DialogResult = false;
            this.Close();
        }
       
        /// <summary>
        /// 通过拖动鼠标移动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }        

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordTxt = ((System.Windows.Controls.PasswordBox) sender).Password;
            // Limits input to 20 characters. A 21-character entry is cut to its first 20, and the
            // trimmed value is read back from the box below.
            if (passwordTxt.Length > 20)
            {
                ((System.Windows.Controls.PasswordBox) sender).Password = passwordTxt.Substring(0, 20);
            }

            // Re-reads the box instead of using passwordTxt, so the view model gets the truncated
            // text.
            viewModel.Password = ((System.Windows.Controls.PasswordBox) sender).Password;
        }

        /// <summary>
        /// Enter re-runs validation with the current flag and shows any error. It is marked handled
        /// so the text box does not process it further.
        /// </summary>
        private void PasswordTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if( e.Key == Key.Return)
            {
                viewModel.UpdatePasswordValid(viewModel.IsShowPasswordValid);
                viewModel.IsShowPasswordError = true;
                e.Handled = true;
            }
            // With the placeholder shown, Left and Right are swallowed so the caret stays at 0.
            if (IsPasswordDefault())
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Blocks mouse-drag selection of the placeholder text.
        /// </summary>
        private void PasswordTextBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsPasswordDefault())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves focus to the plain text box and refreshes validation display.
        /// </summary>
        private void HiddenPasswordBtn_OnClick(object sender, RoutedEventArgs e)
        {
            this.PasswordTextBox.Focus();
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(true);
        }

        /// <summary>
        /// Focus goes to whichever box fits the current content: the text box while the placeholder
        /// is shown, otherwise the PasswordBox.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsPasswordDefault())
            {
                this.PasswordTextBox.Focus();
            }
            else
            {
                this.passwordBox.Focus();

            }
            viewModel.IsShowPasswordError = true;
            viewModel.UpdatePasswordValid(true);
        }

        
    }
}
