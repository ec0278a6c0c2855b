/*
 * Turns numeric SDK error codes into error objects that carry a message and three follow-up flags,
 * then shows them to the user. GetErrorInfo is static and only builds the object. DisplayError
 * reads the flags and either queues a two-button dialog on a background task or shows a plain
 * information notification. The flags are tested in the order app restart, OS restart, contact
 * support, so an object with several flags set gets only the first matching dialog. The dialog
 * result decides whether the app restarts, the OS restarts or the customer support page opens.
 */
using System;
using System.Threading.Tasks;
using NorviLio.Helpers;
using NorviLio.Interface;
using NorviLio.Notifier;
using NorviLio.Properties;
using NorviLio.ViewModel;
using Utils;

namespace NorviLio.Service
{


    /// <summary>
    /// Holds no state and its constructor does nothing, so an instance can be created wherever one
    /// is needed.
    /// </summary>
    public class ErrorInfoService
    {
        public ErrorInfoService()
        {
        }
        /// <summary>
        /// Returns at once in every branch. Each dialog runs inside Task.Run and its result is
        /// handled later, so callers cannot wait for the user's choice. An error with no flag set
        /// becomes a toast instead of a dialog.
        /// </summary>
        public void DisplayError(DLLHelper.ErrorInfoObject errorInfoObject) // 分别处理显示弹窗、显示toast
        {

            // Any one flag leads to a dialog. When all three are false the message is only
            // informational.
            if (errorInfoObject.IsNeedRebotApp || errorInfoObject.IsNeedRebootOS || errorInfoObject.IsNeedContactCustomer)
            {
                // All three dialogs send this same name with their request to the dialog queue.
                string appDialogName = "app-connection-unknown";
                // Example: code 1 sets both app restart and contact support, but only this restart
                // dialog appears because this branch is tested first.
                if (errorInfoObject.IsNeedRebotApp)
                {
                    // The dialog is awaited on a pool thread, so DisplayError does not block while
                    // the queue waits for the user.
                    Task.Run(async () =>
                    {
                        AppDialogInfo appDialogInfo = new AppDialogInfo
                        {
                            Title = Resources.KEY_TIPS,
                            Message = errorInfoObject.ErrorStr,
                            LeftButton = Resources.KEY_APP_RESTART,
                            RightButton = Resources.KEY_ONLINE_SUPPORT,
                            MessageType = View.Converters.MessageType.None,
                            AppDialogName = appDialogName
                        };
                        // True means the left button, restart, was chosen. False is handled as the
                        // right button, support.
                        var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                        if (result)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "Restart App Because of StartVPN");
                            MainViewModel.Instance.RestartAPP(false);
                        }
                        else
                        {
                            // Any false result opens the support page.
                            View.MessageBox.IntercomMessageBox.OpenCustomerUrlAsync();
                        }
                    });
                }
                else if (errorInfoObject.IsNeedRebootOS)
                {
                    Task.Run(async () =>
                    {
                        AppDialogInfo appDialogInfo = new AppDialogInfo
                        {
                            Title = Resources.KEY_TIPS,
                            Message = errorInfoObject.ErrorStr,
                            LeftButton = Resources.KEY_OS_RESTART,
                            RightButton = Resources.KEY_ONLINE_SUPPORT,
                            MessageType = View.Converters.MessageType.None,
                            AppDialogName = appDialogName
                        };
                        var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                        if (result)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, "Restart OS Because of StartVPN");
                            MainViewModel.Instance.RestartOS();
                        }
                        else
                        {
                            View.MessageBox.IntercomMessageBox.OpenCustomerUrlAsync();
                        }
                    });
                }
                else if (errorInfoObject.IsNeedContactCustomer)
                {
                    // Here the buttons are support on the left and cancel on the right, so true
                    // opens support and false does nothing.
                    Task.Run(async () =>
                    {
                        AppDialogInfo appDialogInfo = new AppDialogInfo
                        {
                            Title = Resources.KEY_TIPS,
                            Message = errorInfoObject.ErrorStr,
                            LeftButton = Resources.KEY_ONLINE_SUPPORT,
                            RightButton = Resources.KEY_COMMON_CANCEL,
                            MessageType = View.Converters.MessageType.None,
                            AppDialogName = appDialogName
                        };
                        var result = await MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(appDialogInfo);
                        if (result)
                        {
                            View.MessageBox.IntercomMessageBox.OpenCustomerUrlAsync();
                        }
                    });
                }
            }
            else
            {
                // A non-blocking notification that shows only the message.
                NotifierHelper.ShowInformation(errorInfoObject.ErrorStr);
            }
        }

        /// <summary>
        /// Maps SDK codes 1 to 20 to localized messages and fixed flags. Any other code, including
        /// 0 or a negative number, formats defaultErrorTemplate with the code and asks the user to
        /// contact support. The code is also stored on each object.
        /// </summary>
        public static DLLHelper.ErrorInfoObject GetErrorInfo(int errorCode, string defaultErrorTemplate)
        {
            switch (errorCode)
            {
                case 1:// 配置非法
                    // Only this case and the default pass the code to string.Format, and the
                    // number appears in the text only if the resource has a {0} placeholder.
                    return new DLLHelper.ErrorInfoObject(string.Format(Resources.KEY_SDK_ERROR_1, errorCode), isNeedRebotApp: true, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 2:// 未安装tun
                    // Sets both restart flags. DisplayError tests app restart first, so the user
                    // sees the app-restart dialog.
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_2, isNeedRebotApp: true, isNeedRebootOS: true, isNeedContactCustomer: false, errorCode);
                case 3:// tun不可用
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_3, isNeedRebotApp: true, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 4:// event类型不支持
                    // Codes with all three flags false end up as a toast in DisplayError.
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_4, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 5:// event队列满了
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_5, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 6:// wfp注册失败的fail code
                    // Codes that set only contact support get the support/cancel dialog.
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_6, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 7:// wfp反注册失败
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_7, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 8:// wfp重复开始
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_8, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 9:// 加载iphlpapi动态链接库失败
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_9, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 10:// 加载netlscan.dll依赖模块失败
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_10, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 11:// 扫描大ip列表中存在非法ip
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_11, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: false, errorCode);
                case 12:// SNI和Connection计数不匹配
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_12, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 13:// udp注册失败
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_13, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 14:// TCP发包TTL不匹配
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_14, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 15:// UDP发包TTL不匹配
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_15, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 16:// 匹配flow的UDP发包TTL不匹配
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_16, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 17:// 没有收到网卡状态通知
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_17, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 18:// dwmapi加载
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_18, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 19:// imagehelper加载
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_19, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                case 20:// 缺少必要组件
                    return new DLLHelper.ErrorInfoObject(Resources.KEY_SDK_ERROR_20, isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
                default:
                    // defaultErrorTemplate must be a valid composite format string, because
                    // string.Format throws on a null or malformed template.
                    return new DLLHelper.ErrorInfoObject(string.Format(defaultErrorTemplate, errorCode), isNeedRebotApp: false, isNeedRebootOS: false, isNeedContactCustomer: true, errorCode);
            }
        }
    }
}
