/*
 * Sets up push notifications and shows them on the desktop. Init reuses a cached channel id or
 * creates and saves a random one, then hands it to PusherHelper, whose events come back through
 * ShowNotification. ShowNotification picks a Windows toast on major version 10 or later and a WPF
 * window otherwise. A click on either opens the url extra or brings up the main window. The demo
 * methods build fixed data to exercise both display paths.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using NorviLio.Logging;
using NorviLio.ViewModel;
using NorviLio.View.Notification;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using System.IO;
using Utils;
using NorviLio.Model;
using static NorviLio.ViewModel.MainViewModel;

namespace NorviLio.Notification
{
    public class NotificationHelper
    {
        /// <summary>
        /// Pusher channel name for this install; Init sets it and is the only place this class uses
        /// it.
        /// </summary>
        private static string channelId;

        /// <summary>
        /// Init must run before notifications can arrive. A cached id is reused so the install
        /// stays on one channel across runs. Only when the cache is empty is a new random id made,
        /// and it is saved through SaveCacheData before subscribing, since the same id cannot be
        /// computed again later.
        /// </summary>
        public static void Init()
        {
            channelId = DLLCacheData.Instance.PushClientChannelId;
            if (string.IsNullOrEmpty(channelId))
            {
                channelId = CalculatePubnubChannelId();
                if (DLLCacheData.Instance.PushClientChannelId != channelId)
                {
                    DLLCacheData.Instance.PushClientChannelId = channelId;
                    MainViewModel.Instance.SaveCacheData();
                }    
            }

            LogHelper.WriteLog(LogLevel.INFO, "NotificationHelper channelId = " + channelId);
            PusherHelper.Init(channelId);
        }

        /// <summary>
        /// Sends PusherHelper's fixed test event; it relies on Init having finished subscribing.
        /// </summary>
        public static void PublishPusherAsync()
        {
            PusherHelper.PublishAsync();
        }

        /// <summary>
        /// Takes the text before the first dot as the major version: "10.0.19045" gives 10 and a
        /// system toast, while "6.3.9600" gives 6 and the WPF window. A version with no dot shows
        /// nothing, and parse or display errors are logged instead of thrown.
        /// </summary>
        public static void ShowNotification(NotificationData notificationData)
        {
            try
            {
                string osVersion = Utils.SystemEnvHelper.GetOperatingSystemVersion();
                if (osVersion.IndexOf(".") >= 0)
                {
                    if (int.Parse(osVersion.Substring(0, osVersion.IndexOf("."))) >= 10)
                    {
                        ShowNotificationForWin10(notificationData);
                    }
                    else
                    {
                        ShowNotificationCommon(notificationData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("NotificationHelper.ShowNotification"), ex);
            }
        }

        public static void ShowNotificationCommon(NotificationData notificationData)
        {
            // BeginInvoke at Background priority lets this run from the Pusher callback thread;
            // the window is built later on the UI thread without blocking the caller.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                NotificationWindow notificationWindow = new NotificationWindow(notificationData);
                notificationWindow.Show();
                notificationWindow.OnActivatedDel += () =>
                {
                    OnClickNotification(notificationData);
                };
            }));
        }

        /// <summary>
        /// Needs a non-empty alert and a non-null extras map. An alert alone uses
        /// ToastImageAndText04, and an alert plus content uses ToastImageAndText02. An empty alert
        /// builds no template, so nothing is shown. The image is always the bundled icon under the
        /// working directory; the image_url value is never read.
        /// </summary>
        public static void ShowNotificationForWin10(NotificationData notificationData)
        {
            string notificationImage = "file:///" + Environment.CurrentDirectory.Replace("\\", "/") + "/View/Assets/notification_icon.png";
            XmlDocument template = null;
            if (!string.IsNullOrEmpty(notificationData.alert) && string.IsNullOrEmpty(notificationData.content))
            {
                template = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText04);
                var stringElements = template.GetElementsByTagName("text");
                var imageElements = template.GetElementsByTagName("image");
                stringElements[0].AppendChild(template.CreateTextNode(notificationData.alert));
               
                if (notificationData.extras.ContainsKey("image_url"))
                {
                    imageElements[0].Attributes.GetNamedItem("src").NodeValue = notificationImage;
                } else
                {
                    imageElements[0].Attributes.GetNamedItem("src").NodeValue = notificationImage;
                }

            } else if (!string.IsNullOrEmpty(notificationData.alert) && !string.IsNullOrEmpty(notificationData.content))
            {
                template = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02);
                var stringElements = template.GetElementsByTagName("text");
                var imageElements = template.GetElementsByTagName("image");
                stringElements[0].AppendChild(template.CreateTextNode(notificationData.alert));
                stringElements[1].AppendChild(template.CreateTextNode(notificationData.content));

                if (notificationData.extras.ContainsKey("image_url"))
                {
                    imageElements[0].Attributes.GetNamedItem("src").NodeValue = notificationImage;
                }
                else
                {
                    imageElements[0].Attributes.GetNamedItem("src").NodeValue = notificationImage;
                }
            }

            if (template != null)
            {
                var toast = new ToastNotification(template);

                // Windows drops the toast after one day if it is still unacted.
                toast.ExpirationTime = DateTimeOffset.UtcNow.AddDays(1);
                
                toast.Failed += delegate (ToastNotification o, ToastFailedEventArgs args)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "NotificationHelper toast failed", args.ErrorCode);
                };
                toast.Activated += delegate (ToastNotification sender, object args)
                {
                    OnClickNotification(notificationData);
                };

                // Shows the toast through a notifier created with the app id "NorviLio".
                ToastNotificationManager.CreateToastNotifier("NorviLio").Show(toast);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread and does nothing if the application is gone. An
        /// extras entry named url is opened through OpenURL; without it the main window is shown. A
        /// null extras map throws here.
        /// </summary>
        private static void OnClickNotification(NotificationData notificationData)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                if (notificationData.extras.ContainsKey("url"))
                {
                    var url_str = notificationData.extras["url"];
                    MainViewModel.Instance.OpenURL(url_str, false);
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "NotificationHelper OnClickNotification ShowWindow");
                    MainViewModel.Instance.ShowWindow();                   
                }
            }));
        }

        /// <summary>
        /// Goes through ShowNotification, so the OS version picks the display path.
        /// </summary>
        public static void ShowDemoNotification()
        {
            var notificationData = new NotificationData()
            {
                alert = "demo title1",
                content = "demo content1",
                extras = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "image_url", "https://pngimg.com/uploads/light/light_PNG14440.png" },
                },
            };

            NotificationHelper.ShowNotification(notificationData);
        }

        /// <summary>
        /// Skips the version check and always uses the WPF window, with a long alert.
        /// </summary>
        public static void ShowDemoNotificationWin8()
        {
            var notificationData = new NotificationData()
            {
                alert = "demo title1demo title1demo title1demo title1demo title1demo title1",
                content = "demo content1",
                extras = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "image_url", "https://pngimg.com/uploads/light/light_PNG14440.png" },
                },
            };

            NotificationHelper.ShowNotificationCommon(notificationData);
        }

        private static string CalculatePubnubChannelId()
        {
            return EncryptStringRand(MainViewModel.Instance.GID);
        }

        /// <summary>
        /// Formats to 18 digits: four for the year, two each for month, day, hour, minute and
        /// second, and four fractional-second digits.
        /// </summary>
        private static string GetTimestamp(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmssffff");
        }

        private static string EncryptString(string str)
        {
#pragma warning disable SYSLIB0021
            MD5 md5 = new MD5CryptoServiceProvider();
#pragma warning restore SYSLIB0021
            // md5加密
            var fromData = Encoding.UTF8.GetBytes(str);
            var targetData = md5.ComputeHash(fromData);
            // 二进制转16进制
            string byte2String = string.Empty;

            for (int i = 0; i < targetData.Length; i++)
            {
                byte2String += targetData[i].ToString("x2");
            }
            return byte2String;
        }

        /// <summary>
        /// Returns 16 bytes from the system's cryptographic random generator as 32 lowercase hex
        /// characters. The GID argument is not read, so each call gives a new id.
        /// </summary>
        private static string EncryptStringRand(string GID) {
            // 生成一个包含128位（16字节）的随机字节数组
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            // 将随机字节数组转换为Base16编码的字符串
            StringBuilder str = new StringBuilder(16);
            for (int i = 0; i < 16; i++)
            {
                str.Append(bytes[i].ToString("x2"));
            }

            return str.ToString();
        }
    }
}
