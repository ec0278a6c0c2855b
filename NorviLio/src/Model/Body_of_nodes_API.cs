using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorviLio.Model
{
    /// <summary>
    /// Node list reply; Version changes whenever the node set changes.
    /// </summary>
    public class Body_of_nodes_API : Body_of_API_Base
    {
        /// <summary>
        /// 节点列表
        /// </summary>
        [JsonProperty("list")]
        public List<NodeItem> List { get; set; }

        /// <summary>
        /// nodes 变化值
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// 节点元数据
    /// </summary>
    public class NodeItem
    {
        /// <summary>
        /// 到服务商的地址
        /// </summary>
        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// 国家编码
        /// </summary>
        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// 节点状态
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("created")]
        public int Created { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty("updated")]
        public int Updated { get; set; }

        /// <summary>
        /// 节点 ip
        /// </summary>
        [JsonProperty("ip")]
        public string Ip { get; set; }

        /// <summary>
        /// 节点状态 0-正常 10-不能插拔 20-IDC 带宽不足 30-系统维护 40-待开启
        /// </summary>
        [JsonProperty("status_flag")]
        public int Status_flag { get; set; }

        [JsonProperty("etag")]
        public string ETag { get; set; }
    }
}
