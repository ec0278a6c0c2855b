/*
 * Keeps process-wide client state as one Newtonsoft-serializable object. Each value lives in a
 * private field tagged with JsonProperty, and its public wrapper carries JsonIgnore, so the value
 * is written once under the field's key. Instance returns whatever SetInstance last stored, and it
 * is null until SetInstance is first called. Values missing from the JSON keep the field
 * initializers as defaults. The per-version install flags sit in a dictionary that is created
 * lazily by both of its accessors.
 */
using NorviLio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utils;

namespace NorviLio.Model
{
    public class DLLCacheData
    {
        /// <summary>
        /// Filled only through the CurrentLetsAccount setter, and persisted under the "account"
        /// key.
        /// </summary>
        [JsonProperty("account")]
        LetsAccount _currentLetsAccount = null;

        //RoutingType
        [JsonProperty("RoutingType")]
        RoutingTypes _dnsRoutingType = RoutingTypes.OutsideTheMainland;

        static object locker = new object();
        [JsonProperty("VPNSelectNode")]
        string _VPNSelectNode = "00";
        static DLLCacheData _instance = null;
        public static DLLCacheData Instance
        {
            get
            {
                return _instance;
            }
            private set
            {

            }
        }
        /// <summary>
        /// A null argument is replaced by a new DLLCacheData with default fields, so Instance is
        /// non-null after any call. A non-null argument is stored as is.
        /// </summary>
        public static void SetInstance(DLLCacheData instance)
        {
            _instance = instance;
            if (_instance == null)
            {
                _instance = new DLLCacheData();

            }
        }

        [JsonIgnore]
        public LetsAccount CurrentLetsAccount
        {
            get
            {
                return _currentLetsAccount;
            }
            // Stores what JsonUtils.FromJSON returns for the JSON text of value, not the argument
            // itself. Later edits to the caller's object therefore do not reach the stored one
            // unless FromJSON hands back that same object.
            set
            {
                _currentLetsAccount = JsonUtils.FromJSON<LetsAccount>(JsonUtils.ToJSON(value));
            }
        }

        /// <summary>
        /// RoutingType 网络路线
        /// </summary>
        [JsonIgnore]
        public RoutingTypes DNSRoutingType
        {
            get
            {
                return _dnsRoutingType;
            }
            set
            {
                _dnsRoutingType = value;
            }
        }

        /// <summary>
        /// VPNSelectNode 选择的节点地区
        /// </summary>
        [JsonIgnore]
        public string VPNSelectNode
        {
            get
            {
                return _VPNSelectNode;
            }
            set
            {
                _VPNSelectNode = value;
            }
        }

        [JsonProperty("CurrentWindowState")]
        System.Windows.WindowState _currentWindowState = System.Windows.WindowState.Maximized;

        //进入main页面
        [JsonProperty("IsEnterMainDirectly")]
        bool _isEnterMainDirectly = false;
        [JsonIgnore]
        public bool IsEnterMainDirectly
        {
            get
            {
                return _isEnterMainDirectly;
            }
            set
            {
                _isEnterMainDirectly = value;
            }
        }

        [JsonProperty("IsHasLinkedSuccess")]
        bool _isHasLinkedSuccess = false;
        [JsonIgnore]
        public bool IsHasLinkedSuccess
        {
            get
            {
                return _isHasLinkedSuccess;
            }
            set
            {
                _isHasLinkedSuccess = value;
            }
        }

        // VPN连接状态
        [JsonProperty("IsVPNConnected")]
        bool _isVPNConnected = false;
        [JsonIgnore]
        public bool IsVPNConnected
        {
            get
            {
                return _isVPNConnected;
            }
            set
            {
                _isVPNConnected = value;
            }
        }

        // PushClientChannelId
        [JsonProperty("PubnubChannelId")]
        string _pushClientChannelId = null;
        [JsonIgnore]
        public string PushClientChannelId
        {
            get
            {
                return _pushClientChannelId;
            }
            set
            {
                _pushClientChannelId = value;
            }
        }

        [JsonIgnore]
        public System.Windows.WindowState CurrentWindowState
        {
            get
            {
                return _currentWindowState;
            }
            set
            {
                _currentWindowState = value;
            }
        }

        [JsonProperty("IsAppIsInstalled")]
        bool _isAppIsInstalled = false;

