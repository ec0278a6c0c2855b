/*
 * Reads freeze-redirection values from the nested Data object, falling back to the top-level GID
 * and RID when Data or its value is null; JSON serialization skips all three.
 */
using Newtonsoft.Json;

namespace NorviLio.Model
{
    public class Body_of_freeze_redirection_API : Body_of_API_Base
    {
        [JsonIgnore]
        public string FreezeGID => this.Data?.GID ?? GID;

        [JsonIgnore]
        public string FreezeRID => this.Data?.RID ?? RID;

        [JsonIgnore]
        public string RedirectUrl => this.Data?.RedirectUrl;

    }
}
