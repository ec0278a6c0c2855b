using ToastNotifications.Core;

namespace NorviLio.Notifier
{
    /// <summary>
    /// The popup notification that ShowCustomMessage shows; NotifierCustomDisplay is its view.
    /// </summary>
    public class NotifierCustomModal : NotificationBase
    {
        private NotifierCustomDisplay _displayPart;

        public NotifierCustomModal(string message, MessageOptions messageOptions) : base(message, messageOptions)
        {
        }

        /// <summary>
        /// Created on first access and cached, so the library gets the same view every time it
        /// asks.
        /// </summary>
        public override NotificationDisplayPart DisplayPart => _displayPart ??= new NotifierCustomDisplay(this);
    }
}
