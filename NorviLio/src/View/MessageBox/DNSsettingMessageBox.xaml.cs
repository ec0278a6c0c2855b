/*
 * Shows a modal confirm/cancel dialog that callers on any thread can await for a bool? answer. The
 * static helper builds the window on the application's UI dispatcher. The constructor ties it to
 * the main view model's current window once one has been shown. Each button sets DialogResult and
 * then closes the window, and a left-button press anywhere drags the borderless box.
 */
using NorviLio.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// DNSSettingMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class DNSSettingMessageBox : Window
    {
        public DNSSettingMessageBox()
        {
            InitializeComponent();
            // Before any main window exists there is no owner to attach to, so the box is centered
            // on the screen; otherwise it is owned by the current window and keeps its XAML
            // startup location.
            if (!MainViewModel.Instance.HasWindowShown())
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Owner = MainViewModel.Instance.CurrentWindow;
            }
            Loaded += DNSSettingMessageBox_Loaded;
        }

        public static async Task<bool?> ShowDNSSettingMessageBox()
        {
            // Task.Run frees the caller's thread while Dispatcher.Invoke runs the dialog on the UI
            // thread and waits for it to close; with no Application.Current the task yields null.
            return await Task.Run(() => Application.Current?.Dispatcher.Invoke(() =>
            {
                DNSSettingMessageBox messageBox = new DNSSettingMessageBox();
                messageBox.ShowDialog();
                return messageBox.DialogResult;
            }));
        }

        private void DNSSettingMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Assigning DialogResult throws if the window was not opened with ShowDialog, and
                // the empty catch lets Close still run in that case.
                DialogResult = true;
            }
            catch (Exception)
            {
            }
            Close();
        }
        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception)
            {
            }
            Close();
        }

        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)      //移动Window
        {
            // DragMove is only valid while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
