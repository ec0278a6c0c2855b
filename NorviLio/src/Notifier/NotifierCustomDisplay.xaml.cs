/*
 * Code-behind for the custom popup view: it binds the given notification when constructed and
 * closes the popup when the close button is clicked.
 */
using NorviLio.Notifier;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications.Core;

namespace NorviLio.Notifier
{
	public partial class NotifierCustomDisplay : NotificationDisplayPart
	{
		public NotifierCustomDisplay(NotifierCustomModal customNotification)
		{
			InitializeComponent();
			Bind(customNotification);
		}

		private void Button_Close_Click(object sender, RoutedEventArgs e)
		{
			OnClose();
		}
	}
}
