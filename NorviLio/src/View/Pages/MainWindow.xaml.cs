/*
 * Code-behind for the main window, which binds to the shared MainViewModel singleton and passes
 * its button clicks, drag and message events to that view model. StateToRecover picks between a
 * narrow normal layout and a wide layout, which UpdateWindowSize applies, while a real WPF
 * maximize is undone in the state handler. On load the window registers itself as CurrentWindow,
 * runs first-load work guarded by MainWindowEverLoaded, and shows any queued notifier messages. On
 * close it stops engagement timing and clears CurrentWindow only if that still refers to this
 * window.
 */
using NorviLio.Logging;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.ViewModel;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Net.Http;
using Utils;
using Newtonsoft.Json.Linq;
using NorviLio.Enums;
using NorviLio.Service;
using NorviLio.View.Converters;
using static NorviLio.ViewModel.MainViewModel;
using System.Windows.Controls;

namespace NorviLio.View.Pages
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainViewModel mainViewModel;
        public MainWindow()
        {
            InitializeComponent();

            InitWindow();
            VersionUpgradeViewModel.Instance.RecommendedUpgradeCacheVersion = null;
        }

        private void InitWindow()
        {
            mainViewModel = MainViewModel.Instance;
            DataContext = mainViewModel;

            // Runs before the window is shown, when Left is still NaN, so the position shift
            // inside is skipped and only the size is set.
            UpdateWindowSize(mainViewModel.StateToRecover);
            Loaded += MainWindow_Loaded;
            StateChanged += MainWindow_StateChanged;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            MainViewModel.Instance.DialogDisplayService.ClearApiDialogNameList();
            MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();
            // Stops the engagement timer that MainWindow_Loaded starts and reports leaving the
            // page, pairing with the ENTER_MAIN_PAGE event sent there.
            MainViewModel.Instance.AppEngagementTime.Stop();
            GA4Service.TraceScreenEvent("background");
            GA4Service.HandleEvent(PelvaNia.GA4Analytics.GA4HandleEvent.LEAVE_MAIN_PAGE);

            // Another window, such as a StartWindow, may already have registered itself, so the
            // reference is cleared only when it still points here.
            if (mainViewModel.CurrentWindow == this)
                mainViewModel.CurrentWindow = null;
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            MainViewModel.Instance.DialogDisplayService.ClearApiDialogNameList();
            MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();
            // A native maximize, such as a title-bar double-click, is turned back into Normal;
            // assigning WindowState raises StateChanged again, so this handler then runs a second
            // time with Normal.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            if (WindowState != WindowState.Minimized)
            {
                // Device info is refetched only if the last refresh is more than 60 seconds old:
                // with a timestamp of 1000, a restore at 1061 refetches but one at 1060 does not.
                if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - MainViewModel.Instance.RefershDeviceInfoDataTimestamp > 60)
                {
                    MainViewModel.Instance.GetDeviceInfo(false);
                }
                MainViewModel.Instance.SendDeviceAttribute();
            }
            MainViewModel.Instance.UpdateCurrentConnectCountry();
        }

        //窗口加载成功之后的调用的函数
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mainViewModel.CurrentWindow = this;

            // WindowLoadedAPIAction is skipped only when cached data says the VPN is connected
            // while the view model still reports Disconnected.
            if (!(DLLCacheData.Instance.IsVPNConnected && mainViewModel.CurrentVPNStatus == VPNStatus.Disconnected))
                mainViewModel.WindowLoadedAPIAction(mainViewModel.MainWindowEverLoaded);


            mainViewModel.CheckConnectedStatus();
            // A URL scheme command that arrived before this window existed is kept until
            // consumption returns true, so a false result or an exception leaves it for the next
            // Loaded.
            if (!string.IsNullOrEmpty(mainViewModel.NotConsumeUrlSchemeCommand))
            {
                try
                {
                    if (await mainViewModel.ConsumeUrlSchemeAsync(mainViewModel.NotConsumeUrlSchemeCommand))
                    {
                        mainViewModel.NotConsumeUrlSchemeCommand = null;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("MainWindow_Loaded NotConsumeUrlSchemeCommand"), ex);
                }
            }

            // MainWindowEverLoaded is set at the end of this handler, so later main windows skip
            // this block and WindowLoadedAPIAction gets true.
            if (!mainViewModel.MainWindowEverLoaded)
            {
                mainViewModel.AutoUploadLog(AutoLogTypes.AnalyzeLog);
                mainViewModel.AppSettingViewModel.ResetValues();
                // The delay is awaited, so the engagement timer and page events below start only
                // after EnvCheck's continuation has finished.
                await Task.Delay(300).ContinueWith((a) =>
                {
                    mainViewModel.EnvCheck();
                });
            }

            MainViewModel.Instance.AppEngagementTime.Start();
            GA4Service.HandleEvent(PelvaNia.GA4Analytics.GA4HandleEvent.ENTER_MAIN_PAGE);
            MainViewModel.Instance.TracePageEvent(MainViewModel.Instance.MainWindowTabSelectedIndex);
            mainViewModel.MainWindowEverLoaded = true;

            string message;
            // Messages queued while no main window was shown are displayed now, in the order they
            // were queued.
            while (mainViewModel.NotifierHelperMsg.TryDequeue(out message))
            {
                NotifierHelper.ShowInformation(message, 3, "");
            }
        }

        private void MainButton_OnMainButtonClick(object sender, EventArgs e)
        {
            // The button follows the connection state rather than its own toggle state, so a start
            // that failed is started again by the next click.
            if (mainViewModel.CurrentVPNStatus == VPNStatus.Disconnected)
            {
                mainViewModel.ExecStartVPN(StartVPNTypes.StartByButton);
            }
            else
            {
                mainViewModel.ExecStopVPNAsync(StartVPNTypes.StartByButton);
            }
        }

        private void BannerImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mainViewModel.ShowBannerWebPage();
        }

        /// <summary>
        /// The menu button opens its context menu itself, so a left click shows it.
        /// </summary>
        private void ButtonMenu_Click(object sender, RoutedEventArgs e)
        {
            (sender as Controls.MainMenuButton).ContextMenu.IsOpen = true;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // The background-running toast appears once per IsShownBackgroundNotify; the flag is
            // set even if the toast throws, so a failed toast is not tried again.
            if (!mainViewModel.IsShownBackgroundNotify)
            {
                try
                {
                    // The logo is given as a file URI built from the application base directory.
                    String iconPathName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Image/icon.ico");
                    ToastContentBuilder toastBuilder = new ToastContentBuilder();
                    toastBuilder.AddText(Properties.Resources.BACKGROUND_WORKING_TITLE)
                        .SetToastDuration(ToastDuration.Short)
                        .AddText(Properties.Resources.BACKGROUND_WORKING_CONTENT)
                        .AddAppLogoOverride(new Uri("file:///" + iconPathName))
                        .Show();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.WARN, string.Format("ToastContentBuilder Exception:{0}", ex));
                }
                mainViewModel.IsShownBackgroundNotify = true;
            }
            Close();
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            // These buttons only change StateToRecover; WindowState and the size are not touched
            // here.
            mainViewModel.StateToRecover = WindowState.Maximized;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.StateToRecover = WindowState.Normal;
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Message_Expanded(object sender, RoutedEventArgs e)
        {
            // The expanded element's DataContext must be a MessageNode, or the cast throws.
            mainViewModel.ReadMessage((MessageNode)((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// The urgent message's "show detail" link opens the message center as the menu's item does.
        /// </summary>
        private void UrgencyMessageDetail_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.StateToRecover = WindowState.Maximized;
            mainViewModel.MainWindowTabSelectedIndex = (int)SideMenuConverter.SideMenuButtonType.Message;
        }

        /// <summary>
        /// Normal is 358×608 and Maximized 808×608, both scaled by SizeConversionRate, with Left
        /// moved so the right edge stays put. With rate 1, Left 500 and ActualWidth 808, Normal
        /// gives Left 950 and the right edge stays at 1308; going back from width 358 gives
        /// 950−(808−358)=500. Other states change nothing.
        /// </summary>
        public void UpdateWindowSize(WindowState windowState)
        {
            if (windowState == WindowState.Normal) //窗口大小的改变
            {
                var left = base.Left;
                if (!double.IsNaN(left))
                {
                    base.Left = left + this.ActualWidth - 358 * SizeConversionRate;
                }
                this.Height = 608 * SizeConversionRate;
                this.Width = 358 * SizeConversionRate;
            }
            else if (windowState == WindowState.Maximized)
            {
                var left = base.Left;
                if (!double.IsNaN(left))
                {
                    base.Left = left - (808 * SizeConversionRate - this.ActualWidth);
                }
                this.Height = 608 * SizeConversionRate;
                this.Width = 808 * SizeConversionRate;
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove blocks until the mouse is released; IsDragMove is cleared only when the
                // pointer leaves the title bar with the button up.
                mainViewModel.IsDragMove = true;
                DragMove();
            }
        }

        private void TitleBar_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                mainViewModel.IsDragMove = false;
            }
        }

        private void ButtonCopyGid_Click(object sender, RoutedEventArgs e) //這個函數來複制GID
        {
            Button button = sender as Button;
            if (button != null && button.Tag != null)
            {
                string copyText = button.Tag as string;
                if (copyText != null)
                {
                    try
                    {
                        // If clipboard access throws, the error is logged and no success notice
                        // appears.
                        Clipboard.SetDataObject(copyText);
                        NotifierHelper.ShowInformation(Properties.Resources.KEY_ID_COPY_SUCCESS, 3, "success-user-copy");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("Fail to copy GID"), ex);
                    }
                }
            }
        }
    }



}
