/*
 * Keeps one static Pusher connection subscribed to this install's channel and turns its
 * notification events into desktop notifications. Init connects on a background task and binds the
 * event. The error handler disconnects and clears the connection so a later Init can connect
 * again. PublishAsync triggers a fixed test event on the same channel.
 */
using Utils;
using Newtonsoft.Json;
using PusherClient;
using System;
using System.Threading.Tasks;
using System.Windows.Interop;
using NorviLio.Logging;
using NorviLio.Model;
using NorviLio.Helpers;

namespace NorviLio.Notification
{
    public class PusherHelper
    {
        private static Pusher _pusher = null;
        private static Channel _myChannel = null;
        private static readonly string PUSHER_EVENT_NAME = "lets-notification";
        /// <summary>
        /// Errors with this code leave the connection up; every other code disconnects it.
        /// </summary>
        private const int IgnoredPusherErrorCode = 5002;

        /// <summary>
        /// Returns at once when a connection exists. _pusher is set before ConnectAsync is awaited,
        /// so a second call made while connecting is skipped too. Only InvalidOperationException is
        /// caught and logged; any other exception ends the task without being observed.
        /// </summary>
        public static void Init(string pubnubChannelId)
        {
            if (_pusher != null)
                return;
            Task.Run(async () =>
            {
                try
                { 
                    _pusher = new Pusher(AppEnvHelper.GetAppEnv().PusherAppKey, new PusherOptions()
                    {
                        Cluster = AppEnvHelper.GetAppEnv().PusherAppCluster
                    });
                    _pusher.ConnectionStateChanged += _pusher_ConnectionStateChanged;
                    _pusher.Error += _pusher_Error;
                    var state = await _pusher.ConnectAsync();

                    LogHelper.WriteLog(LogLevel.DEBUG, "PusherHelper Init result: " + state.ToString());
                    _myChannel = await _pusher.SubscribeAsync(pubnubChannelId, MyChannel_Subscribed);

                    // The payload's data member holds the notification JSON, which is parsed,
                    // logged again as serialized JSON, and shown.
                    _myChannel.Bind(PUSHER_EVENT_NAME, (dynamic data) =>
                    {
                        NotificationData notificationData = JsonUtils.FromJSON<NotificationData>(data.data.ToString());
                        string notificationDataStr = JsonConvert.SerializeObject(notificationData);
                        LogHelper.WriteLog(LogLevel.INFO, "notificationDataStr = " + notificationDataStr);
                        NotificationHelper.ShowNotification(notificationData);
                    });
                }
                catch (InvalidOperationException ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("PusherHelper"), ex);
                }
            });
        }

        private static void MyChannel_Subscribed(object sender)
        {
            LogHelper.WriteLog(LogLevel.DEBUG, "PusherHelper _myChannel_Subscribed");
        }

        /// <summary>
        /// Wait blocks this handler until the disconnect completes; _myChannel is left as it was.
        /// </summary>
        private static void _pusher_Error(object sender, PusherException error)
        {
            LogHelper.WriteLog(LogLevel.WARN, "PusherHelper _pusher_Error ", error);
            try
            {
                if ((int)error.PusherCode != IgnoredPusherErrorCode)
                {
                    _pusher?.DisconnectAsync().Wait();
                    // A later Init connects again.
                    _pusher = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("PusherHelper.Pusher_Error"), ex);
            }
        }

        private static void _pusher_ConnectionStateChanged(object sender, ConnectionState state)
        {
            LogHelper.WriteLog(LogLevel.DEBUG, "PusherHelper _pusher_ConnectionStateChanged state = " + state.ToString());
        }

        /// <summary>
        /// The notificationData built here is not sent; the trigger carries a fixed anonymous
        /// object instead. _myChannel must already be set by a finished Init, or the IsSubscribed
        /// check throws.
        /// </summary>
        public static void PublishAsync()
        {
            NotificationData notificationData = new NotificationData()
            {
                alert = "pusher title1",
                content = "pusher content1",
                extras = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "image_url", "https://pngimg.com/uploads/light/light_PNG14440.png" },
                },
            };

            if (_myChannel.IsSubscribed)
            {
                _myChannel.Trigger(PUSHER_EVENT_NAME, new { temperature = "aaaa", humidity = "bbb" });
            }
            else
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "PusherHelper PublishAsync _myChannel not Subscribed");
            }
        }
    }
}
