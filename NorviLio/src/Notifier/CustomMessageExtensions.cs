/*
 * Adds a ShowCustomMessage extension that shows plain text on a ToastNotifications notifier as a
 * NotifierCustomModal with no message options.
 */
using NorviLio.Notifier;
using System.Windows;
using System.Windows.Controls;

namespace NorviLio.Notifier
{
    public static class CustomMessageExtensions
    {
        public static void ShowCustomMessage(this ToastNotifications.Notifier notifier, string message)
        {
            notifier.Notify<NotifierCustomModal>(() => new NotifierCustomModal(message, null));
        }
    }
}
