/*
 * Reads the message-center response, whose notice list holds MessageNode items. MessageNode is
 * both a JSON model and the sqlite-net row of the MessageCenter table. It adds a local read flag
 * that raises change notifications, and two brushes picked from the Attribute text. ImageCache is
 * a separate sqlite-net row keyed by file name, with a local path, an optional expiry and an ETag.
 */
using Newtonsoft.Json;
using NorviLio.View.Converters;
using SQLite;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using NorviLio.ViewModel;

namespace NorviLio.Model
{
    public class Body_of_message_API : Body_of_API_Base
    {
        [JsonProperty("notice")]
        public List<MessageNode> Notice { get; set; }
    }

    public class ImageCache
    {
        /// <summary>
        /// FileName is the primary key, so storing a second entry with the same name conflicts with
        /// the first instead of adding another row.
        /// </summary>
        [Column("fileName"), PrimaryKey]
        public String FileName { get; set; }
        [Column("imagefile")]
        public String ImageFilePath { get; set; }
        [Column("expired")]
        public DateTime? Expired { get; set; }

        [Column("etag")]
        public String Etag { get; set; }
    }

    [Table("MessageCenter")]
    public class MessageNode : NotifyObject
    {
        /// <summary>
        /// Nullable and auto-incremented, so nodes built from JSON have no id until sqlite-net
        /// assigns one.
        /// </summary>
        [Column("id"), AutoIncrement, PrimaryKey]
        public int? ID { get; set; }

        //消息按钮
        [Column("button")]
        [JsonProperty("button")]
        public string Button { get; set; }

        //消息标题
        [Column("title")]
        [JsonProperty("title")]
        public string Title { get; set; }

        //缩限消息地址或者文件Id
        [Column("notice_url")]
        [JsonProperty("notice_url")]
        public string Notice_url { get; set; }

        //消息内容
        [Column("content")]
        [JsonProperty("content")]
        public string Content { get; set; }

        [Column("attribute")]
        [JsonProperty("attribute")]
        public string Attribute { get; set; }

        //是否急通知
        [Column("is_urgency")]
        [JsonProperty("is_urgency")]
        public bool Is_urgency { get; set; }

        // 消息ID
        [Column("notice_id")]
        [JsonProperty("notice_id")]
        public string Notice_id { get; set; }

        /// <summary>
        /// Not mapped from JSON, so every node read from the response starts unread.
        /// </summary>
        private Boolean _isRead = false;
        [Column("is_read")]
        public bool IsRead
        {
            get
            {
                return _isRead;
            }
            set
            {
                // Raises IsRead only when the value actually changes, so setting the same value
                // again notifies no one.
                if (_isRead != value)
                {
                    _isRead = value;
                    this.RaisePropertyChanged("IsRead");
                }
            }
        }

        /// <summary>
        /// Attribute becomes a MessageType through FromDescriptionString, with MessageType.None as
        /// its first argument. None and Normal share one color, while Unknown and every other type
        /// share another. A new brush is made on each read.
        /// </summary>
        public Brush LabelColor
        {
            get
            {
                MessageType type = MessageTypeExtensions.FromDescriptionString(MessageType.None, Attribute);
                switch (type)
                {
                    //None和Normal都用一样的颜色
                    case MessageType.None:
                    case MessageType.Normal:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#006FFF");
                    case MessageType.Discounts:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#0F9D58");
                    case MessageType.Unknown:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF9A23");
                    default:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF9A23");
                }
            }
        }

        /// <summary>
        /// Uses the same hues as LabelColor with a 0x33 alpha in #AARRGGBB form, which is 51/255,
        /// about 20% opacity.
        /// </summary>
        public Brush UrgencyTipBackgroundColor
        {
            get
            {
                MessageType type = MessageTypeExtensions.FromDescriptionString(MessageType.None, Attribute);
                switch (type)
                {
                    //None和Normal都用一样的颜色
                    case MessageType.None:
                    case MessageType.Normal:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#33006FFF");
                    case MessageType.Discounts:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#330F9D58");
                    case MessageType.Unknown:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#33FF9A23");
                    default:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#33FF9A23");
                }
            }
        }
    }
}
