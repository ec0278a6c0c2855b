using System.Windows;
using System.Windows.Controls;
using NorviLio.ViewModel;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// The account tab before a log in: the way to the login and register panels.
    /// </summary>
    public partial class UserControl_UserInfoAuthGuide : UserControl
    {
        public UserControl_UserInfoAuthGuide()
        {
            InitializeComponent();
        }

        private void ButtonGoLogin_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.Login;
        }

        private void ButtonGoRegister_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.Register;
        }
    }
}
