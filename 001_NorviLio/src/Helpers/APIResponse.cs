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
    }
}
