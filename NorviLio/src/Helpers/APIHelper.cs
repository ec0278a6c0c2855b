using NorviLio.Logging;
using NorviLio.Exceptions;
using NorviLio.Interface;
using NorviLio.Model;
using NorviLio.Service;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace NorviLio.Helpers
{
    /// <summary>
    /// IAPIHelper over the SDK: a call is a JSON request {"classify", "method", "path", "body"}
    /// handed to DLLInterface.CallAPI under its own refnum; its result is read once IsDone, then
    /// destroyed. classify picks the agent's class of service: "init" registers the device,
    /// "purchase" is the membership's (trial, pay page), "general" is every other call.
    /// </summary>
    public class APIHelper : IAPIHelper
    {
        private static int lastRefnum;

        private readonly List<Func<Exception, Task>> onApiAgentErrors = new List<Func<Exception, Task>>();

        public void AppendOnApiAgentError(Func<Exception, Task> onApiAgentError)
        {
            onApiAgentErrors.Add(onApiAgentError);
        }

        public DLLCacheData GetDllCacheData()
        {
            return DLLInterface.GetDllCacheData();
        }

        public void SaveCacheData(DLLCacheData data)
        {
            DLLInterface.SaveDllCacheData(data);
        }

        public SDKNodesData GetNodeCountryList()
        {
            return DLLInterface.GetNodeCountryList();
        }

        public void SaveNodeCountryList(Body_of_nodes_API data, bool fromAPI = false)
        {
            DLLInterface.SaveNodeCountryList(data, fromAPI ? 1 : 0);
        }

        public void writeWinLog(string message)
        {
            DLLInterface.WriteLog(LogLevel.INFO.ToDescriptionString(), message);
        }

        /// <summary>
        /// The hosts and addresses the agent picked for each class may not hold on the new network:
        /// each class starts afresh.
        /// </summary>
        public void WindowsNetworkChanged()
        {
            foreach (string classify in new[] { "init", "purchase", "general" })
            {
                DLLInterface.APIAgentResetData(classify);
            }
        }

        // Which calls hand their errors to the handlers: not those whose caller shows its own
        // (registration at start, the log upload), nor the silent ones (silentFlag, and the
        // background uploads and fetches whose failure only leaves things as they were).

        public Task<APIResponse<Body_of_device_API>> RegisterDeviceWithAlias(string alias, string manufacturer, string model, InstallType installType)
        {
            return CallAsync<Body_of_device_API>("init", APIMethod.POST, "/device",
                new { alias, manufacturer, model, install_type = installType.ToString() }, notify: false);
        }

        public Task<APIResponse<Body_of_device_API>> GetRegisterDeviceInfo(bool silentFlag = false)
        {
            return CallAsync<Body_of_device_API>("general", APIMethod.GET, "/device", notify: !silentFlag);
        }

        public Task<APIResponse<Body_of_device_API>> SendDeviceAttributeCommand(CampaignAttribute campaignAttribute)
        {
            return CallAsync<Body_of_device_API>("general", APIMethod.POST, "/device/promotion", campaignAttribute.Content, notify: false);
        }

        public Task<APIResponse<Body_of_device_API>> ConnectInviterToDevice(string inviterCode)
        {
            return CallAsync<Body_of_device_API>("general", APIMethod.POST, "/device/inviter", new { code = inviterCode });
        }

        public Task<APIResponse<Body_of_user_API>> GetRequesOfGetAccountInfo()
        {
            return CallAsync<Body_of_user_API>("general", APIMethod.GET, "/user");
        }

        public Task<APIResponse<Body_of_upgrade_API>> GetRequesAppUpgradeInfo(bool silentFlag = false)
        {
            return CallAsync<Body_of_upgrade_API>("general", APIMethod.GET, "/app/upgrade", notify: !silentFlag);
        }

        public Task<APIResponse<Body_of_freetrial_API>> EnsureTrial(string rid)
        {
            return CallAsync<Body_of_freetrial_API>("purchase", APIMethod.POST, "/users/%s/ensure-trial", pathArg: rid);
        }

        public Task<APIResponse<Body_of_imageDialog_API>> GetRequesGetExtraResourceOfApp(string resourceName)
        {
            return CallAsync<Body_of_imageDialog_API>("general", APIMethod.GET, "/app/resource/%s", notify: false, pathArg: resourceName);
        }

        public Task<APIResponse<Body_of_invite_API>> GetRequesOfInviterInfo(string region)
        {
            return CallAsync<Body_of_invite_API>("general", APIMethod.GET, "/user/invite?region=%s", pathArg: region);
        }

        public Task<APIResponse<Body_of_message_API>> GetRequesGetBrodcastInfo(bool silentFlag = false)
        {
            return CallAsync<Body_of_message_API>("general", APIMethod.GET, "/app/notice", notify: !silentFlag);
        }

        public async Task<APIResponse<Body_of_nodes_API>> GetRequesOfNodesCommand(bool silentFlag = false)
        {
            var response = await CallAsync<Body_of_nodes_API>("general", APIMethod.GET, "/nodes", notify: !silentFlag);
            if (response.data != null && response.data.IsSuccess())
            {
                SaveNodeCountryList(response.data, true);
            }
            return response;
        }

        public Task<APIResponse<Body_of_freeze_redirection_API>> GetRequestOfFreezeRedirectionInfo()
        {
            return CallAsync<Body_of_freeze_redirection_API>("general", APIMethod.GET, "/services/redirection");
        }

        public Task<APIResponse<Body_of_official_pay_API>> GetRequesOfOfficialPayInfo()
        {
            return CallAsync<Body_of_official_pay_API>("purchase", APIMethod.GET, "/official-pay");
        }

        /// <summary>
        /// The SDK holds the log files (the app writes into them through writeWinLog) and sends
        /// them itself: UploadLog takes the request and returns 0 once they went, else its error
        /// code. That outcome is then posted to the same path, whose reply (and its dialog) the
        /// caller shows.
        /// </summary>
        public async Task<APIResponse<Body_of_log_API>> ExecUploadLogAsync(AutoLogTypes? autoLogType)
        {
            string path = autoLogType == null ? "/app/log" : "/app/log/auto";
            string type = autoLogType?.ToDescriptionString();
            string request = JsonUtils.ToJSON(new { classify = "general", method = "POST", path = ApiUrl(path), body = new { type } });
            var upload = new UploadLogModel();
            upload.lastErrorCode = await Task.Run(() => DLLInterface.UploadLog(request));
            upload.isSuccess = upload.lastErrorCode == 0;
            return await CallAsync<Body_of_log_API>("general", APIMethod.POST, path, new { type, upload }, notify: false);
        }

        public Task<APIResponse<Body_of_device_API>> Login(string username, string password, bool needBind)
        {
            return CallAsync<Body_of_device_API>("general", APIMethod.POST, "/user/device", new { username, password, bind = needBind });
        }

        public Task<APIResponse<Body_of_user_API>> Register(string username, string password)
        {
            return CallAsync<Body_of_user_API>("general", APIMethod.POST, "/user", new { username, password });
        }

        public Task<APIResponse<Body_of_common_API>> RemoveDevice(string gid)
        {
            return CallAsync<Body_of_common_API>("general", APIMethod.DELETE, "/user/devices", new { gid });
        }

        public Task<APIResponse<Body_of_common_API>> DeleteAccount(string username, string password)
        {
            return CallAsync<Body_of_common_API>("general", APIMethod.DELETE, "/user", new { username, password });
        }

        public Task<APIResponse<Body_of_PasswordChange_API>> ChangePassword(string password)
        {
            return CallAsync<Body_of_PasswordChange_API>("general", APIMethod.POST, "/user/password", new { password });
        }

        private static string ApiUrl(string path)
        {
            return $"/{AppEnvHelper.GetAppEnv().ApiVersion}{path}";
        }

        /// <summary>
        /// Makes one call and waits for its result. path may hold one %s, filled from pathArg; a
        /// dialog in the reply is marked with the unfilled path, the form DialogDisplayService
        /// compares, its method and the reply's status. With notify, an error goes to the handlers
        /// first.
        /// </summary>
        private async Task<APIResponse<T>> CallAsync<T>(string classify, APIMethod method, string path, object body = null, bool notify = true, string pathArg = null)
            where T : Body_of_API_Base
        {
            string apiUrl = ApiUrl(path);
            string request = JsonUtils.ToJSON(new { classify, method = method.ToString(), path = apiUrl.Replace("%s", Uri.EscapeDataString(pathArg ?? "")), body });
            string func = $"{method} {apiUrl}";
            LogHelper.WriteLog(LogLevel.DEBUG, LogApiAgentService.agentRequest(func, classify, JsonUtils.ToJSON(body)));

            int refnum = Interlocked.Increment(ref lastRefnum);
            DLLInterface.CallAPI(request, refnum);
            // Polled rather than awaited through the async callback: the result is the same, and
            // it needs no callback routed through LibInit.
            while (DLLInterface.APIResult_IsDone(refnum) == '\0')
            {
                await Task.Delay(20);
            }

            var response = new APIResponse<T>
            {
                code = DLLInterface.APIResult_GetCode(refnum),
                error = DLLInterface.APIResult_GetError(refnum),
                errorMsg = DLLInterface.APIResult_GetErrorMsg(refnum),
                headers = JsonUtils.FromJSON<Headers>(DLLInterface.APIResult_GetAllHeaders(refnum)),
            };
            string responseBody = DLLInterface.APIResult_GetBody(refnum);
            DLLInterface.APIResult_Destroy(refnum);
            response.data = JsonUtils.FromJSON<T>(responseBody);
            response.ApiAgentError = ToApiAgentError(response.code, response.data);
            LogHelper.WriteLog(LogLevel.DEBUG, LogApiAgentService.agentResponse(func, response.ApiAgentError.ToString(), responseBody, $"{response.error} {response.errorMsg}", response.code.ToString()));

            foreach (Dialog dialog in new[] { response.data?.Data?.dialog, (response.data as Body_of_device_API)?.DialogData })
            {
                if (dialog != null)
                {
                    dialog.APIUrl = apiUrl;
                    dialog.ApiMethod = method;
                    dialog.ApiStatus = response.data.Status;
                }
            }

            if (response.ApiAgentError != ApiAgentError.OK && notify && onApiAgentErrors.Count > 0)
            {
                ApiAgentErrorException exception = response.GetApiAgentException();
                exception.ApiClassify = classify;
                exception.Status = response.data?.Status ?? response.code;
                foreach (var onApiAgentError in onApiAgentErrors.ToArray())
                {
                    await onApiAgentError(exception);
                }
                response.isErrorConsumed = true;
                if (exception.IsRetryAPI)
                {
                    return await CallAsync<T>(classify, method, path, body, notify, pathArg);
                }
            }
            return response;
        }

        /// <summary>
        /// A finished call's error, in this order:
        /// no HTTP code (the agent got no answer) is Network; a body that carries "upgrade" (an
        /// APIUpgradeError) is Upgrade; 401 (the device's gid and rid no longer hold: the account
        /// changed elsewhere) is Changed; 5xx is Server; any other code whose body reads as the
        /// reply's model is OK, its own status, error and dialog being the caller's to read
        /// (IsSuccess); 4xx without one is Params; anything else is Unknown.
        /// </summary>
        private static ApiAgentError ToApiAgentError(int code, Body_of_API_Base data)
        {
            if (code == 0)
                return ApiAgentError.Network;
            if (data?.Upgrade != null)
                return ApiAgentError.Upgrade;
            if (code == 401)
                return ApiAgentError.Changed;
            if (code >= 500)
                return ApiAgentError.Server;
            if (data != null)
                return ApiAgentError.OK;
            if (code >= 400)
                return ApiAgentError.Params;
            return ApiAgentError.Unknown;
        }
    }
}
