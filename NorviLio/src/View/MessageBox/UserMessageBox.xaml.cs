/*
 * Builds a modal message dialog with a title, a message, up to two buttons and an optional "do not
 * show again" check box. Empty strings collapse the matching parts. If either button label is
 * longer than 12 bytes, the buttons are stacked vertically. Button 1 closes with DialogResult true
 * and button 2 with false. A close any other way takes the IsDefault state of button 1. On close,
 * a ticked check box runs the callback passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorviLio.Properties;
using NorviLio.View.Converters;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// UserMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class UserMessageBox : Window
    {
        /// <summary>
        /// Callback run once on close when the check box is ticked. When it is null, the check box
        /// is hidden.
        /// </summary>
        private Action doNotShowCheckBoxCheckedAction;

        /// <summary>
        /// Static and public, so it is shared by all instances.
        /// </summary>
        public static UserMessageBox _userMessageBoxInstance;

        /// <summary>
        /// 私有默认构造函数
        /// </summary>
        private UserMessageBox()
        {
            // This constructor only builds and positions the window. Button defaults, texts and
            // the Closed handler are left as declared in XAML.
            InitializeComponent();
            if (!MainViewModel.Instance.HasWindowShown())
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.Owner = MainViewModel.Instance.CurrentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            Loaded += UserMessageBox_Loaded;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public UserMessageBox(string title, string message, string button2, string button1 = null,
            MessageType messageType = MessageType.None, Action checkedAction = null, bool defaultCheckStatus = false)
        {
            InitializeComponent();
            if (!MainViewModel.Instance.HasWindowShown())
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.Owner = MainViewModel.Instance.CurrentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Button box
            Button_1.IsDefault = true;
            // Button_1 is always the default. When button1 is empty, Button_2 is also made
            // default, because Button_1 is collapsed below.
            if (string.IsNullOrEmpty(button1))
            {
                Button_2.IsDefault = true;
            }



            // Lengths are counted in bytes of the system default encoding, not in characters, so
            // multi-byte text reaches the limit sooner.
            int button1Len = 0;
            int button2Len = 0;

            if (!string.IsNullOrEmpty(button1))
            {
                button1Len = System.Text.Encoding.Default.GetByteCount(button1);
            }
            if (!string.IsNullOrEmpty(button2))
            {
                button2Len = System.Text.Encoding.Default.GetByteCount(button2);
            }
            // For example, a 12-byte label keeps the row horizontal, while a 13-byte label stacks
            // the buttons right-aligned with a gap above Button_2.
            if (button1Len > 12 || button2Len > 12)
            {
                ButtonPanel.Orientation = Orientation.Vertical;
                ButtonPanel.HorizontalAlignment = HorizontalAlignment.Right;
                Button_2.Margin = new Thickness(10, 10, 0, 0);
                Button_1.Margin = new Thickness(10, 0, 0, 0);
            }

            if (string.IsNullOrEmpty(title))
            {
                MessageTitle.Visibility = Visibility.Collapsed;
            }
            else
            {
                MessageTitle.Text = title;
            }

            if (string.IsNullOrEmpty(message))
            {
                Message.Visibility = Visibility.Collapsed;
            }
            else
            {
                Message.Text = message;
            }

            if (string.IsNullOrEmpty(button1))
            {
                Button_1.Visibility = Visibility.Collapsed;
                // When it is the only button, Button_2 takes the positive style from application
                // resources. If Application.Current is null, the style becomes null.
                Button_2.Style = Application.Current?.FindResource("LetsDialogButtonPositiveStyle") as Style;
            }
            else
            {
                Button1Text.Text =button1;
            }

            if (string.IsNullOrEmpty(button2))
            {
                Button_2.Visibility = Visibility.Collapsed;
            }
            else
            {
                Button2Text.Text =button2;
            }

            this.doNotShowCheckBoxCheckedAction = checkedAction;
            if (this.doNotShowCheckBoxCheckedAction == null)
            {
                // Hidden keeps the check box's layout space, unlike the Collapsed used for the
                // other parts.
                notShowAgain.Visibility = Visibility.Hidden;
            }
            else
            {
                notShowAgain.IsChecked = defaultCheckStatus;
            }

            Loaded += UserMessageBox_Loaded;
            Closed += UserMessageBox_Closed;

        }

        private void UserMessageBox_Closed(object sender, EventArgs e)
        {
            // A null IsChecked counts as unchecked.
            if (this.notShowAgain.IsChecked.GetValueOrDefault(false))
            {
                this.doNotShowCheckBoxCheckedAction?.Invoke();
            }
        }

        private void UserMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// 响应按钮1事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button1_click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 响应按钮2事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button2_click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        
        /// <summary>
        /// 通过拖动鼠标移动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserMessageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging acts on the hosting window, found through GetWindow.
                System.Windows.Window.GetWindow(this).DragMove();
            }
        }

        private void UserMessageBox_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs when the window closes with no button pressed, such as from the system menu.
            // The result then follows Button_1.IsDefault, which the public constructor sets to
            // true.
            if (!DialogResult.HasValue)
            {
                DialogResult = Button_1.IsDefault;
            }
        }
    }
}
