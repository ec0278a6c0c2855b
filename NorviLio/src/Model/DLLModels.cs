using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorviLio.Model
{
    /// <summary>
    /// Empty holder type with no members.
    /// </summary>
    internal class DLLModels
    {
    }

    /// <summary>
    /// 提交扩展去重任务的返回结果的错误明细
    /// </summary>
    public class OnDealFailedeExtend
    {
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("errno")]
        public int Errno { get; set; }

        /// <summary>
        /// 错误消息明细
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// "ErrResourceNotFound" 没有激活码
        /// "ErrNoAliveNode" 无可用的线路点
        /// "ErrInvalidStatus" 激活码存在但为非激活状态（例如不包含 Setup 或 Relay 位）
        /// "ErrNoChangedIPFound" 开启黑名单后，请求解析到的线路点仍然不在允许访问列表里。
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 升级信息。对于并不需要升级的情况（比如请求已经成功了），此结果可能会出现，设置为空（严格来说为 undefined)。
        /// </summary>
        [JsonProperty("extension")]
        public OnDealFailedeExtendExtension Extension { get; set; }
    }

    /// <summary>
    /// Wraps the upgrade notice; Upgrade is null when no upgrade is needed.
    /// </summary>
    public class OnDealFailedeExtendExtension
    {
        /// <summary>
        /// 仅在需要升级的情况下容许返回
        /// </summary>
        [JsonProperty("upgrade")]
        public OnDealExtendResultUpgrade Upgrade { get; set; }
    }

    /// <summary>
    /// 提交扩展去重任务的返回结果
    /// </summary>
    public class OnDealExtendResult
    {
        /// <summary>
        /// 本地代理情况
        /// </summary>
        [JsonProperty("location")]
        public OnDealExtendResultLocation Location { get; set; }

        /// <summary>
        /// 远端代理情况
        /// </summary>
        [JsonProperty("remote")]
        public OnDealExtendResultRemote Remote { get; set; }

        /// <summary>
        /// 当前节点解锁的状态：pending-pending OK-完成 ERR-错误
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// 软件版本更新提醒
        /// </summary>
        [JsonProperty("upgrade")]
        public OnDealExtendResultUpgrade Upgrade { get; set; }
    }

    public class OnDealExtendResultLocation
    {
        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("ip")]
        public string Ip { get; set; }
    }

    public class OnDealExtendResultRemote
    {
        [JsonProperty("ip")]
        public string Ip { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// 软件版本更新提醒
    /// </summary>
    public class OnDealExtendResultUpgrade
    {
        /// <summary>
        /// 软件支持的最新版本
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 软件的下载地址
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// IPV4 的参数，来自于 api
    /// </summary>
    public class IPV4Info
    {
        /// <summary>
        /// IP 地址
        /// </summary>
        [JsonProperty("IP")]
        public string IPAddr { set; get; }

        /// <summary>
        /// 子网掩码位宽
        /// </summary>
        [JsonProperty("PrefixLen")]
        public int PrefixLen { set; get; }

        /// <summary>
        /// 是否为保留 IP，保留 IP 保留备用
        /// </summary>
        [JsonProperty("Reserve")]
        public bool IsReserveIP { set; get; }
    }


    /// <summary>
    /// IPV6 的参数，来自于 api
    /// </summary>
    public class IPV6Info
    {
        /// <summary>
        /// IP 地址
        /// </summary>
        [JsonProperty("IP")]
        public string IPAddr { set; get; }

        /// <summary>
        /// 子网掩码位宽
        /// </summary>
        [JsonProperty("PrefixLen")]
        public int PrefixLen { set; get; }

        /// <summary>
        /// 是否为保留 IP，保留 IP 保留备用
        /// </summary>
        [JsonProperty("Reserve")]
        public bool IsReserveIP { set; get; }
    }

    /// <summary>
    /// 探针向 api 接口发送的数据
    /// </summary>
    public class NetworkSettings
    {
        [JsonProperty("available")]
        public bool Available { set; get; }

        /// <summary>
        /// Index of the adapter the settings were read from.
        /// </summary>
        [JsonProperty("NICIndex")]
        public int NICIndex { set; get; }

        [JsonProperty("NICName")]
        public string NICName { set; get; }

        [JsonProperty("NICMac")]
        public string NICMac { set; get; }

        [JsonProperty("OutboundIPV4")]
        public string OutboundIPV4 { set; get; }

        [JsonProperty("DNS")]
        public List<string> DNS { set; get; }

        [JsonProperty("PPPoE")]
        public bool PPPoE { set; get; }

        [JsonProperty("IPV4")]
        public List<IPV4Info> IPV4 { set; get; }

        //IPv6 对于 Windows 专属
        [JsonProperty("IPV6")]
        public List<IPV6Info> IPV6 { set; get; }
    }

    /// <summary>
    /// 关闭 Ipv6响应实体
    /// </summary>
    public class DisableIPv6ResultInfo
    {
        /// <summary>
        /// true 关闭Ipv6成功  false 关闭Ipv6失败
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// true 需要重启 false 不需要重启
        /// </summary>
        [JsonProperty("need_reboot")]
        public bool NeedReboot { get; set; }
    }
}
