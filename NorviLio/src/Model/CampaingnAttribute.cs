/*
 * Maps a campaign's JSON attributes into a Status part with one flag and a Content part with two
 * strings, all defaulting to non-null values when keys are absent.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
	public class CampaignAttribute
    {
        [JsonProperty("Status")]
        public CampaingnStatus Status { get; set; } = new CampaingnStatus();
        [JsonProperty("Content")]
        public CampaingnContent Content { get; set; } = new CampaingnContent();
    }

    public class CampaingnStatus
    {
        [JsonProperty("self")]
        public bool Self { get; set; }

    }

    public class CampaingnContent
    {
        [JsonProperty("c")]
        public string TimeStamp { get; set; } = "";

        [JsonProperty("self")]
        public string Self { get; set; } = "";


    }
}
