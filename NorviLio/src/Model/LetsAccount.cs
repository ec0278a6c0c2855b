/*
 * Holds account data read from and written to JSON: identifiers, credentials, level, expiry,
 * settings lists, a domain and the device list. Body_of_user_API.MergeIntoLetsAccount fills
 * several of these from an API body. Only Password and Level raise change notifications through
 * NotifyObject, and only when the value actually changes. The registration time is stored as Unix
 * seconds in a private field and exposed as a DateTime through RegisterTime.
 */
using System;
using System.Collections.Generic;
using NorviLio.ViewModel;
using Newtonsoft.Json;
using Utils;

namespace NorviLio.Model
{
    public class LetsAccount : NotifyObject
    {

        /// <summary>
        /// Private, yet its JsonProperty makes Newtonsoft.Json read and write it as register_time;
        /// RegisterTime is the DateTime view of the same value.
        /// </summary>
        [JsonProperty("register_time")]
        private double _RegisterTime;


        /// <summary>
        /// 账号的 ID
        /// </summary>
        [JsonProperty("gid")]
        public string GID { set; get; }

        /// <summary>
        /// 邀请码
        /// </summary>
        [JsonProperty("rid")]
        public string RID { set; get; }

        /// <summary>
        /// 账号名称
        /// </summary>
        [JsonProperty("username")]
        public string Username { set; get; }

        /// <summary>
        /// Starts as "", so a fresh account raises a notification the first time any other value,
        /// null included, is assigned.
        /// </summary>
        private string _password = "";
        /// <summary>
        /// 账号的密码
        /// </summary>
        [JsonProperty("password")]
        public string Password
        {
            get => _password;
            set
            {
                // Assigning the current value again raises nothing, so bound views are not
                // refreshed needlessly.
                if (_password != value)
                {
                    this._password = value;
                    this.RaisePropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        /// 过期时间(utc时间戳)
        /// </summary>
        [JsonProperty("end_date")]
        public long Edate { set; get; }

        /// <summary>
        /// JsonIgnore only keeps the backing field out of JSON; the Level property carries the
        /// level key.
        /// </summary>
        [JsonIgnore]
        private string _level = "";

        /// <summary>
        /// 授权等级
        /// </summary>
        [JsonProperty("level")]
        public string Level
        {
            get => _level;
            set
            {
                // Same rule as Password: a notification fires only on a real change, starting from
                // "".
                if (_level != value)
                {
                    this._level = value;
                    this.RaisePropertyChanged(nameof(Level));
                }
            }
        }


        /// <summary>
        /// 即将生效的 level，本地判断时仍以当前生效的 level 为参考
        /// </summary>
        [JsonProperty("previous_level")]
        public string Previous_level { get; set; }

        /// <summary>
        /// 是否购买过
        /// </summary>
        [JsonProperty("purchased")]
        public bool Purchased { get; set; }

        /// <summary>
        /// 指定的域名
        /// </summary>
        [JsonProperty("domain")]
        public DeviceDomain Domain { set; get; }

        /// <summary>
        /// 日志级别
        /// </summary>
        [JsonProperty("log_level")]
        public string Log_level { get; set; }

        [JsonProperty("auto_log")]
        public List<string> Auto_log { get; set; }

        [JsonProperty("check_apps")]
        public List<string> Check_apps { get; set; }

        /// <summary>
        /// 设备列表(注意：此处设备列表数据来自后台数据，与探针探测获取的列表数据合并后才是最终显示数据，二者混合区分下面会有介绍)
        /// 注：该属性需要访问api接口返回
        /// </summary>
        [JsonProperty("list")]
        public List<UserDeviceItem> List { get; set; }

        /// <summary>
        /// 会员中弹出窗口
        /// </summary>
        [JsonProperty("dialog_banner")]
        public string Dialog_banner { get; set; }


        /// <summary>
        /// 探针提供给api接口的参数，表示地区请求过来的
        /// </summary>
        [JsonProperty("country")]
        public string CurrentCountryLocal { set; get; }

        /// <summary>
        /// 账号的注册时间
        /// </summary>
        [JsonIgnore]
        public DateTime RegisterTime
        {
            // Reads the stored Unix seconds back through UnixTimeHelper; the field is never
            // changed by reading.
            get => UnixTimeHelper.ConvertUnixSecondsToDateTime(_RegisterTime);
            // Converting to UTC first means a Local time is shifted by the machine's offset, a Utc
            // one passes unchanged, and an Unspecified kind is treated as local by
            // ToUniversalTime.
            set => _RegisterTime = UnixTimeHelper.ConvertDateTimeToUnixSeconds(value.ToUniversalTime());
        }

    }
}
