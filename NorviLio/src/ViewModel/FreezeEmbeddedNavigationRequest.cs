using System;

namespace NorviLio.ViewModel
{
    /// <summary>
    /// Represents a navigation request emitted by the freeze embedded view.
    /// </summary>
    public class FreezeEmbeddedNavigationRequest : EventArgs
    {
        /// <summary>
        /// Both values are kept as given, and nothing here checks them for null or validates them.
        /// </summary>
        public FreezeEmbeddedNavigationRequest(string redirectUrl, string initContextJson)
        {
            RedirectUrl = redirectUrl;
            InitContextJson = initContextJson;
        }

        public string RedirectUrl { get; }

        public string InitContextJson { get; }
    }
}
