/*
 * Reads a nested monitor report: an endpoint and a result string, an integer took value, and three
 * groups of integer counters. Those groups are IP states plus a host count, scan counts for ip and
 * sni, and tcp, tls and data timings.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class MonitorInfo
    {
        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty("count")]
        public CountInfo Count { get; set; }
        
        [JsonProperty("scan")]
        public ScanInfo Scan { get; set; }
        
        [JsonProperty("time")]
        public TimeInfo Time { get; set; }
        
        [JsonProperty("took")]
        public int Took { get; set; }
        
        [JsonProperty("result")]
        public string Result { get; set; }
    }

    public class CountInfo
    {
        /// <summary>
        /// Here the ip key is an object of four state counts, while ScanInfo reads the same key as
        /// a single int.
        /// </summary>
        [JsonProperty("ip")]
        public IpInfo Ip { get; set; }
        
        [JsonProperty("host")]
        public int Host { get; set; }
    }

    public class IpInfo
    {
        [JsonProperty("idle")]
        public int Idle { get; set; }
        
        [JsonProperty("checking")]
        public int Checking { get; set; }
        
        [JsonProperty("available")]
        public int Available { get; set; }
        
        [JsonProperty("disabled")]
        public int Disabled { get; set; }
    }

    public class ScanInfo
    {
        [JsonProperty("ip")]
        public int Ip { get; set; }
        
        [JsonProperty("sni")]
        public int Sni { get; set; }
    }

    public class TimeInfo
    {
        [JsonProperty("tcp")]
        public int Tcp { get; set; }
        
        [JsonProperty("tls")]
        public int Tls { get; set; }
        
        [JsonProperty("data")]
        public int Data { get; set; }
    }
}
