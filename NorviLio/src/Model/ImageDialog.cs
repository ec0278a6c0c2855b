/*
 * Holds the dialog read from Body_of_imageDialog_API: an image id, base64 image text, a URL, an
 * image type and a redirection string.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class ImageDialog
    {
        [JsonProperty("image_id")]
        public string Image_id { get; set; }

        [JsonProperty("base64_image")]
        public string Base64_image { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("image_type")]
        public string Image_type { get; set; }

        [JsonProperty("redirection")]
        public string Redirection { get; set; }
    }
}
