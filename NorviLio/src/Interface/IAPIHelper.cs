using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using System;
using System.Threading.Tasks;

namespace NorviLio.Interface
{
    /// <summary>
    /// The client's calls to its service, made through the SDK's API agent, and the client state
    /// the SDK keeps for it (the cache and the node list). Each call ends in an APIResponse whose
    /// data is the reply's body, or null when none could be read.
    /// </summary>
    public interface IAPIHelper
    {
        /// <summary>
        /// Adds a handler that sees each failed call's ApiAgentErrorException before the caller
        /// does; the response then reports isErrorConsumed. A handler that sets IsRetryAPI has the
        /// call made again.
        /// </summary>
        void AppendOnApiAgentError(Func<Exception, Task> onApiAgentError);

        DLLCacheData GetDllCacheData();

        void SaveCacheData(DLLCacheData data);

        SDKNodesData GetNodeCountryList();

        /// <summary>
        /// fromAPI tells the SDK whether the list came from the service or is the built-in one.
        /// </summary>
        void SaveNodeCountryList(Body_of_nodes_API data, bool fromAPI = false);

        /// <summary>
        /// Writes a line into the SDK's log, which a log upload sends.
        /// </summary>
        void writeWinLog(string message);

        void WindowsNetworkChanged();

        Task<APIResponse<Body_of_device_API>> RegisterDeviceWithAlias(string alias, string manufacturer, string model, InstallType installType);

        Task<APIResponse<Body_of_device_API>> GetRegisterDeviceInfo(bool silentFlag = false);

        Task<APIResponse<Body_of_device_API>> SendDeviceAttributeCommand(CampaignAttribute campaignAttribute);

        Task<APIResponse<Body_of_device_API>> ConnectInviterToDevice(string inviterCode);

        Task<APIResponse<Body_of_user_API>> GetRequesOfGetAccountInfo();

        Task<APIResponse<Body_of_upgrade_API>> GetRequesAppUpgradeInfo(bool silentFlag = false);

        Task<APIResponse<Body_of_freetrial_API>> EnsureTrial(string rid);

        Task<APIResponse<Body_of_imageDialog_API>> GetRequesGetExtraResourceOfApp(string resourceName);

        Task<APIResponse<Body_of_invite_API>> GetRequesOfInviterInfo(string region);

        Task<APIResponse<Body_of_message_API>> GetRequesGetBrodcastInfo(bool silentFlag = false);

        /// <summary>
        /// A list the service gives is saved into the SDK, which connects only to its nodes.
        /// </summary>
        Task<APIResponse<Body_of_nodes_API>> GetRequesOfNodesCommand(bool silentFlag = false);

        Task<APIResponse<Body_of_freeze_redirection_API>> GetRequestOfFreezeRedirectionInfo();

        /// <summary>
        /// The official pay page (redirect_url).
        /// </summary>
        Task<APIResponse<Body_of_official_pay_API>> GetRequesOfOfficialPayInfo();

        /// <summary>
        /// Sends the logs; null for an upload the user asked for, else the reason of an automatic
        /// one.
        /// </summary>
        Task<APIResponse<Body_of_log_API>> ExecUploadLogAsync(AutoLogTypes? autoLogType);

        /// <summary>
        /// Binds this device to the account; needBind asks the service to bind it where it would
        /// refuse (the retry after status 106 or 107).
        /// </summary>
        Task<APIResponse<Body_of_device_API>> Login(string username, string password, bool needBind);

        Task<APIResponse<Body_of_user_API>> Register(string username, string password);

        /// <summary>
        /// Removes a device (this one logs it out) from the account.
        /// </summary>
        Task<APIResponse<Body_of_common_API>> RemoveDevice(string gid);

        Task<APIResponse<Body_of_common_API>> DeleteAccount(string username, string password);

        Task<APIResponse<Body_of_PasswordChange_API>> ChangePassword(string password);
    }
}