        [JsonIgnore]
        public bool IsAppIsInstalled
        {
            get
            {
                return _isAppIsInstalled;
            }
            set
            {
                _isAppIsInstalled = value;
            }
        }

        [JsonProperty("IsAppIsInstalledWithVersion")]
        Dictionary<string, bool> _isAppIsInstalledWithVersion = null;
        /// <summary>
        /// Returns true only when the stored flag is new or changed. On a fresh cache, ("1.0",
        /// true) returns true, repeating it returns false, and ("1.0", false) then returns true. A
        /// null version throws from the dictionary.
        /// </summary>
        public bool SetAppVersionInstalled(string version, bool isInstalled)
        {
            Boolean needUpdate = false;
            if (_isAppIsInstalledWithVersion == null)
            {
                _isAppIsInstalledWithVersion = new Dictionary<string, bool>();
            }
            if (_isAppIsInstalledWithVersion.ContainsKey(version))
            {
                if (_isAppIsInstalledWithVersion[version] != isInstalled)
                {
                    _isAppIsInstalledWithVersion[version] = isInstalled;
                    needUpdate = true;

                }
            }
            else
            {
                _isAppIsInstalledWithVersion[version] = isInstalled;
                needUpdate = true;
            }
            return needUpdate;
        }

        /// <summary>
        /// A version never set reads as false, the same as one explicitly set to false.
        /// </summary>
        public bool GetAppVersionInstalled(string version)
        {
            if (_isAppIsInstalledWithVersion == null)
            {
                _isAppIsInstalledWithVersion = new Dictionary<string, bool>();
            }

            if (_isAppIsInstalledWithVersion.ContainsKey(version))
            {
                return _isAppIsInstalledWithVersion[version];
            }

            return false;
        }

        /// <summary>
        /// NullValueHandling.Ignore leaves the HardwareInfo key out of the output while the field
        /// is null.
        /// </summary>
        [JsonProperty("HardwareInfo", NullValueHandling = NullValueHandling.Ignore)]
        HardWareInfo _hardWareInfo = null;
        [JsonIgnore]
        public HardWareInfo HardWareInfo
        {
            get
            {
                return _hardWareInfo;
            }
            set
            {
                _hardWareInfo = value;
            }
        }

        /// <summary>
        /// Carries JsonIgnore on the field too, so it is never persisted and starts false on every
        /// instance.
        /// </summary>
        [JsonIgnore]
        bool _isUpdateHardwareInfo = false;
        [JsonIgnore]
        public bool IsUpdateHardwareInfo
        {
            get
            {
                return _isUpdateHardwareInfo;
            }
            set
            {
                if (_isUpdateHardwareInfo != value)
                {
                    _isUpdateHardwareInfo = value;
                }
            }
        }

        [JsonProperty("UploadAdCampaignInfo")]
        string _uploadAdCampaignInfo;
        [JsonIgnore]
        public string UploadAdCampaignInfo
        {
            get
            {
                return _uploadAdCampaignInfo;
            }
            set
            {
                _uploadAdCampaignInfo = value;
            }
        }

        [JsonProperty("FreeTrialInfo")]
        FreeTrialInfo _freeTrialInfoData = null;
        [JsonIgnore]
        public FreeTrialInfo FreeTrialInfoData
        {
            get
            {
                return _freeTrialInfoData;
            }
            set
            {
                _freeTrialInfoData = value;
            }
        }

        [JsonProperty("CampaignAttribute")]
        CampaignAttribute _campaignAttributeData = null;
        [JsonIgnore]
        public CampaignAttribute CampaignAttributeData
        {
            get
            {
                return _campaignAttributeData;
            }
            set
            {
                _campaignAttributeData = value;
            }
        }
    }

    /// <summary>
    /// Holds the free-trial bookkeeping stored under DLLCacheData's FreeTrialInfo key: two DateTime
    /// stamps and two integer counters.
    /// </summary>
    public class FreeTrialInfo
    {
        [JsonProperty("LastestTryFreeTrialTime")]
        public DateTime LastestTryFreeTrialTime { set; get; }

        [JsonProperty("LastestOpenAppTime")]
        public DateTime LastestOpenAppTime { set; get; }

        [JsonProperty("TodayReceivePersonCount")]
        public int TodayReceivePersonCount { set; get; }

        [JsonProperty("AccumulativeGiveHours")]
        public int AccumulativeGiveHours { set; get; }
    }
}
