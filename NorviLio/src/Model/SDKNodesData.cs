using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorviLio.Model
{
    /// <summary>
    /// SDK节点列表
    /// </summary>
    public class SDKNodesData
    {
        /// <summary>
        /// 国家编码
        /// </summary>
        [JsonProperty("country")]
        public List<string> Country { get; set; }

        /// <summary>
        /// nodes 变化值
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }

}
