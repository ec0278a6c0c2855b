/*
 * Code-behind for an invite-and-share panel: it resets its rewards scroll view when loaded, shows
 * the invite rules through the app's dialog queue, and opens the share and referrer-entry message
 * boxes. The share button reads invite text from a MainViewModel taken from the DataContext, while
 * the rules dialog goes through the MainViewModel.Instance singleton. Mouse-wheel input over the
 * inviter list is raised again from the list so the elements containing it also receive it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.ViewModel;
using NorviLio.View.Converters;
using NorviLio.View.MessageBox;

namespace NorviLio.View.Controls
{
    /// <summary>
    /// Interaction logic for UserControl_InviteShare.xaml
    /// </summary>
    public partial class UserControl_InviteShare : UserControl
    {
        public UserControl_InviteShare()
        {
            this.InitializeComponent();
            // Loaded can fire more than once as the control re-enters the visual tree, so the
            // scroll reset to the top-left corner runs each time it does.
            this.Loaded += UserControl_InviteShare_Loaded;
        }
        private void UserControl_InviteShare_Loaded(object sender, RoutedEventArgs e)
        {
            InviteRewardsScrollViewer.ScrollToVerticalOffset(0);
            InviteRewardsScrollViewer.ScrollToHorizontalOffset(0);
        }

        private void ShowInviteDetail_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private async void ShowInviteDetail_Click(object sender, RoutedEventArgs e)
        {
            var appDialogInfo = new AppDialogInfo()
            {
                Title = NorviLio.Properties.Resources.KEY_INVITE_RULE_DIALOG_TITLE,
                Message = NorviLio.Properties.Resources.KEY_INVITE_RULE_DIALOG_CONTENT,
                LeftButton = null,
                RightButton = NorviLio.Properties.Resources.KEY_COMMON_GOT_IT,
                MessageType = MessageType.None
            };

            // The dialog is queued on the shared display service rather than shown directly, and
            // with LeftButton null only the acknowledgement button is offered.
            await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
        }

        private void ShowInviteDetail_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private async void ButtonShare_Click(object sender, RoutedEventArgs e)
        {
            var mainVM = this.DataContext as MainViewModel;
            if (mainVM != null)
            {
                if (string.IsNullOrEmpty(mainVM.InviteShareInfo))
                {
                    // With no share text yet, this click only asks the view model to refresh it
                    // and shows no box, so a later click is needed once the text exists.
                    mainVM.UpdateInviteShareInfo(true);
                }
                else
                {
                    if (await InviteShareMessageBox.ShowInviteShareMessageBox(mainVM.InviteShareInfo) == true)
                    {
                        NotifierHelper.ShowInformation(NorviLio.Properties.Resources.KEY_INVITE_SHARE_DIALOG_COPY_SUCCESS, 3, "");
                    }
                }
            }
        }

        /// <summary>
        /// The referrer-code entry, shown while the service offers it (ShowHaveInviter); one box at a
        /// time.
        /// </summary>
        private void ButtonFillReferrer_Click(object sender, RoutedEventArgs e)
        {
            if (InviteFillMessageBox.WindowCount == 0)
            {
                new InviteFillMessageBox().Show();
            }
        }

        private void InviterDataListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A new wheel event with the same device, timestamp and delta is raised at the
            // ListView itself, so its ancestors receive it too; the original event is not marked
            // handled.
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            (sender as ListView).RaiseEvent(eventArg);
        }
    }
}
