/*
 * Runs the SDK's start-up steps and chooses the node list, through one eagerly created instance.
 * LowLevelInitAsync moves the native low-level init onto the thread pool. Init and WarmAPI each
 * return a (success, message) pair instead of throwing. Init also routes the app's logs into the
 * SDK and copies GID and RID into MainViewModel. WarmAPI registers the API error retry handler and
 * starts network logging in the background. UpdateNodeList publishes a node list chosen by
 * comparing the stored version with the built-in one.
 */
using NorviLio.Interface;
using NorviLio.Model;
using NorviLio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorviLio.Logging;
using Utils;
using System.Windows;

namespace NorviLio.Helpers
{
    public class SDKInitHelper
    {
        /// <summary>
        /// Created when the class is first used; every caller shares it.
        /// </summary>
        private static SDKInitHelper _Instance = new SDKInitHelper();
        public static SDKInitHelper Instance
        {
            get { return _Instance; }
        }

        public async Task<Tuple<bool, DLLHelper.ErrorInfoObject>> LowLevelInitAsync()
        {
            // Exceptions from SDKLowlevelInit surface to whoever awaits this task.
            return await Task.Run(() => DLLHelper.SDKLowlevelInit());
        }

        /// <summary>
        /// Returns (success, message). A thrown exception gives false, with its message.
        /// </summary>
        public Tuple<bool, string> Init()
        {
            bool isSuccess = true;
            string message = null;
            try
            {
                DateTime startTime = DateTime.Now;

                App.TraceAppInitSpeed("before  DLLHelper.SDKInit");
                Tuple<bool, DLLHelper.ErrorInfoObject> resultInit = DLLHelper.SDKInit();
                App.TraceAppInitSpeed("after  DLLHelper.SDKInit", startTime);
                if (!resultInit.Item1)
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "DLLHelper SDKInit Failed: errorStr = " + resultInit.Item2?.ToString());
                    isSuccess = false;
                    message = resultInit.Item2.ErrorStr;
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "DLLHelper SDKInit Success");
                    // From here on the app's log lines reach the SDK's log files too, which the log upload sends.
                    DLLHelper.InitDllLog();
                }

                // Read even after a failed init; the view model is updated only when gid > 0 and
                // rid > 1, so gid 3 with rid 1 leaves it unchanged.
                int gid = DLLInterface.GetGID();
                int rid = DLLInterface.GetRID();

