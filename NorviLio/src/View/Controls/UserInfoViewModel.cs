/*
 * Base view model for a username and password input pair, with abstract hooks for derived classes.
 * The UserName and Password setters remove the localized placeholder text from typed input and put
 * it back when the field is emptied. They then restyle the field's brushes, error text and icon,
 * and recompute IsAccountPasswordValid. Both fields are valid when they have 6 to 20 ASCII letters
 * or digits. Derived classes supply SendChildMessage and SendPasswordFocus, which are called when
 * the password display state or display icon changes. ResetToDefault restores placeholders and
 * grey styling.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.Properties;

namespace NorviLio.View.Controls;

public abstract class UserInfoViewModel : ObservableObject
{
    /// <summary>
    /// Starts empty, not as the placeholder; the placeholder appears only after a setter sees an
    /// empty value or a Reset method runs.
    /// </summary>
    private string _password = string.Empty;

    /// <summary>
    /// The brushes stay null until UpdatePasswordValid or ResetPassword first assigns them.
    /// </summary>
    private SolidColorBrush _passwordBrush;

    private SolidColorBrush _passwordErrorBrush;

    private SolidColorBrush _passwordTextBrush;

    private string _passwordErrorText;

    private BitmapImage _passwordImage = new BitmapImage(new Uri("../Images/passwordIcon.png", UriKind.Relative));

    private string _username = string.Empty;

    /// <summary>
    /// Null until UpdateUsernameValid or ResetUsername first assigns them.
    /// </summary>
    private SolidColorBrush _usernameBrush;

    private SolidColorBrush _usernameErrorBrush;

    private string _usernameErrorText;

    private SolidColorBrush _usernameTextBrush;

    private BitmapImage _usernameImage = new BitmapImage(new Uri("../Images/accountIcon.png", UriKind.Relative));

    /// <summary>
    /// Backing field for IsAccountPasswordValid, recomputed at the end of every real UserName or
    /// Password change.
    /// </summary>
    private bool isAccountPasswordValid;

    private bool _isShowUsernameError;

    private bool _isShowPasswordError;

    private bool _isDisplayPassword;

    private bool _isDisplayPasswordIcon;

    /// <summary>
    /// Placeholder shown in an empty field; the setters strip it out of typed input and restore it
    /// when nothing remains.
    /// </summary>
    public string defaultName => Resources.KEY_LOGIN_USERNAME_INPUT;

    public string defaultPassword => Resources.KEY_PASSWORD_INPUT;

    public bool IsAccountPasswordValid
    {
        get
        {
            return isAccountPasswordValid;
        }
        set
        {
            SetProperty(ref isAccountPasswordValid, value, "IsAccountPasswordValid");
        }
    }

    public string UserName
    {
        get
        {
            return _username;
        }
        set
        {
            if (value != _username)
            {
                // Removes every occurrence of the placeholder, so typing "a" into a field showing
                // placeholder P yields "Pa", which is stored as "a".
                if (!string.IsNullOrEmpty(value) && value.Contains(defaultName))
                {
                    value = value.Replace(defaultName, "");
                }
                SetProperty(ref _username, value, "UserName");
                // Skipped only when the stored text is exactly the placeholder; then only the
                // validity flag below is refreshed.
                if (_username != defaultName)
                {
                    if (string.IsNullOrEmpty(_username))
                    {
                        // Clearing the field brings back the placeholder, styled as valid so an
                        // empty field never shows the red error brush.
                        SetProperty(ref _username, defaultName, "UserName");
                        UpdateUsernameValid(isValid: true);
                    }
                    else
                    {
                        // Once real text is entered the username error stays visible;
                        // UpdateUsernameValid decides whether it is red, e.g. "a" fails the
                        // 6-character minimum.
                        IsShowUsernameError = true;
                        UpdateUsernameValid(IsShowUsernameValid);
                    }
                }
                // Reads both fields, so a change to either one can flip the combined flag.
                IsAccountPasswordValid = JudgeAccountPwdValid();
            }
        }
    }

    public string Password
    {
        get
        {
            return _password;
        }
        set
        {
            if (value != _password)
            {
                // Same placeholder stripping as UserName, using the password placeholder.
                if (!string.IsNullOrEmpty(value) && value.Contains(defaultPassword))
                {
                    value = value.Replace(defaultPassword, "");
                }
                SetProperty(ref _password, value, "Password");
                if (_password != defaultPassword)
                {
                    if (string.IsNullOrEmpty(_password))
                    {
                        // When the password is emptied, the placeholder is put back, with valid
                        // styling and display forced on. Forcing display on lets the placeholder
                        // text be readable.
                        SetProperty(ref _password, defaultPassword, "Password");
                        UpdatePasswordValid(isValid: true);
                        IsDisplayPassword = true;
                        // Called here even though IsDisplayPassword may not have changed, so the
                        // derived class is notified on every clear.
                        SendChildMessage();
                    }
                    else
                    {
                        UpdatePasswordValid(IsShowPasswordValid);
                        // For real input, plain-text display follows the eye-icon state; unlike
                        // UserName, no error flag is set here.
                        IsDisplayPassword = IsDisplayPasswordIcon;
                    }
                }
                IsAccountPasswordValid = JudgeAccountPwdValid();
            }
        }
    }

    public bool IsShowUsernameValid
    {
        get
        {
            // Evaluated on each read, not cached.
            return JudgeInput(UserName);
        }
    }

    public bool IsShowPasswordValid
    {
        get
        {
            return JudgeInput(Password);
        }
    }

    public bool IsShowUsernameError
    {
        get
        {
            return _isShowUsernameError;
        }
        set
        {
            SetProperty(ref _isShowUsernameError, value, "IsShowUsernameError");
        }
    }

    public bool IsShowPasswordError
    {
        get
        {
            return _isShowPasswordError;
        }
        set
        {
            SetProperty(ref _isShowPasswordError, value, "IsShowPasswordError");
        }
    }

    public bool IsDisplayPassword
    {
        get
        {
            return _isDisplayPassword;
        }
        set
        {
            // Display cannot be turned off while the placeholder is stored: setting false with
            // Password equal to defaultPassword still yields true.
            bool display = value || _password == defaultPassword;
            if (display != _isDisplayPassword)
            {
                SetProperty(ref _isDisplayPassword, display, "IsDisplayPassword");
                // The derived class is notified only on a switch to hidden; switching to shown
                // raises just the property change.
                if (!_isDisplayPassword)
                {
                    SendChildMessage();
                }
            }
        }
    }

    public bool IsDisplayPasswordIcon
    {
        get
        {
            return _isDisplayPasswordIcon;
        }
        set
        {
            if (_isDisplayPasswordIcon != value)
            {
                SetProperty(ref _isDisplayPasswordIcon, value, "IsDisplayPasswordIcon");
                // SendPasswordFocus runs in a continuation after a 20 ms delay, after this setter
                // and its change notification have returned. It is scheduled by ContinueWith, not
                // by a dispatcher, so overrides should not assume the UI thread.
                Task.Delay(20).ContinueWith(delegate
                {
                    SendPasswordFocus();
                });
            }
        }
    }

    public string UsernameErrorText
    {
        get
        {
            return _usernameErrorText;
        }
        set
        {
            SetProperty(ref _usernameErrorText, value, "UsernameErrorText");
        }
    }

    public BitmapImage UsernameImage
    {
        get
        {
            return _usernameImage;
        }
        set
        {
            SetProperty(ref _usernameImage, value, "UsernameImage");
        }
    }

    public string PasswordErrorText
    {
        get
        {
            return _passwordErrorText;
        }
        set
        {
            SetProperty(ref _passwordErrorText, value, "PasswordErrorText");
        }
    }

    public BitmapImage PasswordImage
    {
        get
        {
            return _passwordImage;
        }
        set
        {
            SetProperty(ref _passwordImage, value, "PasswordImage");
        }
    }

    public SolidColorBrush UsernameBrush
    {
        get
        {
            return _usernameBrush;
        }
        set
        {
            SetProperty(ref _usernameBrush, value, "UsernameBrush");
        }
    }

    public SolidColorBrush UsernameTextBrush
    {
        get
        {
            return _usernameTextBrush;
        }
        set
        {
            SetProperty(ref _usernameTextBrush, value, "UsernameTextBrush");
        }
    }

    public SolidColorBrush UsernameErrorBrush
    {
        get
        {
            return _usernameErrorBrush;
        }
        set
        {
            SetProperty(ref _usernameErrorBrush, value, "UsernameErrorBrush");
        }
    }

    public SolidColorBrush PasswordBrush
    {
        get
        {
            return _passwordBrush;
        }
        set
        {
            SetProperty(ref _passwordBrush, value, "PasswordBrush");
        }
    }

    public SolidColorBrush PasswordTextBrush
    {
        get
        {
            return _passwordTextBrush;
        }
        set
        {
            SetProperty(ref _passwordTextBrush, value, "PasswordTextBrush");
        }
    }

    public SolidColorBrush PasswordErrorBrush
    {
        get
        {
            return _passwordErrorBrush;
        }
        set
        {
            SetProperty(ref _passwordErrorBrush, value, "PasswordErrorBrush");
        }
    }

    public abstract void SendChildMessage();

    public abstract void SendPasswordFocus();

    /// <summary>
    /// Applies the active style: accent border, normal text and blue icon. The error brush is
    /// accent when valid and red otherwise. The error text is always the length message; only its
    /// colour signals failure.
    /// </summary>
    public void UpdateUsernameValid(bool isValid)
    {
        UsernameBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1");
        UsernameTextBrush = System.Windows.Media.Brushes.Black;
        UsernameErrorBrush = (isValid ? ((SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1")) : System.Windows.Media.Brushes.Red);
        UsernameErrorText = Resources.KEY_USERNAME_LENGTH_NOT_CORRECT;
        // Placeholder text is drawn grey so it reads as a hint.
        if (UserName == defaultName)
        {
            UsernameTextBrush = System.Windows.Media.Brushes.Gray;
        }
        UsernameImage = new BitmapImage(new Uri("../Images/accountIcon_blue.png", UriKind.Relative));
    }

    /// <summary>
    /// Applies the inactive grey style. When resetName is true, the placeholder is written straight
    /// to the field. Going through UserName would strip the placeholder to "", then restore it with
    /// the active style and blue icon.
    /// </summary>
    public void ResetUsername(bool resetName)
    {
        UsernameBrush = GetGrey();
        UsernameTextBrush = System.Windows.Media.Brushes.Black;
        UsernameErrorText = Resources.KEY_USERNAME_LENGTH_NOT_CORRECT;
        if (resetName)
        {
            _username = defaultName;
            // Raised by hand because the backing field bypasses SetProperty.
            OnPropertyChanged("UserName");
            UsernameTextBrush = System.Windows.Media.Brushes.Gray;
        }
        ResetUsernameImage();
    }

    public void ResetUsernameImage()
    {
        UsernameImage = new BitmapImage(new Uri("../Images/accountIcon.png", UriKind.Relative));
    }

    public void UpdatePasswordValid(bool isValid)
    {
        PasswordBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1");
        PasswordTextBrush = System.Windows.Media.Brushes.Black;
        PasswordErrorBrush = (isValid ? ((SolidColorBrush)new BrushConverter().ConvertFromString("#1064D1")) : System.Windows.Media.Brushes.Red);
        PasswordErrorText = Resources.KEY_PASSWORD_LENGTH_NOT_CORRECT;
        if (Password == defaultPassword)
        {
            PasswordTextBrush = System.Windows.Media.Brushes.Gray;
        }
        PasswordImage = new BitmapImage(new Uri("../Images/passwordIcon_blue.png", UriKind.Relative));
    }

    /// <summary>
    /// Password counterpart of ResetUsername. It also writes the field directly and does not
    /// recompute IsAccountPasswordValid.
    /// </summary>
    public void ResetPassword(bool reset)
    {
        PasswordBrush = GetGrey();
        PasswordTextBrush = System.Windows.Media.Brushes.Black;
        PasswordErrorText = Resources.KEY_PASSWORD_LENGTH_NOT_CORRECT;
        if (reset)
        {
            _password = defaultPassword;
            OnPropertyChanged("Password");
            PasswordTextBrush = System.Windows.Media.Brushes.Gray;
        }
        ResetPasswordImage();
    }

    public void ResetPasswordImage()
    {
        PasswordImage = new BitmapImage(new Uri("../Images/passwordIcon.png", UriKind.Relative));
    }

    private bool JudgeInput(string input)
    {
        // Example: "abc123" matches; "abc12" (5 chars) and "abc_123" (underscore) do not. A
        // placeholder matches only if it meets the same pattern.
        return new Regex("^[A-Za-z0-9]{6,20}$").IsMatch(input);
    }

    public SolidColorBrush GetGrey()
    {
        // A new brush is built on each call, so callers may compare brushes by colour, not by
        // reference.
        return (SolidColorBrush)new BrushConverter().ConvertFromString("#b0b0b0");
    }

    private bool JudgeAccountPwdValid()
    {
        // Both fields must match the pattern.
        return IsShowUsernameValid && IsShowPasswordValid;
    }

    /// <summary>
    /// Plain flag with no change notification; only ResetToDefault writes it in this class.
    /// </summary>
    public bool IsSwitchPasswordDisplay { get; set; }

    public void ResetToDefault()
    {
        // Broadcasts the string "Reset" to any recipients registered for string messages before
        // local state is reset.
        WeakReferenceMessenger.Default.Send<string>("Reset");
        ResetPassword(true);
        ResetUsername(true);
        // Because ResetPassword(true) has just stored the placeholder, the IsDisplayPassword
        // setter turns this false into true. No SendChildMessage follows.
        IsDisplayPassword = false;
        // If the icon was on, this schedules the delayed SendPasswordFocus call.
        IsDisplayPasswordIcon = false;
        IsShowPasswordError = false;
        IsShowUsernameError = false;
        IsSwitchPasswordDisplay = false;
        // Clears keyboard focus in the WPF application.
        Keyboard.ClearFocus();
    }
}
