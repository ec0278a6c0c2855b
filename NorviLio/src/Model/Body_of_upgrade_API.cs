/*
 * Reads an upgrade response: the version, title and description, and the download URL with its MD5
 * and byte size, on top of the base response fields.
 */
using System;
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_upgrade_API: Body_of_API_Base
    {

        /// <summary>
        /// 版本号
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 更新详情
        /// </summary>
        [JsonProperty("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// 大文件真实下载地址
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// 大文件md5值
        /// </summary>
        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// 大文件 byte大小
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        /// <summary>
        /// Read from a top-level edate key of this response, separate from Data.Edate, which sits
        /// under data.
        /// </summary>
        [JsonProperty("edate")]
        public long Edate { get; set; }
    }
}
