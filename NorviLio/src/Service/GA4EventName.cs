/*
 * String constants used as GA4 event names and as screen names. GA4Service sends the screens event
 * with one of the GA4ScreenPageName values as its screen field.
 */
using Newtonsoft.Json;

namespace NorviLio.Service
{
    public class GA4EventName
    {
        public const string API_Success_Login = "API_Success_Login";
        public const string API_Performance = "API_Performance";
        public const string screens = "screens";
        public const string Screen_Purchase = "Screen_Purchase";
    }

    public class GA4ScreenPageName
    {
        /// <summary>
        /// TraceScreenEvent compares these values with the last name it sent, so sending the same
        /// value twice in a row sends nothing the second time.
        /// </summary>
        public const string Splash = "splash";
        public const string Main = "main";
        public const string Country = "country";
        public const string Referral = "referral";
        public const string FreeTrial = "free-trial";
        public const string Message = "message";
        public const string Settings = "settings";
        public const string AccountGuide = "account-unlogin";
        public const string Account = "account";
        public const string AccountLogin = "account-login";
        public const string AccountRegister = "account-register";
        public const string AccountSettings = "account-settings";
        public const string AccountDelete = "account-delete";
        public const string AccountPassword = "account-password";
        public const string Background = "background";
        public const string MembershipFreeze = "membership-freeze";
    }
}
