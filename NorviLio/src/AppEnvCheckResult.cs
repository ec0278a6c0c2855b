using System;

namespace NorviLio
{
    /// <summary>
    /// The outcome of one AppEnvCheck check: success, or the warning to show with its help link,
    /// the action that stores the user's "don't show again" and the registry key of that flag.
    /// </summary>
    public class AppEnvCheckResult
    {
        public bool IsSuccess { get; set; }
        public string TipTitle { get; set; }
        public string TipContent { get; set; }
        public string HelpUrl { get; set; }
        public Action NotShowAgainAction { get; set; }
        public string RegisterKey { get; set; }

        public AppEnvCheckResult(bool isSuccess, string tipTitle, string tipContent, Action notShowAgainAction)
            : this(isSuccess, tipTitle, tipContent, null, notShowAgainAction)
        {
        }

        public AppEnvCheckResult(bool isSuccess, string tipTitle = null, string tipContent = null, string helpUrl = null, Action notShowAgainAction = null, string registerKey = null)
        {
            IsSuccess = isSuccess;
            TipTitle = tipTitle;
            TipContent = tipContent;
            HelpUrl = helpUrl;
            NotShowAgainAction = notShowAgainAction;
            RegisterKey = registerKey;
        }
    }
}
