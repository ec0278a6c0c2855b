/*
 * Defines the JSON payloads sent with GA4 events, using Newtonsoft property names. Every payload
 * except the purchase one reads rid from MainViewModel.Instance at the moment it is serialized, so
 * the view model must exist by then. App id and version are copied from the app environment when
 * each object is built. The performance payload flattens a nested monitor record into plain
 * integer counters.
 */
using NorviLio.ViewModel;
using Newtonsoft.Json;

using NorviLio.Helpers;
using Microsoft.VisualBasic;

namespace NorviLio.Service
{
    /// <summary>
    /// Built by GA4Service.TraceScreenEvent. Previous and Interval stay null for the first screen
    /// of a run.
    /// </summary>
    public class GA4_Screen_Param
    {
        [JsonProperty("engagement_time_msec")]
        public long EngagementTimeMsec { get; set; }
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("screen")]
        public string Screen { get; set; }
        [JsonProperty("previous")]
        public string Previous { get; set; }
        /// <summary>
        /// Nullable so the first screen can leave it empty. It has no ShouldSerialize method, so
        /// under default settings a null is still written as "interval": null.
        /// </summary>
        [JsonProperty("interval")]
        public long? Interval { get; set; }
        /// <summary>
        /// Getter only, so it is read again every time it is accessed, including during
        /// serialization.
        /// </summary>
        [JsonProperty("rid")]
        public string RId { get { return MainViewModel.Instance.RID; } }

        [JsonProperty("app_id")]
        public string AppId { get; set; } = AppEnvHelper.GetAppEnv().ClientPackage;

        [JsonProperty("app_version")]
        public string AppVersion { get; set; } = AppEnvHelper.GetAppEnv().MarketingVersion;

        //JsonConvert自带本身提供了一个解决方案，就是提供了ShouldSerializeXXXX()和 XXXXX是你要序列化的属性名。
        public bool ShouldSerializePrevious()
        {
            // Leaves previous out of the JSON when it is null or empty.
            return !string.IsNullOrEmpty(Previous);
        }
    }

    public class GA4_API_Success_LoginParam
    {
        [JsonProperty("engagement_time_msec")]
        public long EngagementTimeMsec { get; set; }
        /// <summary>
        /// Written under a capitalized key, unlike rid and the other lowercase keys in this
        /// payload.
        /// </summary>
        [JsonProperty("Returner")]
        public int Returner { get; set; }
        [JsonProperty("rid")]
        public string RId { get { return MainViewModel.Instance.RID; } }

        [JsonProperty("app_id")]
        public string AppId { get; set; } = AppEnvHelper.GetAppEnv().ClientPackage;

        [JsonProperty("app_version")]
        public string AppVersion { get; set; } = AppEnvHelper.GetAppEnv().MarketingVersion;

        public GA4_API_Success_LoginParam(int returner, long engagementTime)
        {
            EngagementTimeMsec = engagementTime;
            Returner = returner;
        }
    }

    public class GA4_API_PerformanceParam
    {
        [JsonProperty("engagement_time_msec")]
        public long EngagementTimeMsec { get; set; }
        [JsonProperty("Endpoint")]
        public string Endpoint { get; set; }
        [JsonProperty("List_Idle")]
        public int List_Idle { get; set; }
        [JsonProperty("List_Checking")]
        public int List_Checking { get; set; }
        [JsonProperty("List_Available")]
        public int List_Available { get; set; }
        [JsonProperty("List_Disabled")]
        public int List_Disabled { get; set; }
        [JsonProperty("List_Host")]
        public int List_Host { get; set; }
        [JsonProperty("Scan_IP")]
        public int Scan_IP { get; set; }
        [JsonProperty("Scan_Host")]
        public int Scan_Host { get; set; }
        // 结果：api-fail（调用失败）：(清空)
        // api-success:List为空：0.0.0.0
        // api-success:List最优结果：有限ip or host  + 状态
        // api-success:set list last time：上次save list ip or host  + 状态
        // api-success:last list last time：上次连接 ip or host
        // api-success：assigned ip和host list为空：0.0.0.0
        // api-success：无List具体原因：日志

        [JsonProperty("Result")]
        public string Result { get; set; }

        [JsonProperty("Time")]
        public int Time { get; set; }

        [JsonProperty("rid")]
        public string RId { get { return MainViewModel.Instance.RID; } }

        [JsonProperty("app_id")]
        public string AppId { get; set; } = AppEnvHelper.GetAppEnv().ClientPackage;

        [JsonProperty("app_version")]
        public string AppVersion { get; set; } = AppEnvHelper.GetAppEnv().MarketingVersion;

        /// <summary>
        /// Reads nested members without null checks, so monitorInfo and its Count, Count.Ip, Scan
        /// and Time parts must all be set, or a NullReferenceException is thrown.
        /// </summary>
        public GA4_API_PerformanceParam(Model.MonitorInfo monitorInfo, long engagementTime)
        {
            EngagementTimeMsec = engagementTime;

            Endpoint = monitorInfo.Endpoint;
            List_Idle = monitorInfo.Count.Ip.Idle;
            List_Checking = monitorInfo.Count.Ip.Checking;
            List_Available = monitorInfo.Count.Ip.Available;
            List_Disabled = monitorInfo.Count.Ip.Disabled;
            List_Host = monitorInfo.Count.Host;
            Scan_IP = monitorInfo.Scan.Ip;
            // The Sni count is reported under the Scan_Host key.
            Scan_Host = monitorInfo.Scan.Sni;
            Result = monitorInfo.Result;
            // Time takes the Data member of the monitor's time record.
            Time = monitorInfo.Time.Data;
        }
    }

    /// <summary>
    /// The only payload without rid or engagement time. Origin is the only value the caller
    /// supplies.
    /// </summary>
    public class GA4_Purchase_Param
    {
        [JsonProperty("origin")]
        public string Origin { get; set; }

        [JsonProperty("app_id")]
        public string AppId { get; set; } = AppEnvHelper.GetAppEnv().ClientPackage;

        [JsonProperty("app_version")]
        public string AppVersion { get; set; } = AppEnvHelper.GetAppEnv().MarketingVersion;

        public GA4_Purchase_Param(string origin)
        {
            Origin = origin;
        }
    }
}
