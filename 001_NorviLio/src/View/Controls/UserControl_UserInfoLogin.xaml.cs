using System;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.ViewModel;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// The login panel over MainViewModel.UserInfoLoginViewModel. While the password is shown, or holds
    /// its placeholder, the plain text box covers the PasswordBox.
    /// </summary>
    public partial class UserControl_UserInfoLogin : UserControl
    {
        private UserInfoLoginViewModel viewModel => MainViewModel.Instance.UserInfoLoginViewModel;

        public UserControl_UserInfoLogin()
        {
            InitializeComponent();
            // Sent when the password goes masked: the PasswordBox takes the text typed in the plain box.
            WeakReferenceMessenger.Default.Register<UserInfoLoginViewModel>(this, (r, m) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (passwordBox.Password != m.Password)
                {
                    passwordBox.Password = m.Password;
                    passwordBox.SetSelection(m.Password.Length, 0);
                    passwordBox.Focus();
                }
            })));
            // Sent from a pool thread after the show/hide switch: the caret goes into the box now shown.
            WeakReferenceMessenger.Default.Register<LoginPwdFocusMsg>(this, (r, m) => Dispatcher.Invoke(() =>
            {
                if (m.IsDisplay)
                {
                    PasswordTextBox.CaretIndex = PasswordTextBox.Text.Length;
                    PasswordTextBox.Focus();
                }
                else
                {
                    passwordBox.SetSelection(passwordBox.Password.Length, 0);
                    passwordBox.Focus();
                }
            }));
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Password = passwordBox.Password;
        }

        private void ButtonSwitchPasswordDisplay_Click(object sender, RoutedEventArgs e)
        {
            (viewModel.IsDisplayPasswordIcon ? viewModel.HidePasswordCommand : viewModel.DisplayPasswordCommand).Execute(null);
        }

        private void BackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.AuthGuide;
        }

        private void ButtonGoRegister_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.Register;
        }
    }
}
