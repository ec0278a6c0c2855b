/*
 * Shows a modal dialog that displays invite text and, on confirm, copies it to the clipboard.
 * Callers await the static helper, which builds the box on the UI dispatcher and returns its
 * DialogResult. Both constructors pick placement the same way: centered on the screen before any
 * main window has been shown, otherwise owned by and centered on the current window. Only the
 * string constructor fills the text box, so the parameterless one leaves its XAML content.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// InviteShareMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class InviteShareMessageBox : Window
    {
        public InviteShareMessageBox()
        {
            InitializeComponent();
            if (!MainViewModel.Instance.HasWindowShown())
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Owner = MainViewModel.Instance.CurrentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            Loaded += InviteShareMessageBox_Loaded;
        }

        public static async Task<bool?> ShowInviteShareMessageBox(string inviteShareInfo)
        {
            // Runs ShowDialog on the UI thread from a pool thread, so awaiting this does not block
            // the caller; a null Application.Current makes the result null.
            return await Task.Run(() => Application.Current?.Dispatcher.Invoke(() =>
            {
                InviteShareMessageBox messageBox = new InviteShareMessageBox(inviteShareInfo);
                messageBox.ShowDialog();
                return messageBox.DialogResult;
            }));
        }

        public InviteShareMessageBox(string inviteText)
        {
            InitializeComponent();
            if (!MainViewModel.Instance.HasWindowShown())
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Owner = MainViewModel.Instance.CurrentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // The text is placed after InitializeComponent, because the named text box exists only
            // from that call on.
            InviteTextBox.Text = inviteText;
            Loaded += InviteShareMessageBox_Loaded;
        }
        private void InviteShareMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The box's current text is read here, so any edit the user made before confirming is
            // what gets copied.
            string inviteText = InviteTextBox.Text;
            // Empty or null text skips the clipboard, but the dialog still reports true.
            if(!string.IsNullOrEmpty(inviteText))
            {
                Clipboard.SetDataObject(inviteText);
            }
            DialogResult = true;
            Close();
        }
        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other dialog, this assignment has no try/catch, so an exception from it
            // stops the window from closing.
            DialogResult = false;
            Close();
        }

        private void MessageBox_MouseDown(object sender, MouseButtonEventArgs e)      //移动Window
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
