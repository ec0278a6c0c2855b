/*
 * Maps a JSON object with a date string and an integer expire value.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Headers
    {
        [JsonProperty("date")]
        public string Date { get; set; }
        
        [JsonProperty("expire")]
        public int Expire { get; set; }
    }
}
