/*
 * Extends the shared API body with one field, read from the JSON key redirect_url into
 * Redirect_url.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_official_pay_API : Body_of_API_Base
    {
        /// <summary>
        /// 官网支付页面
        /// </summary>
        [JsonProperty("redirect_url")]
        public string Redirect_url { get; set; }
    }
}
