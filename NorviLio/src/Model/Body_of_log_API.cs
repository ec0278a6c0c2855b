/*
 * Adds an integer ErrorCode with no JsonProperty name to the base response.
 */
namespace NorviLio.Model
{
    public class Body_of_log_API : Body_of_API_Base
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }

    }
}
