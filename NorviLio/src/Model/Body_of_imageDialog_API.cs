/*
 * Adds a dialog key, read as an ImageDialog, to the base response fields.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_imageDialog_API: Body_of_API_Base
    {
        [JsonProperty("dialog")]
        public ImageDialog Dialog { get; set; }
    }
}
