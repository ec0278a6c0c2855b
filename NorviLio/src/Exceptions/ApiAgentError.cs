using System.ComponentModel;

namespace NorviLio.Exceptions
{
    /// <summary>
    /// The outcome of an API call through the SDK's agent. OK is success; each other member is a
    /// kind of failure the error handlers tell apart.
    /// </summary>
    public enum ApiAgentError
    {
        [Description("ok")]
        OK = 0,

        [Description("network")]
        Network,

        [Description("server")]
        Server,

        [Description("params")]
        Params,

        [Description("changed")]
        Changed,

        [Description("upgrade")]
        Upgrade,

        [Description("ignore")]
        Ignore,

        [Description("unknown")]
        Unknown,
    }
}
