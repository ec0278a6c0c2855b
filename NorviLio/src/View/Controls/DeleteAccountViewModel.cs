/*
 * Holds the state of an account-deletion password form: the account, a password that falls back to
 * a placeholder text from resources whenever it is empty, a check that allows 6 to 20 letters or
 * digits, and the brushes and icon that style the input. The Password setter, IsDisplayPassword
 * and IsDisplayPasswordIcon publish changes through WeakReferenceMessenger, so the view can copy
 * the password into its masked box and move focus. The view in turn writes typed text back into
 * Password. The reset methods put back the placeholder and neutral styling.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorviLio.Properties;
using NorviLio.ViewModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;

namespace NorviLio.View.Controls
{
    public class DeleteAccountViewModel : ObservableObject
    {
        #region field and property

        private string _account;

        /// <summary>
        /// Mirrors IsShowPasswordValid and is refreshed at the end of every password change.
        /// </summary>
        private bool isAccountPasswordValid;
        /// <summary>
        /// Controls whether the error is shown; the error brush colour is set separately by
        /// UpdatePasswordValid.
        /// </summary>
        private bool _isShowPasswordError;

        /// <summary>
        /// Forced to true whenever the password equals the placeholder (see the setter).
        /// </summary>
        private bool _isDisplayPassword;

        /// <summary>
        /// Toggled by the show and hide commands; each change sends a delayed focus message to the
        /// view.
        /// </summary>
        private bool _isDisplayPasswordIcon;

        private SolidColorBrush _passwordBrush;

        private SolidColorBrush _passwordTextBrush;
        private SolidColorBrush _passwordErrorBrush;

        /// <summary>
        /// Placeholder text. The password holds exactly this value while nothing has been typed,
        /// and the view compares against the same resource.
        /// </summary>
        public string defaultPassword => Resources.KEY_PASSWORD_INPUT;


        /// <summary>
        /// When true, Confirm_Click in the view skips the confirmation dialog and deletes at once.
        /// </summary>
        public bool IsShownCofirmDialog { get; set; }

        public string Account
        {
            get => _account;
            set => SetProperty(ref _account, value);
        }

        private string _password = string.Empty;

        public string Password
        {
            get => _password;
            set
            {
                if (value != _password)
                {
                    // Placeholder text that the user types into is stripped. With the caret held
                    // at 0, typing x gives x followed by the placeholder, and Replace leaves x.
                    // Assigning the placeholder itself yields an empty string here, which is
                    // handled below.
                    if (!string.IsNullOrEmpty(value) && value.Contains(defaultPassword))
                    {
                        value = value.Replace(defaultPassword, "");
                    }

                    SetProperty(ref _password, value);
                    if (_password != defaultPassword)
                    {
                        // An emptied input falls back to the placeholder with non-error styling
                        // and forces the plain-text display on. The model is then sent so the view
                        // copies the placeholder into its masked box.
                        if (string.IsNullOrEmpty(_password))
                        {
                            SetProperty(ref _password, defaultPassword);
                            UpdatePasswordValid(true);
                            this.IsDisplayPassword = true;
                            WeakReferenceMessenger.Default.Send(this);
                        }
                        else
                        {
                            // Otherwise the styling follows the real validity, and the display
                            // follows the eye-icon state.
                            UpdatePasswordValid(IsShowPasswordValid);
                            IsDisplayPassword = IsDisplayPasswordIcon;
                        }
                    }
                    this.IsAccountPasswordValid = this.IsShowPasswordValid;
                }
            }
        }
        /// <summary>
        /// Recomputed from the current Password on every read.
        /// </summary>
        public bool IsShowPasswordValid => JudgeInput(Password);

        public bool IsAccountPasswordValid
        {
            get => isAccountPasswordValid;
            set => SetProperty(ref isAccountPasswordValid, value);
        }

        public bool IsShowPasswordError
        {
            get => _isShowPasswordError;
            set => SetProperty(ref _isShowPasswordError, value);
        }

        public bool IsDisplayPassword
        {
            get => _isDisplayPassword;
            set
            {
                // A request to hide is ignored while the placeholder is the password, so the
                // placeholder is always shown as plain text.
                var display = value || _password == this.defaultPassword;
                if (display != _isDisplayPassword)
                {
                    SetProperty(ref _isDisplayPassword, display);
                    if (_isDisplayPassword == false)
                    {
                        // Hiding sends the model so the view refills the masked box with the
                        // current password.
                        WeakReferenceMessenger.Default.Send(this);
                    }
                }
            }
        }
        public bool IsDisplayPasswordIcon
        {
            get => _isDisplayPasswordIcon;
            set
            {
                if (_isDisplayPasswordIcon != value)
                {
                    SetProperty(ref _isDisplayPasswordIcon, value);

                    // The message is sent from a continuation after a 20 ms delay, and the view
                    // marshals it to the UI thread. It carries the icon state read when the delay
                    // ends, not the value set here.
                    Task.Delay(20)
                        .ContinueWith(x => WeakReferenceMessenger.Default.Send(new LoginPwdFocusMsg
                        {
                            IsDisplay = IsDisplayPasswordIcon
                        }));
                }
            }
        }
        public SolidColorBrush PasswordBrush
        {
            get => _passwordBrush;
            set => SetProperty(ref _passwordBrush, value);
        }
        public SolidColorBrush PasswordTextBrush
        {
            get => _passwordTextBrush;
            set => SetProperty(ref _passwordTextBrush, value);
        }
        public SolidColorBrush PasswordErrorBrush
        {
            get => _passwordErrorBrush;
            set => SetProperty(ref _passwordErrorBrush, value);
        }

        /// <summary>
        /// Starts with the grey icon. UpdatePasswordValid switches to the blue icon, and
        /// ResetPassword and the view's lost-focus handler switch it back.
        /// </summary>
        private BitmapImage _passwordImage = new BitmapImage(new Uri("../Images/passwordIcon.png", UriKind.Relative));
        public BitmapImage PasswordImage
        {
            get => _passwordImage;
            set => SetProperty(ref _passwordImage, value);
        }

        public ICommand DisplayPasswordCommand { get; set; }
        public ICommand HidePasswordCommand { get; set; }

        #endregion

        public DeleteAccountViewModel()
        {

            // This goes through the setter: the placeholder is stripped to empty and then
            // restored, which applies the initial styling, forces the plain-text display and sends
            // the model. Because of this, the next line leaves IsDisplayPassword true.
            this.Password = defaultPassword;
            this.IsDisplayPassword = false;

            DisplayPasswordCommand = new RelayCommand(() =>
            {
                this.IsDisplayPasswordIcon = true;
                this.IsDisplayPassword = true;
            });
            HidePasswordCommand = new RelayCommand(() =>
            {
                this.IsDisplayPasswordIcon = false;
                this.IsDisplayPassword = false;
            });

        }


        #region Method

        /// <summary>
        /// Applies focused styling: a blue border, black text (grey for the placeholder) and the
        /// blue icon. isValid only chooses the error brush, blue when true and red when false.
        /// Whether the error is visible depends on IsShowPasswordError.
        /// </summary>
        public void UpdatePasswordValid(bool isValid)
        {
            PasswordBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1");
            PasswordTextBrush = Brushes.Black;

            PasswordErrorBrush = isValid ? (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1") : Brushes.Red;
            if (Password == defaultPassword)
            {
                PasswordTextBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
            }
            PasswordImage = new BitmapImage(new Uri("../Images/passwordIcon_blue.png", UriKind.Relative));


        }

        public void ResetPassword(bool reset)
        {
            // If the password is not already the placeholder, assigning it below runs
            // UpdatePasswordValid through the setter, which turns this border blue. The text brush
            // and icon are set again after that.
            PasswordBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFABAdB3");
            PasswordTextBrush = Brushes.Black;
            if (reset)
            {
                this.Password = defaultPassword;
                this.PasswordTextBrush = Brushes.Gray;
                this.IsDisplayPassword = true;
                this.IsDisplayPasswordIcon = false;
            }
            IsShowPasswordError = false;


            PasswordImage = new BitmapImage(new Uri("../Images/passwordIcon.png", UriKind.Relative));
        }

        private bool JudgeInput(string input)
        {
            // The whole string must be 6 to 20 ASCII letters or digits: abc123 passes, while abc12
            // (five characters) and abc-123 fail.
            return new Regex("^[A-Za-z0-9]{6,20}$").IsMatch(input);
        }

        /// <summary>
        /// 重置为默认状态
        /// </summary>
        public void ResetToDefault()
        {
            // The view focuses its plain-text box when it receives this string message.
            WeakReferenceMessenger.Default.Send("Reset");
            ResetPassword(true);
            // This stays true because the placeholder is now the password.
            this.IsDisplayPassword = false;
            this.IsDisplayPasswordIcon = false;
            // The error display is turned on, but UpdatePasswordValid(true) below keeps the error
            // brush blue.
            this.IsShowPasswordError = true;
            UpdatePasswordValid(true);
        }
        #endregion


    }
}
