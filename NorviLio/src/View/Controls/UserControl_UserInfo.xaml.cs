using System.Windows;
using System.Windows.Controls;
using NorviLio.ViewModel;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// The logged-in account (DataContext MainViewModel): its devices, each other one removable, and the
    /// way to the account settings.
    /// </summary>
    public partial class UserControl_UserInfo : UserControl
    {
        public UserControl_UserInfo()
        {
            InitializeComponent();
        }

        private async void ButtonRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            await MainViewModel.Instance.ExecRemoveDevice(((Button)sender).Tag.ToString());
        }

        private void ButtonAccountSetting_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.CurrentUserInfoShowType = MainViewModel.UserInfoShowType.AccountSetting;
        }
    }
}
