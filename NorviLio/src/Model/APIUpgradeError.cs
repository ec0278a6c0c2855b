/*
 * Holds the desc, url and button strings that Body_of_API_Base reads from its upgrade key; that
 * property carries SQLite Ignore, so only JSON fills it.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class APIUpgradeError
    {
        /// <summary>
        /// 升级失败弹出的消息内容
        /// </summary>
        [JsonProperty("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// 下载页面或者文件链接
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("button")]
        public string Button { get; set; }
    }
}
