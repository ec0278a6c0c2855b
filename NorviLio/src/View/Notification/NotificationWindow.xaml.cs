using System;
using System.Windows;
using System.Windows.Input;
using NorviLio.Notification;

namespace NorviLio.View.Notification
{
    /// <summary>
    /// A push notification in the corner of the screen, for Windows before 10 (no system toasts).
    /// A click raises OnActivatedDel and closes it.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        public event Action OnActivatedDel;

        public NotificationWindow(NotificationData notificationData)
        {
            InitializeComponent();
            AlertText.Text = notificationData.alert;
            ContentText.Text = notificationData.content;
            ContentText.Visibility = string.IsNullOrEmpty(notificationData.content) ? Visibility.Collapsed : Visibility.Visible;
            Loaded += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 10;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 10;
            };
        }

        private void Notification_Click(object sender, MouseButtonEventArgs e)
        {
            OnActivatedDel?.Invoke();
            Close();
        }
    }
}
