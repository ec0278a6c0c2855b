using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.Properties;
using NorviLio.View.MessageBox;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// State of the new-password field of the change-password dialog. As in the other password forms,
    /// an empty field holds the placeholder (KEY_CHANGE_PASSWORD_EMPTY_TIP) as its text.
    /// </summary>
    public class PasswordChangeViewModel : ObservableObject
    {
        private string _password = string.Empty;
        private bool _isShowPasswordError;
        private bool _isDisplayPassword;
        private bool _isDisplayPasswordIcon;
        private SolidColorBrush _passwordErrorBrush;

        public string defaultPassword => Resources.KEY_CHANGE_PASSWORD_EMPTY_TIP;

        public string Password
        {
            get => _password;
            set
            {
                if (value != _password)
                {
                    // Text typed beside the placeholder loses the placeholder; an emptied field gets it
                    // back, shown as plain text, and the view copies it into its PasswordBox.
                    if (!string.IsNullOrEmpty(value) && value.Contains(defaultPassword))
                    {
                        value = value.Replace(defaultPassword, "");
                    }
                    SetProperty(ref _password, value);
                    if (_password != defaultPassword)
                    {
                        if (string.IsNullOrEmpty(_password))
                        {
                            SetProperty(ref _password, defaultPassword);
                            UpdatePasswordValid(true);
                            IsDisplayPassword = true;
                            WeakReferenceMessenger.Default.Send(this);
                        }
                        else
                        {
                            UpdatePasswordValid(IsShowPasswordValid);
                            IsDisplayPassword = IsDisplayPasswordIcon;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 6 to 20 ASCII letters or digits, the rule of the other password fields.
        /// </summary>
        public bool IsShowPasswordValid => new Regex("^[A-Za-z0-9]{6,20}$").IsMatch(Password);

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
                // The placeholder is always shown as plain text.
                var display = value || _password == defaultPassword;
                if (SetProperty(ref _isDisplayPassword, display) && !display)
                {
                    WeakReferenceMessenger.Default.Send(this);
                }
            }
        }

        public bool IsDisplayPasswordIcon
        {
            get => _isDisplayPasswordIcon;
            set
            {
                if (SetProperty(ref _isDisplayPasswordIcon, value))
                {
                    // Sent from a pool thread once the view has switched boxes; the dialog moves the
                    // caret into the box now shown.
                    Task.Delay(20).ContinueWith(x => WeakReferenceMessenger.Default.Send(new PwdChangePwdFocusMsg { IsDisplay = IsDisplayPasswordIcon }));
                }
            }
        }

        public SolidColorBrush PasswordErrorBrush
        {
            get => _passwordErrorBrush;
            set => SetProperty(ref _passwordErrorBrush, value);
        }

        public ICommand DisplayPasswordCommand { get; }

        public ICommand HidePasswordCommand { get; }

        public PasswordChangeViewModel()
        {
            Password = defaultPassword;
            DisplayPasswordCommand = new RelayCommand(() =>
            {
                IsDisplayPasswordIcon = true;
                IsDisplayPassword = true;
            });
            HidePasswordCommand = new RelayCommand(() =>
            {
                IsDisplayPasswordIcon = false;
                IsDisplayPassword = false;
            });
        }

        /// <summary>
        /// The hint is blue when isValid, else red.
        /// </summary>
        public void UpdatePasswordValid(bool isValid)
        {
            PasswordErrorBrush = isValid ? (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1") : Brushes.Red;
        }

        /// <summary>
        /// With reset true the field goes back to the placeholder, hidden; the hint goes away.
        /// </summary>
        public void ResetPassword(bool reset)
        {
            if (reset)
            {
                Password = defaultPassword;
                IsDisplayPasswordIcon = false;
            }
            IsShowPasswordError = false;
        }
    }
}
