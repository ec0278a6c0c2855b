using NorviLio.Exceptions;
using NorviLio.Model;

namespace NorviLio.Helpers
{
    /// <summary>
    /// Reply envelope from the web interface; data carries the typed payload and may be default
    /// when the call failed.
    /// </summary>
    public class APIResponse<T>
    {
        public Headers headers
        {
            get; set;
        }
        public string error
        { 
            get; set; 
        }

        public string errorMsg
        {
            get; set;
        }
        public int code
        {
            get; set;
        }
        public T data;
        public ApiAgentError ApiAgentError { get; set; }
        public bool isErrorConsumed;

        /// <summary>
        /// Null on success; otherwise the error as an exception, carrying the reply's upgrade
        /// request (APIUpgradeError) when there is one.
        /// </summary>
        public ApiAgentErrorException GetApiAgentException()
        {
            if (ApiAgentError == ApiAgentError.OK)
            {
                return null;
            }

            return new ApiAgentErrorException(ApiAgentError, (data as Body_of_API_Base)?.Upgrade);
        }
    }
}
