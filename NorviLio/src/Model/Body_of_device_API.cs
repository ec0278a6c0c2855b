using NorviLio.Helpers;
using NorviLio.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using Utils;

namespace NorviLio.Model
{
    /// <summary>
    /// Device API response. Its fields are copied onto the cached account by MergeIntoLetsAccount.
    /// </summary>
    public class Body_of_device_API : Body_of_API_Base
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        // Expiration end date
        [JsonProperty("edate")]
        public long Edate { get; set; }

        // plan
        [JsonProperty("level")]
        public string Level { get; set; }

        // 上次订阅的计划
        // Previous plan the user subscribed.
        // Used to track the user conversion between plans.
        [JsonProperty("previous_level")]
        public string Previous_level { get; set; }

        // whether the user ever paied  
        [JsonProperty("purchased")]
        public bool Purchased { get; set; }

        [JsonProperty("log_level")]
        public string Log_level { get; set; }

        [JsonProperty("auto_log")]
        public List<string> Auto_log { get; set; }

        /// <summary>
        ///  apple url schemes     PackageName
        /// </summary>
        [JsonProperty("check_apps")]
        public List<string> Check_apps { get; set; }

        [JsonProperty("dialog_banner")]
        public string Dialog_banner { get; set; }

        // indicate where the user come from.
        [JsonProperty("country")]
        public string CountryLocal { get; set; }

        // the routing strategy for each SNI domains.
        // If the SNI domains not in this whitelist, should route requests randomly
        // (to overseas)
        [JsonProperty("whitelist")]
        public List<string> Whitelist { get; set; }

        // registered time, up to 1 week ago.
        [JsonProperty("register_time")]
        public double RegisterTime { get; set; }

        [JsonProperty("dialog")]
        public NorviLio.Model.Dialog DialogData { get; set; }

        /// <summary>
        /// Overwrites every listed field, including with nulls or zeros from the response. A null
        /// account is replaced by a new one, and the same instance is returned.
        /// </summary>
        public LetsAccount MergeIntoLetsAccount(LetsAccount letsAccount)
        {
            if (letsAccount == null)
            {
                letsAccount = new LetsAccount();
            }
            letsAccount.GID = this.GID;
            letsAccount.RID = this.RID;
            letsAccount.Username = this.Username;
            letsAccount.Edate = this.Edate;
            letsAccount.Level = this.Level;
            letsAccount.Previous_level = this.Previous_level;
            letsAccount.Purchased = this.Purchased;
            // Domain comes from the nested Data object and becomes null when Data is absent.
            letsAccount.Domain = this.Data?.Domain;
            letsAccount.Log_level = this.Log_level;
            letsAccount.Auto_log = this.Auto_log;
            letsAccount.Check_apps = this.Check_apps;
            letsAccount.Dialog_banner = this.Dialog_banner;
            letsAccount.CurrentCountryLocal = this.CountryLocal;
            // RegisterTime arrives as Unix seconds, e.g. 86400 converts to one day after the
            // epoch.
            letsAccount.RegisterTime = UnixTimeHelper.ConvertUnixSecondsToDateTime(this.RegisterTime);
            return letsAccount;
        }
    }

    public class DeviceDomain
    {
        // The URL of help article for debugging.  None if no debugging available.
        [JsonProperty("help")]
        public string Help { get; set; }

        // options for domain encryption.
        // The current client client should try to use later generation,
        // if not available, use the ealier instead.
        [JsonProperty("snihost")]
        public List<string> Snihost { get; set; }

        // Indicate the service type. (streaming or normal)
        // If streaming, the client should indicate user use our strandard VPN functions.
        [JsonProperty("media")]
        public string Media { get; set; }
    }
}
