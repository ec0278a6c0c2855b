/*
 * Holds the free-trial API response: a numeric status, an error text, and gid and rid strings.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_freetrial_API : Body_of_API_Base
    {
        public int status { get; set; }
        public string error { get; set; }
        public string gid { get; set; }
        public string rid { get; set; }
    }
}
