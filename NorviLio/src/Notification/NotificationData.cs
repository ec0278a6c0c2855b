/*
 * Carries one push notification's title, body, sound and badge texts plus a string extras map,
 * deserialized from Pusher events.
 */
using System.Collections.Generic;

namespace NorviLio.Notification
{
    public class NotificationData
    {
        public string alert;
        public string content;
        public string sound;
        public string badge;

        public Dictionary<string, string> extras;
    }
}