                if (gid > 0 && rid > 1)
                {
                    MainViewModel.Instance.GID = gid.ToString();
                    MainViewModel.Instance.RID= rid.ToString();
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException("SDKInitHelper.InitAsync"), e);
                isSuccess = false;
                message = e.Message;
            }

            return Tuple.Create(isSuccess, message);
        }
        public Tuple<bool, string> WarmAPI(bool isInstalled)
        {
            bool isSuccess = true;
            string message = null;

            try
            {
                Tuple<bool, DLLHelper.ErrorInfoObject> resultWarmAPI = DLLHelper.WarmAPI(isInstalled);
                if (!resultWarmAPI.Item1)
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "DLLHelper WarmAPI Failed: errorStr = " + resultWarmAPI.Item2?.ToString());
                    isSuccess = false;
                    message = resultWarmAPI.Item2.ErrorStr;
                }
                else
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "DLLHelper WarmAPI Success");
                }

                // Runs whether or not the warm-up succeeded, so API errors are routed to
                // GetApiAgentErrorRetryAsync either way.
                SetOnApiAgentError();

                // Not awaited: WarmAPI returns before the commands finish, and their failures
                // never reach this catch.
                _ = EchoSsystemNetEnv();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, LogAppService.serviceException("SDKInitHelper.WarmAPI"), e);
                isSuccess = false;
                message = e.Message;
            }

            return Tuple.Create(isSuccess, message);
        }

        private void SetOnApiAgentError() 
        {
            MainViewModel.Instance.APIHelperService.AppendOnApiAgentError(async (exception) =>
            {
                await MainViewModel.Instance.GetApiAgentErrorRetryAsync(exception);
            });
        }

        /// <summary>
        /// 记录系统网络环境
        /// </summary>
        public async Task EchoSsystemNetEnv() 
        {
            // The three commands run one after another, and each one's full output is logged at
            // DEBUG.
            await Task.Run(async () =>
            {
                string command = "ipconfig /all";
                string ipconfigResult = await CMDHelper.RunCmdAsync(command);
                LogHelper.WriteLog(LogLevel.DEBUG, $"ipconfig /all command = {command} \r\nresult: {ipconfigResult}");

                command = "route print";
                string routePrintResult = await CMDHelper.RunCmdAsync(command);
                LogHelper.WriteLog(LogLevel.DEBUG, $"route print command = {command} \r\nresult: {routePrintResult}");


                command = "arp -a";
                string arpResult = await CMDHelper.RunCmdAsync(command);
                LogHelper.WriteLog(LogLevel.DEBUG, $"arp -a command = {command} \r\nresult: {arpResult}");
            });
        }

        /// <summary>
        /// Publishes the node list kept at start (KeepNodeList), so the node picker has it before any connect.
        /// </summary>
        public bool UpdateNodeList()
        {
            // Always returns true; exceptions from KeepNodeList, such as a non-numeric version,
            // pass on to the caller.
            MainViewModel.Instance.NodeList = KeepNodeList(MainViewModel.Instance.APIHelperService, AppEnvHelper.GetAppEnv().BuiltinNodes);

            return true;
        }

        /// <summary>
        /// Replaces the stored node list with the built-in one when ChooseBuiltinNodeList picks it, and
        /// gives the list the SDK keeps then (of a stored list, the SDK keeps the countries only).
        /// </summary>
        public static List<NodeItem> KeepNodeList(IAPIHelper api, string builtinNodes)
        {
            //Check existed NodeList data version
            SDKNodesData oldData = api.GetNodeCountryList();
            Body_of_nodes_API builtinNodeListBody = ChooseBuiltinNodeList(oldData, builtinNodes);
            if (builtinNodeListBody != null)
            {
                // The built-in list is saved first, so the next start compares against its version
                // and does not pick it again unless a newer one ships.
                api.SaveNodeCountryList(builtinNodeListBody);

                return builtinNodeListBody.List;
            }

            // Each stored country becomes a NodeItem with only Country set.
            return oldData.Country.Select(country => new NodeItem { Country = country }).ToList();
        }

        /// <summary>
        /// Gives the built-in node list only when its numeric version is strictly higher than the
        /// stored one, else null. Equal versions keep the stored data. An empty version counts as 0.
        /// A non-numeric version throws, and that exception is not caught here.
        /// </summary>
        public static Body_of_nodes_API ChooseBuiltinNodeList(SDKNodesData oldData, string builtinNodes)
        {
            long oldDataVersion = 0;
            // Example: stored "12" with built-in "13" gives 13 > 12, so the built-in list wins;
            // "12" against "12" returns null.
            if (!string.IsNullOrEmpty(oldData.Version))
            {
                oldDataVersion = long.Parse(oldData.Version);
            }
            LogHelper.WriteLog(LogLevel.DEBUG, $@"UpdateNodeList oldDataVersionValue: {oldDataVersion}");

            Body_of_nodes_API builtinNodeListBody = JsonUtils.FromJSON<Body_of_nodes_API>(builtinNodes);
            // A null or unsuccessful body is never chosen, whatever its version.
            if (builtinNodeListBody != null && builtinNodeListBody.IsSuccess())
            {
                long newDataVersion = 0;
                if (!String.IsNullOrEmpty(builtinNodeListBody.Version))
                {
                    newDataVersion = long.Parse(builtinNodeListBody.Version);
                }
                LogHelper.WriteLog(LogLevel.DEBUG, $@"UpdateNodeList newDataVersionValue: {newDataVersion}");

                if (newDataVersion > oldDataVersion)
                {
                    // Logs the whole built-in JSON text.
                    LogHelper.WriteLog(LogLevel.DEBUG, $@"UpdateNodeList updated from NODE_LIST_DATA:" + builtinNodes);
                    return builtinNodeListBody;
                }
            }

            return null;
        }
    }
}
