/*
 * View model for a registration form. It checks the name and password validity flags from its base
 * class, may ask for confirmation for some accounts, and then calls the main view model to
 * register. Two commands switch plain-text password display on and off. Two overrides publish this
 * instance and the password-icon state through the default weak-reference messenger.
 */
namespace NorviLio.View.Controls
{
    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using NorviLio.Enums;
    using NorviLio.Service;
    using NorviLio.ViewModel;

    public class UserInfoRegisterViewModel : UserInfoViewModel
    {
        public ICommand RegisterCommand { get; set; }
        public ICommand DisplayPasswordCommand { get; set; }
        public ICommand HidePasswordCommand { get; set; }

        public UserInfoRegisterViewModel() : base()
        {
            this.UserName = this.defaultName;
            this.Password = this.defaultPassword;

            this.IsDisplayPassword = false;
            // With default options, AsyncRelayCommand refuses a new run while the previous one is
            // still awaiting, so a second press during the confirmation dialog does nothing.
            this.RegisterCommand = new AsyncRelayCommand(async () => await this.Regiser());

            // 显示明文密码
            this.DisplayPasswordCommand = new RelayCommand(() =>
            {
                // Both commands set the icon flag and the display flag together so the two stay in
                // step.
                this.IsDisplayPasswordIcon = true;
                this.IsDisplayPassword = true;
            });

            // 隐藏明文密码
            this.HidePasswordCommand = new RelayCommand(() =>
            {
                this.IsDisplayPasswordIcon = false;
                this.IsDisplayPassword = false;
            });
        }

        private async Task Regiser()
        {
            // 验证用户名
            if (!this.IsShowUsernameValid)
            {
                this.IsShowUsernameError = true;
                this.UpdateUsernameValid(false);
            }

            // 验证密码
            if (!this.IsShowPasswordValid)
            {
                this.IsShowPasswordError = true;
                this.UpdatePasswordValid(false);
            }

            if (this.IsShowUsernameValid && this.IsShowPasswordValid)
            {
                bool? dialogRes = false;
                // The dialog appears only for an account that has not purchased, whose level is
                // not FREE, and for which the dialog is not yet flagged as shown; otherwise
                // dialogRes stays false.
                if (!MainViewModel.Instance.CurrentAccount.Purchased && MainViewModel.Instance.LevelType != UserLevelType.FREE && MainViewModel.Instance.IsShownRegisterFreeDeductDialog == false)
                {
                    var appDialogInfo = new AppDialogInfo
                    {
                        Title = Properties.Resources.KEY_REGISTER_CONFIRM_TITLE,
                        Message = Properties.Resources.KEY_REGISTER_CONFIRM_TIP,
                        LeftButton = Properties.Resources.KEY_COMMON_CANCEL,
                        RightButton = Properties.Resources.KEY_COMMON_OK,
                        MessageType = Converters.MessageType.None,
                        AppDialogName = "user-register-free-deduct",
                    };
                    bool res = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                    dialogRes = res;
                }

                // Registration runs when no dialog was shown or when the dialog returned false; a
                // true result skips it. Example: a purchased account skips the dialog and
                // registers at once.
                if (dialogRes == false)
                {
                    MainViewModel.Instance.ExecRegister(this.UserName, this.Password);
                }
            }
        }

        public override void SendChildMessage()
        {
            // Sent with the concrete type as the message type, so only recipients registered for
            // UserInfoRegisterViewModel receive it.
            WeakReferenceMessenger.Default.Send<UserInfoRegisterViewModel>(this);
        }

        public override void SendPasswordFocus()
        {
            WeakReferenceMessenger.Default.Send<RegisterPwdFocusMsg>(new RegisterPwdFocusMsg()
            {
                IsDisplay = this.IsDisplayPasswordIcon
            });
        }
    }
}
