/*
 * Backs a login form: the constructor sets starting credentials and builds three commands, one
 * running an async login flow and two toggling password visibility by setting the icon flag and
 * the display flag together. Login forces validation errors to show for any field not yet valid.
 * Only when both fields are valid does it copy the credentials to the shared MainViewModel
 * instance, possibly queue a confirmation dialog for accounts that are neither purchased nor
 * premium, and then call ExecLogin depending on the outcome. Two overrides publish messages
 * through the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.Enums;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.ViewModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace NorviLio.View.Controls
{
    public class UserInfoLoginViewModel : UserInfoViewModel
    {
        #region login

        public ICommand LoginCommand { get; set; }

        public ICommand DisplayPasswordCommand { get; set; }

        public ICommand HidePasswordCommand { get; set; }

        /// <summary>
        /// Starts from the defaultName and defaultPassword values, with the password hidden.
        /// </summary>
        public UserInfoLoginViewModel()
        {
            UserName = defaultName;
            Password = defaultPassword;
            IsDisplayPassword = false;

            // 登录
            LoginCommand = new AsyncRelayCommand(Login);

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

        private async Task Login()
        {
            if (!IsShowUsernameValid)
            {
                // 编辑完账号密码立马登录的bug
                IsShowUsernameError = true;
                UpdateUsernameValid(false);
            }

            if (!IsShowPasswordValid)
            {
                // 编辑完账号密码立马登录的bug
                IsShowPasswordError = true;
                UpdatePasswordValid(false);
            }

            // Validity is read again here, after the update calls above, so the forced validation
            // can change the outcome.
            if (IsShowUsernameValid && IsShowPasswordValid)
            {
                MainViewModel.Instance.UserLoginUserName = UserName;
                MainViewModel.Instance.UserLoginPassword = Password;

                // Starts false so that when no dialog is needed, the check below still runs
                // ExecLogin.
                bool? isContinueLogin = false;
                if (!MainViewModel.Instance.CurrentAccount.Purchased && MainViewModel.Instance.LevelType != UserLevelType.Premium && !MainViewModel.Instance.IsShownLoginFreeDeductDialog)
                {
                    AppDialogInfo appDialogInfo = new AppDialogInfo
                    {
                        Title = Resources.KEY_LOGIN_CONFIRM_TITLE,
                        Message = Resources.KEY_LOGIN_CONFIRM_TIP,
                        LeftButton = Resources.KEY_COMMON_CANCEL,
                        RightButton = Resources.KEY_COMMON_OK,
                        MessageType = Converters.MessageType.None,
                        AppDialogName = "user-login-free-deduct"
                    };
                    isContinueLogin = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                }

                // Only a false result continues; a true or null dialog result ends the method
                // without logging in.
                if (isContinueLogin == false)
                {
                    MainViewModel.Instance.ExecLogin(UserName, Password, false);
                }
            }
        }

        public override void SendChildMessage()
        {
            // Sends this view model instance itself as the message.
            WeakReferenceMessenger.Default.Send(this);
        }

        public override void SendPasswordFocus()
        {
            // Carries the current icon state so the receiver knows whether the password is shown.
            WeakReferenceMessenger.Default.Send(new LoginPwdFocusMsg { IsDisplay = IsDisplayPasswordIcon });
        }

        #endregion
    }
}
