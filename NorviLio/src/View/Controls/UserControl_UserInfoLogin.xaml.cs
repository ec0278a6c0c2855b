using System;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using NorviLio.ViewModel;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// The login panel over MainViewModel.UserInfoLoginViewModel. While the password holds its
    /// placeholder, the plain text box covers the PasswordBox.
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
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Password = passwordBox.Password;
        }

        private void BackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.AuthGuide;
        }
    }
}
