using NorviLio.Conifg;
using NorviLio.Enums;
using NorviLio.Exceptions;
using NorviLio.Extensions;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.UI.Exceptions;
using NorviLio.View;
using NorviLio.View.Converters;
using NorviLio.View.HelpCenter;
using NorviLio.View.HelpCenter.HelperCenterUserControl;
using NorviLio.Views;
using NorviLio.Views.Windows;
using PelvaNia.Exceptions;
using Sentry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;

namespace NorviLio.ViewModel
{
    public partial class MainViewModel : NotifyObject
    {
        #region ==消息提示
        #region -- 错误数据请求处理 --

        /// <summary>
        /// Routes a failed API call to the dialog for its error kind. Any other exception type is
        /// ignored, so callers can pass every exception through here unchecked.
        /// </summary>
        private async Task GetApiAgentErrorRetryAsync(Exception exception)
        {
            if (!(exception is ApiAgentErrorException apiException))
                return;

            switch (apiException.ApiAgentError)
            {
                case ApiAgentError.Network:
                    // The agent's data for this API class is reset before the dialog is shown, so
                    // a retry starts from a fresh state rather than a half-finished request.
                    DLLInterface.APIAgentResetData(apiException.ApiClassify);
                    // 网络错误
                    bool _apiRetry = await DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo()
                    {
                        Title = Resources.KEY_APP_NETWORK_ERROR_TIP,
                        Message = Resources.KEY_APP_NETWORK_ERROR_MSG,
                        LeftButton = Resources.KEY_TRY_AGAIN,
                        RightButton = Resources.KEY_COMMON_GOT_IT,
                        MessageType = MessageType.None,
                        AppDialogName = "app-network-error",
                        GroupName = "app-network-error",
                    });
                    // The caller reads IsRetryAPI after this await to decide whether to repeat the
                    // request. The left button ("try again") yields true.
                    apiException.IsRetryAPI = _apiRetry;
                    if (_apiRetry)
                    {
                        // 点击重试
                        DialogDisplayService.ClearAppDialogGroupNameList();
                    }
                    break;
                case ApiAgentError.Server:
                    // 服务器错误
                    if (await DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo
                    {
                        Title = Resources.KEY_APP_SERVER_ERROR_TIP,
                        Message = Resources.KEY_APP_SERVER_ERROR_MSG,
                        LeftButton = Resources.KEY_ONLINE_SUPPORT,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        MessageType = MessageType.None,
                        AppDialogName = "app-server-error",
                        GroupName = "app-server-error",
                    }))
                    {
                        // The left button is online support. Cancel only closes the dialog.
                        Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_INTERCOM_COMMON);
                    }
                    break;
                case ApiAgentError.Changed:
                    // 账户改变
                    Instance?.ExecStopVPNAsync(StartVPNTypes.StartByAuto);  // 可连接状态下账户场景发生变化，需要自动断开VPN
                    _ = Task.Run(RequestCacheDataAsync);
                    break;
                case ApiAgentError.Upgrade:
                    // 强制更新
                    APIUpgradeError _Data = apiException.ErrorData as APIUpgradeError;
                    AppDialogInfo dialogInfo = new AppDialogInfo
                    {
                        Title = Resources.KEY_TIPS,
                        Message = _Data.Desc,
                        UpgradeUrl = _Data.Url,
                        LeftButton = _Data.Button,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        IsForceUpgrade = true,
                        AppDialogType = AppDialogType.VersionUpgrade,
                        GroupName = "app-update-error",
                    };
                    // The forced-upgrade dialog is not awaited, so the method returns without a
                    // result and the caller's retry flag stays unset.
                    Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(dialogInfo);
                    break;
                // Ignore and Params errors fall through to the same generic unknown-error dialog
                // with a support link.
                case ApiAgentError.Ignore:
                case ApiAgentError.Unknown:
                case ApiAgentError.Params:
                    // 未知错误
                    if (await Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo()
                    {
                        Title = Resources.KEY_APP_UNKNOWN_ERROR_TIP,
                        Message = Resources.KEY_APP_UNKNOWN_ERROR_MSG,
                        LeftButton = Resources.KEY_ONLINE_SUPPORT,
                        RightButton = Resources.KEY_COMMON_CANCEL,
                        MessageType = MessageType.None,
                        AppDialogName = "app-unknown-error",
                        GroupName = "app-unknown-error",
                    }))
                    {
                        Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_INTERCOM_COMMON);
                    }
                    break;
            }
        }

        /// <summary>
        /// 账户状态异常时的提示
        /// </summary>
        async Task ShowChangedErrorDialog()
        {
            // The flag lets only one account-changed dialog be shown at a time. A second call
            // while it is open returns at once.
            if (!mIsShowChangedErrorDialog)
            {
                // 账户发生变化
                mIsShowChangedErrorDialog = true;

                GetDeviceInfo(false);

                // The user panel is switched to the auth guide before the dialog appears, so it is
                // already showing when the user dismisses it.
                CurrentUserInfoShowType = UserInfoShowType.AuthGuide;

                var appDialogInfo = new AppDialogInfo()
                {
                    Title = Resources.KEY_SAFE_TIP,
                    Message = Resources.KEY_DEVICE_REMOVED_BY_OTHER,
                    LeftButton = Resources.KEY_APIDIALOG_DEFAULTBTN_OK,
                    RightButton = Resources.KEY_HELP_CENTER,
                    MessageType = MessageType.None,
                    AppDialogName = "api-error-changed",
                    GroupName = "api-error-changed",
                };

                // Here the right button is help center, and a false result opens the
                // account-removed help page.
                if (!await Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo))
                {
                    TryOpenCustomerUrl(Resources.KEY_URL_HELPER_ACOOUNT_REMOVED);
                }

                // The flag is cleared only after the user dismisses the dialog, so the next
                // account change can show it again.
                MainWindowTabSelectedIndex = 2;
                mIsShowChangedErrorDialog = false;
            }
        }

        #endregion

        #region -- Toast Message --

        #region 枚举类型 UserInfoShowType
        /// <summary>
        /// 用戶信息展示類型
        /// </summary>
        public enum UserInfoShowType
        {
            /// <summary>
            /// 验证指引界面
            /// </summary>
            AuthGuide,
            /// <summary>
            /// 已經驗證，處於登錄界面
            /// </summary>
            Login,
            /// <summary>
            /// 已經驗證，處於註冊界面
            /// </summary>
            Register,
            /// <summary>
            /// 獲取到得用戶數據展示界面
            /// </summary>
            UserInfo,
            /// <summary>
            /// 账户设置界面
            /// </summary>
            AccountSetting,
            /// <summary>
            /// 修改密码界面
            /// </summary>
            ChangePassword,
            /// <summary>
            /// 删除账户界面
            /// </summary>
            DeleteAccount
        }
        #endregion

        #region 委托类型 VPNSelectNodeChangeDel
        private delegate void VPNSelectNodeChangeDel(int x);
        #endregion

        #region 枚举类型 VPNStatus
        /// <summary>
        /// VPN连接状态枚举值
        /// </summary>
        public enum VPNStatus
        {
            /// <summary>
            /// 正在连接状态
            /// </summary>
            Connecting,
            /// <summary>
            /// 已经连接状态
            /// </summary>
            Connected,
            /// <summary>
            /// 正在断开状态
            /// </summary>
            Disconnecting,
            /// <summary>
            /// 已经断开状态
            /// </summary>
            Disconnected
        }
        #endregion
        #endregion

        #endregion
    }

    /// <summary>
    /// 提示Message及其超时时间
    /// </summary>
    public class ToastMessageDetail
    {
        private string message;
        private int expiryTime;

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// 超时时间
        /// </summary>
        public int ExpiryTime
        {
            get
            {
                return expiryTime;
            }
            set
            {
                expiryTime = value;
            }
        }

        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">要提示的信息</param>
        /// <param name="lifeTime">生存时间</param>
        public ToastMessageDetail(string message, int lifeTime = 3)
        {
            this.message = message;
            // The default lifetime is 3, in whatever unit the toast display counts ExpiryTime in.
            this.expiryTime = lifeTime;
        }
    }

    /// <summary>
    /// VPN操作去重处理器
    /// 用于处理重复的connect/disconnect操作请求
    /// 核心策略：如果队列中最后一个请求与当前请求相同，则直接返回其任务
    /// </summary>
    internal class VpnOperationDeduplicator
    {
        private readonly object _lock = new object();
        private Task _currentTask;
        private readonly Queue<(VpnOperationType type, Func<Task> operation, TaskCompletionSource<bool> tcs)> _pendingQueue 
            = new Queue<(VpnOperationType, Func<Task>, TaskCompletionSource<bool>)>();

        /// <summary>
        /// 执行VPN操作（带去重处理）
        /// 关键逻辑：
        /// 1. 如果当前没有任务在执行，直接执行
        /// 2. 如果有任务在执行：
        ///    - 检查队列中最后一个请求是否与当前请求类型相同
        ///    - 如果相同，直接返回队列中最后一个相同请求的Task（不会执行当前请求）
        ///    - 如果不同，将当前请求加入队列尾部（等待当前任务完成后执行）
        /// </summary>
        public Task ExecAsync(VpnOperationType operationType, Func<Task> operation)
        {
            lock (_lock)
            {
                // 如果当前没有任务执行，直接执行
                if (_currentTask == null || _currentTask.IsCompleted)
                {
                    var tcs = new TaskCompletionSource<bool>();
                    // RunOperation runs synchronously up to its first await. An operation that
                    // finishes synchronously runs its finally, which takes the same lock again
                    // (allowed because locks re-enter), before _currentTask is assigned.
                    _currentTask = RunOperation(operationType, operation, tcs);
                    // The running request also stays in the queue, so a same-type request arriving
                    // while it runs joins this task. Its completed tcs is skipped later when
                    // dequeued.
                    _pendingQueue.Enqueue((operationType, operation, tcs));
                    return tcs.Task;
                }

                // 如果有任务在执行，检查是否有相同类型的请求
                var queueArray = _pendingQueue.ToArray();
                
                // 从队列尾部向前查找是否有相同类型的请求
                for (int i = queueArray.Length - 1; i >= 0; i--)
                {
                    var (type, _, sameTypeTcs) = queueArray[i];
                    if (type == operationType)
                    {
                        // 找到最后一个相同类型的请求，直接返回其Task（避免重复执行）
                        return sameTypeTcs.Task;
                    }
                    
                    // 遇到不同类型的请求，停止搜索
                    if (type != operationType)
                    {
                        break;
                    }
                }

                // 没有找到相同类型的请求，将操作添加到队列尾部
                var newTcs = new TaskCompletionSource<bool>();
                // A request of the other type is appended and runs after everything already
                // queued.
                _pendingQueue.Enqueue((operationType, operation, newTcs));
                
                // 返回本次操作的Task，等待执行
                return newTcs.Task;
            }
        }

        private async Task RunOperation(VpnOperationType operationType, Func<Task> operation, TaskCompletionSource<bool> tcs)
        {
            try
            {
                await operation();
                tcs.SetResult(true);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
            finally
            {
                // 处理队列中的下一个任务
                (VpnOperationType type, Func<Task> operation, TaskCompletionSource<bool> tcs)? nextItem = null;
                lock (_lock)
                {
                    // _currentTask is cleared under the lock before the next item is picked, so a
                    // concurrent ExecAsync either sees the new task or starts fresh.
                    _currentTask = null;
                    
                    // 跳过已取消或已完成的任务
                    while (_pendingQueue.Count > 0)
                    {
                        nextItem = _pendingQueue.Dequeue();
                        // Entries whose tcs is already complete are dropped, including the entry
                        // of the operation that just finished.
                        if (!nextItem.Value.tcs.Task.IsCompleted)
                        {
                            // 找到一个有效的任务，执行它
                            _currentTask = RunOperation(nextItem.Value.type, nextItem.Value.operation, nextItem.Value.tcs);
                            _ = _currentTask;
                            break;
                        }
                    }
                }
            }
        }
    }
}
