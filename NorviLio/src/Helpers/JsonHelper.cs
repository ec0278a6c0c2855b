using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorviLio.Helpers
{
    /// <summary>
    /// The JSON configurations DLLHelper hands to the SDK: the init config, the tunnel config and
    /// the API warm-up config.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// The config of LowlevelInit and LibInit. "client"."disable_ipv6" is the one value
        /// DLLHelper leaves out of the copy it logs.
        /// </summary>
        public static string MakeInitParam(string osVersion, string uiLanguage, string appVersion, string clientPackage,
            string logFile, string logLevel, bool disableIPv6, string bundleId, string apiEnv)
        {
            return new JObject
            {
                ["os"] = new JObject { ["version"] = osVersion, ["language"] = uiLanguage },
                ["client"] = new JObject
                {
                    ["version"] = appVersion,
                    ["package"] = clientPackage,
                    ["bundle_id"] = bundleId,
                    ["disable_ipv6"] = disableIPv6,
                },
                ["log"] = new JObject { ["file"] = logFile, ["level"] = logLevel },
                ["api"] = new JObject { ["env"] = apiEnv },
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// The config of OpenVPN and UpdateConfig: the node's country code ("00" = smart connect)
        /// and whether traffic is routed automatically (RoutingTypes.Auto) or all through the VPN.
        /// </summary>
        public static string MakeOpenVPNParam(string node, bool isAuto)
        {
            return new JObject { ["node"] = node, ["auto_routing"] = isAuto }.ToString(Formatting.None);
        }

        /// <summary>
        /// A DNS server the SDK's API agent may ask.
        /// </summary>
        public class AgentDNS
        {
            [JsonProperty("ip")]
            public string Ip { get; }

            [JsonProperty("port")]
            public string Port { get; }

            [JsonProperty("protocol")]
            public string Protocol { get; }

            public AgentDNS(string ip, string port, string protocol)
            {
                Ip = ip;
                Port = port;
                Protocol = protocol;
            }
        }

        /// <summary>
        /// One API host and the addresses to reach it at.
        /// </summary>
        public class HostnameConfigNode
        {
            [JsonProperty("hostname")]
            public string Hostname { get; }

            [JsonProperty("ips")]
            public List<string> Ips { get; }

            public HostnameConfigNode(string hostname, List<string> ips)
            {
                Hostname = hostname;
                Ips = ips;
            }
        }

        /// <summary>
        /// The hosts of the three API classes ("classify" of a request).
        /// </summary>
        public class HostnameConfig
        {
            [JsonProperty("init")]
            public HostnameConfigNode Init { get; }

            [JsonProperty("purchase")]
            public HostnameConfigNode Purchase { get; }

            [JsonProperty("general")]
            public HostnameConfigNode General { get; }

            public HostnameConfig(HostnameConfigNode init, HostnameConfigNode purchase, HostnameConfigNode general)
            {
                Init = init;
                Purchase = purchase;
                General = general;
            }
        }

        /// <summary>
        /// The config of WarmAPI.
        /// </summary>
        public class WarmAPIConfig
        {
            [JsonProperty("hostnames")]
            public HostnameConfig Hostnames { get; }

            [JsonProperty("agent_dns")]
            public List<AgentDNS> AgentDNSList { get; }

            [JsonProperty("is_installed")]
            public bool IsInstalled { get; }

            public WarmAPIConfig(HostnameConfig hostnames, List<AgentDNS> agentDNS, bool isInstalled)
            {
                Hostnames = hostnames;
                AgentDNSList = agentDNS;
                IsInstalled = isInstalled;
            }
        }
    }
}
