using System.Threading;
using System.Windows;
using NorviLio.Model;
using NorviLio.Service;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// Offers an update and shows VersionUpgradeViewModel's download and install. The right button
    /// closes it with false; a successful install restarts the app.
    /// </summary>
    public partial class VersionUpgradeMessageBox : Window
    {
        private CancellationTokenSource _cts;

        private VersionUpgradeViewModel ViewModel => VersionUpgradeViewModel.Instance;

        public VersionUpgradeMessageBox(string title, string message, string upgradeUrl, string leftButton, string rightButton, bool isForceUpgrade)
        {
            InitializeComponent();
            // The main window becomes the owner only once it is shown. Before that, the dialog
            // keeps the default startup location.
            if (MainViewModel.Instance.HasWindowShown())
            {
                Owner = MainViewModel.Instance.CurrentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // The view model is a shared singleton, so these assignments overwrite whatever an
            // earlier dialog set.
            ViewModel.Title = title;
            ViewModel.Message = message;
            ViewModel.Url = upgradeUrl;
            ViewModel.Button1 = leftButton;
            ViewModel.Button2 = rightButton;
            ViewModel.IsForceUpgrade = isForceUpgrade;
            // While a download or install is still running, the existing status is kept. Reopening
            // the box then shows that progress instead of going back to the offer.
            if (!ViewModel.IsUpgrading)
            {
                ViewModel.VersionUpgradeStatus = VersionUpgradeViewModel.UpgradeStatus.WaitingUpgrade;
            }
            DataContext = ViewModel;
        }

        /// <summary>
        /// Offers the update the server or the SDK announced (Body_of_upgrade_API from /app/upgrade).
        /// Unless isShowAlways, a version already offered since the main window opened is not
        /// offered again.
        /// </summary>
        public static void ShowUpgradeDialog(Body_of_upgrade_API upgrade, bool isShowAlways)
        {
            ShowUpgradeDialog(upgrade.Version, upgrade.Title, upgrade.Desc, upgrade.Url, isShowAlways);
        }

        /// <summary>
        /// Offers the update the SDK reports with a connection result.
        /// </summary>
        public static void ShowUpgradeDialog(OnDealExtendResultUpgrade upgrade, bool isShowAlways)
        {
            ShowUpgradeDialog(upgrade.Version, null, null, upgrade.Url, isShowAlways);
        }

        private static void ShowUpgradeDialog(string version, string title, string desc, string url, bool isShowAlways)
        {
            // Without a URL there is nothing to download, so no dialog is queued.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // The version is recorded before the dialog is queued. A repeat call for the same
            // version therefore returns here even while the first dialog is still waiting. This
            // same value is later written to the registry as DisplayVersion.
            if (!isShowAlways && VersionUpgradeViewModel.Instance.RecommendedUpgradeCacheVersion == version)
            {
                return;
            }
            VersionUpgradeViewModel.Instance.RecommendedUpgradeCacheVersion = version;
            // The dialog is queued and its result is discarded; this method does not wait for it.
            _ = MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo
            {
                Title = string.IsNullOrEmpty(title) ? NorviLio.Properties.Resources.KEY_TIPS : title,
                Message = string.IsNullOrEmpty(desc) ? version : desc,
                UpgradeUrl = url,
                LeftButton = NorviLio.Properties.Resources.KEY_COMMON_OK,
                RightButton = NorviLio.Properties.Resources.KEY_TRY_IT_LATER,
                AppDialogType = AppDialogType.VersionUpgrade,
            });
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // Each click gets a new token source. On the Win8-or-higher path the view model
            // disposes it when the run ends.
            _cts = new CancellationTokenSource();
            ViewModel.DoAppUpgradeAsync(_cts);
        }

        private void CancelDownload_Click(object sender, RoutedEventArgs e)
        {
            // _cts is null until Upgrade has been clicked once.
            _cts?.Cancel();
        }

        private void DownloadPackage_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.OpenURL(ViewModel.Url, false);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
