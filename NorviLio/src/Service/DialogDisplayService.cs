/*
 * Shows queued dialogs and toasts one at a time from a single background loop, in a fixed priority
 * order: app dialogs first, then app toasts, then API dialogs that must appear on the Main tab,
 * then ordinary API dialogs. Callers add items to four concurrent queues and call
 * CheckNeedShowDialog to set an AutoResetEvent. The loop wakes on each signal, takes at most one
 * item, signals again so the next pass re-checks, and shows the item through the WPF dispatcher,
 * usually as a modal window that blocks the loop until it closes. Name lists stop repeats: API
 * dialogs by name and app dialogs by group name, until the lists are cleared. Callers that need an
 * answer get it through a done callback that releases a semaphore, and API image dialogs are
 * downloaded and cached before they are queued again.
 */
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Properties;
using NorviLio.View.Converters;
using NorviLio.View.MessageBox;
using NorviLio.ViewModel;
using NorviLio.ViewModel.MessageBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Utils;
using Path = System.IO.Path;

namespace NorviLio.Service
{
    /// <summary>
    /// State here is shared between the loop thread, the UI dispatcher and any caller thread, so
    /// the queues are concurrent collections and the name lists are locked on the list objects
    /// themselves.
    /// </summary>
    public class DialogDisplayService : IDialogDisplayService
    {
        /// <summary>
        /// True only while the loop is inside ShowApiDialogCore; the two API-queue branches skip
        /// their work while it is set.
        /// </summary>
        private bool _isShowApiDialog = false;

        private bool IsShowApiDialog 
        { 
            get => _isShowApiDialog;
            // The setter signals the loop only on a real change, so setting true and then false
            // wakes the loop twice, once for each flip.
            set 
            {
                if (_isShowApiDialog != value) 
                {
                    _isShowApiDialog = value;
                    CheckNeedShowDialog();
                }
            } 
        }
        private bool _isShowAppDialog = false;
        /// <summary>
        /// Public, so code outside the loop can also raise it; while it is true the loop takes
        /// nothing from any queue, and clearing it signals the loop to look again.
        /// </summary>
        public bool IsShowAppDialog 
        {
            get => _isShowAppDialog;
            set
            {
                if (_isShowAppDialog != value) 
                {
                    _isShowAppDialog = value;
                    CheckNeedShowDialog();
                }
            }
        }

        /// <summary>
        /// Window of the API standard dialog that is currently or last shown. The enqueue paths
        /// close it through GetCurrentCommandMessageBox so that a higher-priority item can take its
        /// place.
        /// </summary>
        private ButtonCommandMessageBox CurrentButtonCommandMessageBoxForApiDialog { get; set; }

        /// <summary>
        /// Compared with dialog.APIUrl by exact string in ShowApiDialogCore; dialogs from these
        /// paths are never recorded in ApiDialogNameList, so they can appear again with the same
        /// name. The list is built once per instance from the ApiVersion read at construction.
        /// </summary>
        private List<string> whiteList = new List<string>
        {
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/app/log",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/app/log/auto",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/app/upgrade",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/user",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/users/%s/ensure-trial",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/user/devices",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/device/promotion",
            $"/{AppEnvHelper.GetAppEnv().ApiVersion}/services/redirection"
        };

        /// <summary>
        /// Ordinary API dialogs, the lowest priority; the loop takes from here whenever nothing
        /// above it is waiting.
        /// </summary>
        private ConcurrentQueue<Dialog> ApiDialogQueue { get; } = new ConcurrentQueue<Dialog>();
        /// <summary>
        /// API dialogs flagged mainshow, held back until the Main tab is selected and the main
        /// window has loaded.
        /// </summary>
        private ConcurrentQueue<Dialog> ApiDialogMainShowQueue { get; } = new ConcurrentQueue<Dialog>();
        /// <summary>
        /// App dialogs, the highest priority; each one may carry a DoneCallback that the loop
        /// invokes after the dialog closes.
        /// </summary>
        private ConcurrentQueue<AppDialogInfo> AppDialogQueue { get; } = new ConcurrentQueue<AppDialogInfo>();
        private ConcurrentQueue<AppToastDialog> AppToastQueue { get; } = new ConcurrentQueue<AppToastDialog>();
        /// <summary>
        /// Names of API dialogs already shown; ShowApiDialogCore refuses a dialog whose name is
        /// here. The retry path removes entries and ClearApiDialogNameList empties the list.
        /// </summary>
        public List<string> ApiDialogNameList { get; set; } = new List<string>();
        /// <summary>
        /// Group names of app dialogs already shown; a dialog whose non-empty group is here is
        /// refused until ClearAppDialogGroupNameList runs.
        /// </summary>
        public List<string> AppDialogGroupNameList { get; set; } = new List<string>();
        /// <summary>
        /// Starts unsignalled. Each Set releases one WaitOne, and several Sets before a wait fold
        /// into a single release, which is why the loop signals again after every dequeue.
        /// </summary>
        private AutoResetEvent waitDialogSignal = new AutoResetEvent(false);

        /// <summary>
        /// Each instance starts its own endless loop as soon as it is constructed.
        /// </summary>
        public DialogDisplayService()
        {
            StartShowDialogAndToast();
        }

        /// <summary>
        /// Returns only the API standard window; the window used for app dialogs in API style is
        /// never handed out here, so the enqueue paths do not close it.
        /// </summary>
        public NorviLio.View.MessageBox.ButtonCommandMessageBox GetCurrentCommandMessageBox()
        {
            return CurrentButtonCommandMessageBoxForApiDialog;
        }

        /// <summary>
        /// Window for app dialogs of type ApiStyle, set each time ShowAppDialogForApiStyle builds
        /// one.
        /// </summary>
        private NorviLio.View.MessageBox.ButtonCommandMessageBox CurrentCommandMessageBoxForAppDialog { get; set; }

        public void ClearAppDialogGroupNameList() 
        {
            lock (AppDialogGroupNameList)
            {
                AppDialogGroupNameList.Clear();
            }
        }

        public void ClearApiDialogNameList() 
        {
            lock (ApiDialogNameList)
            {
                ApiDialogNameList.Clear();
            }
        }

        /// <summary>
        /// Called by producers after they enqueue and by the flag setters, so the loop runs one
        /// more pass.
        /// </summary>
        public void CheckNeedShowDialog()
        {
            waitDialogSignal.Set();
        }

        /// <summary>
        /// Blocks the calling thread until the next signal; only the loop calls it here.
        /// </summary>
        public void WaitForShowDialog()
        {
            waitDialogSignal.WaitOne();
        }

        /// <summary>
        /// The loop runs on a thread-pool thread and never returns. Because each show call uses
        /// Dispatcher.Invoke with a modal window, one dialog blocks the loop until the user closes
        /// it.
        /// </summary>
        private void StartShowDialogAndToast()
        {
            Task.Run(() =>
            {
                // The initial signal makes the first pass handle anything already queued.
                CheckNeedShowDialog();
                while (true)
                {
                    WaitForShowDialog();
                    // Without a current window the pass ends without signalling again, so queued
                    // items wait until the next enqueue or flag change.
                    if (MainViewModel.Instance.CurrentWindow != null)
                    {
                        // Inside the loop this flag is only true during the synchronous
                        // ShowAppDialog call, so this check only matters when outside code has set
                        // the property.
                        if (!IsShowAppDialog)
                        {
                            if (AppDialogQueue.Count > 0)
                            {//AppDialog优先级最高
                                // A head dialog whose ShouldRemoveToast is false waits while a
                                // toast is visible; continue skips the re-signal, so it stays
                                // queued until another signal comes. A dialog with the flag set
                                // goes ahead and removes the first toast.
                                if (AppDialogQueue.TryPeek(out var head) && !head.ShouldRemoveToast)//避免Toast一直在前面，阻塞住后面任务
                                {
                                    if (MainViewModel.Instance.IsToastMessageVisable)
                                        continue;
                                }
                                // Removes the first toast before any app dialog is shown.
                                MainViewModel.Instance.RemoveFirstToastMessage();
                                AppDialogQueue.TryDequeue(out var appDialogInfo);
                                // The signal comes before the modal show, so the loop runs another
                                // pass as soon as this dialog returns.
                                CheckNeedShowDialog();
                                if (appDialogInfo != null)
                                {
                                    // Closing an open API window makes its ShowDialog return; that
                                    // is how a running API dialog gives way to the app dialog.
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        GetCurrentCommandMessageBox()?.Close();
                                        CloseImageDialog();
                                    });

                                    // Each assignment fires the setter, which signals the loop, so
                                    // the pass after this dialog re-checks every queue.
                                    IsShowAppDialog = true;
                                    // Result is stored on the info object before DoneCallback
                                    // runs, and the waiting caller reads it after the semaphore is
                                    // released.
                                    appDialogInfo.Result = ShowAppDialog(appDialogInfo);
                                    IsShowAppDialog = false;
                                    appDialogInfo.DoneCallback?.Invoke();
                                }
                            }
                            else if (AppToastQueue.Count > 0)
                            {
                                // Toasts do not block: ShowAppToastCore only adds a message to the
                                // view model, so the next pass follows at once.
                                AppToastQueue.TryDequeue(out var appToast);
                                CheckNeedShowDialog();
                                if (appToast != null)
                                {
                                    ShowAppToastCore(appToast);
                                }
                            }
                            else if (MainViewModel.Instance.MainWindowTabSelectedIndex == (int)SideMenuConverter.SideMenuButtonType.Main && MainViewModel.Instance.MainWindowEverLoaded && ApiDialogMainShowQueue.Count > 0)
                            {//显示API下发的需要需要在前台显示的弹框
                                // This branch is taken only when the Main tab is selected, the
                                // main window has loaded and the queue is not empty; otherwise
                                // control falls through to the ordinary queue.
                                if (!IsShowApiDialog)
                                {//进入back to foreground弹框后，会有计时2s重新获取API的情况，这种情况下，IsShowApiDialog为true，Dialog不能显示
                                    // A visible toast or an open image dialog holds API dialogs
                                    // back; no re-signal happens here, so a later signal resumes
                                    // them.
                                    if (!MainViewModel.Instance.IsToastMessageVisable)
                                    {
                                        if (!MainViewModel.Instance.IsShowImageDialog)
                                        {
                                            ApiDialogMainShowQueue.TryDequeue(out var dialog);
                                            CheckNeedShowDialog();
                                            if (dialog != null)
                                            {
                                                // The flag is set around the show only, so
                                                // DoneCallback runs after the API gate has reopened.
                                                IsShowApiDialog = true;
                                                ShowApiDialogCore(dialog);
                                                IsShowApiDialog = false;

                                                dialog.DoneCallback?.Invoke();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (ApiDialogQueue.Count > 0)
                            {//普通Dialog，最低优先级，随便什么时候显示
                                // The ordinary queue uses the same three gates as the Main-tab
                                // queue, but it has no tab or load condition.
                                if (!IsShowApiDialog)
                                {//进入back to foreground弹框后，会有计时2s重新获取API的情况，这种情况下，IsShowApiDialog为true，Dialog不能显示
                                    if (!MainViewModel.Instance.IsToastMessageVisable)
                                    {
                                        if (!MainViewModel.Instance.IsShowImageDialog)
                                        {
                                            ApiDialogQueue.TryDequeue(out var dialog);
                                            CheckNeedShowDialog();
                                            if (dialog != null)
                                            {
                                                IsShowApiDialog = true;
                                                ShowApiDialogCore(dialog);
                                                IsShowApiDialog = false;

                                                dialog.DoneCallback?.Invoke();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread and completes when the loop has shown the dialog. With
        /// ShowWithoutQueue the dialog is shown at once on that thread, bypassing queue order and
        /// the IsShowAppDialog gate, although the group-name rule still applies.
        /// </summary>
        public async Task<bool> EnqueueAppDialogAndWaitResult(AppDialogInfo appDialogInfo)
        {
            return await Task.Run(async () =>
            {
                if (appDialogInfo.ShowWithoutQueue)//不走Dialog队列，直接显示
                    return ShowAppDialog(appDialogInfo);

                // Starts at zero with a maximum of one, so WaitAsync blocks until the single
                // Release from DoneCallback.
                SemaphoreSlim semaphore = new SemaphoreSlim(0, 1);
                AppDialogInfoDoneCallback callback = new AppDialogInfoDoneCallback(() =>
                {
                    semaphore.Release();
                });
                // The handle keeps the callback object referenced until it is freed after the
                // wait.
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(callback);
                appDialogInfo.DoneCallback = callback;

                // Queued before the current windows are closed, so the loop finds it on the pass
                // that the close causes.
                AppDialogQueue.Enqueue(appDialogInfo);

                // Closing the API window ends the modal that blocks the loop, so this dialog does
                // not wait behind it.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    GetCurrentCommandMessageBox()?.Close();
                    CloseImageDialog();
                });


                CheckNeedShowDialog();

                await semaphore.WaitAsync();//等待Callback回调
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
                // False when the group name was a duplicate, when the type is ApiStyle, or when
                // the user did not confirm.
                return appDialogInfo.Result;
            });
        }

        /// <summary>
        /// Resets every image-dialog field on the view model. Callers in this class run it inside
        /// Dispatcher.Invoke.
        /// </summary>
        public void CloseImageDialog()
        {
            MainViewModel.Instance.IsShowSvg = false;
            MainViewModel.Instance.IsShowPng = false;
            MainViewModel.Instance.IsShowImageDialog = false;
            MainViewModel.Instance.ImageDialog = null;
            MainViewModel.Instance.CurrentImageDialog = null;
        }

        /// <summary>
        /// Does not block: it only sets view-model state for an image overlay. The loop therefore
        /// continues at once, and IsShowImageDialog then holds API dialogs back until the overlay
        /// is closed.
        /// </summary>
        public void OpenImageDialog(string imagePath, string url)
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                MainViewModel.Instance.RemoveFirstToastMessage();
                MainViewModel.Instance.IsShowPng = false;
                MainViewModel.Instance.IsShowSvg = false;
                // Cleared first so a failed bitmap load leaves no URL from an earlier image.
                MainViewModel.Instance.ImageDialogUrl = string.Empty;

                // Base size 350 by 500 scaled by SizeConversionRate; a rate of 1.5 gives 525 by
                // 750.
                MainViewModel.Instance.ImageDialogWidth = 350 * MainViewModel.SizeConversionRate;
                MainViewModel.Instance.ImageDialogHeight = 500 * MainViewModel.SizeConversionRate;

                // The extension test is case-sensitive, so a path ending in ".SVG" takes the
                // bitmap branch instead.
                if (imagePath.EndsWith(".svg"))
                {
                    MainViewModel.Instance.IsShowSvg = true;
                    MainViewModel.Instance.SvgImagePath = imagePath;
                    MainViewModel.Instance.IsShowImageDialog = true;
                    MainViewModel.Instance.ImageDialogUrl = url;
                    return;
                }

                // new Uri needs an absolute path or URI here. Any failure is logged and leaves
                // IsShowImageDialog false, so no overlay appears.
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(imagePath);
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only, so it can be used from threads other
                    // than the one that created it.
                    bitmap.Freeze();
                    MainViewModel.Instance.ImageDialog = bitmap;
                    MainViewModel.Instance.IsShowPng = true;
                    MainViewModel.Instance.IsShowImageDialog = true;
                    MainViewModel.Instance.ImageDialogUrl = url;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "OpenImageDialog failed to load " + imagePath, ex);
                }
            });
        }

        /// <summary>
        /// The group name is recorded before the dialog is shown, so a second dialog in the same
        /// group is refused even while the first is still open. For example, two dialogs in group
        /// "X" give false for the second until ClearAppDialogGroupNameList runs. Null or empty
        /// group names are also added but never cause a refusal.
        /// </summary>
        private bool ShowAppDialog(AppDialogInfo appDialogInfo)
        {
            LogHelper.WriteLog(LogLevel.DEBUG, "Display app dialog:" + JsonUtils.ToJSON(appDialogInfo));

            lock (AppDialogGroupNameList)
            {
                if (!string.IsNullOrEmpty(appDialogInfo.GroupName) && AppDialogGroupNameList.Contains(appDialogInfo.GroupName))
                {
                    return false;
                }
                AppDialogGroupNameList.Add(appDialogInfo.GroupName);
            }

            bool result = false;
            // Standard and Normal share one message box, and types not listed here return false
            // without showing anything.
            if (appDialogInfo.AppDialogType == AppDialogType.Standard || appDialogInfo.AppDialogType == AppDialogType.Normal)
            {
                result = ShowAppDialogCore(appDialogInfo);
            }
            else if (appDialogInfo.AppDialogType == AppDialogType.ApiStyle)
            {
                // The ApiStyle answer goes into dialog.AppButtonResult instead of the bool result.
                ShowAppDialogForApiStyle(appDialogInfo);
                result = false;
            }
            else if (appDialogInfo.AppDialogType == AppDialogType.VersionUpgrade)
            {
                result = ShowVersionUpgradeDialogCore(appDialogInfo);
            }

            return result;
        }

        /// <summary>
        /// An image dialog is first downloaded: the download path queues it again with
        /// processImageDialog true once its file is cached.
        /// </summary>
        public void EnqueApiDialog(Dialog dialog, bool isLandingPage = false, bool processImageDialog = false)
        {
            // A null dialog is dropped without a signal.
            if (dialog == null)
            {
                return;
            }

            // Image dialogs first go to the download task, which is not awaited; that task calls
            // back here with processImageDialog true, or with a standard fallback.
            if (!processImageDialog && dialog.DialogType == ApiDialogType.image)
            {
                _ = DownloadAndEnqueueApiImageDialog(dialog, null);
                return;
            }

            // A mainshow dialog goes to the held-back queue when another tab is selected or when
            // isLandingPage is true; a mainshow dialog raised while the Main tab is already
            // selected goes to the ordinary queue.
            if (dialog.mainshow && (MainViewModel.Instance.MainWindowTabSelectedIndex != (int)SideMenuConverter.SideMenuButtonType.Main || isLandingPage))
            {
                ApiDialogMainShowQueue.Enqueue(dialog);
                CheckNeedShowDialog();
                return;
            }

            ApiDialogQueue.Enqueue(dialog);
            CheckNeedShowDialog();
        }

        /// <summary>
        /// Unlike EnqueueAppDialogAndWaitResult it always queues and runs on the caller's context.
        /// It returns AppButtonResult, which stays unset when no button was chosen or when the
        /// group name was a duplicate.
        /// </summary>
        public async Task<DialogButtonResult> EnqueAppDialogForApiStyleAsync(AppDialogInfo dialog)
        {
            SemaphoreSlim semaphore = new SemaphoreSlim(0, 1);
            AppDialogInfoDoneCallback callback = new AppDialogInfoDoneCallback(() =>
            {
                semaphore.Release();
            });
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(callback);
            dialog.DoneCallback = callback;

            AppDialogQueue.Enqueue(dialog);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                GetCurrentCommandMessageBox()?.Close();
                CloseImageDialog();
            });

            CheckNeedShowDialog();

            await semaphore.WaitAsync();//等待Callback回调
            if (handle.IsAllocated)
            {
                handle.Free();
            }
            return dialog.AppButtonResult;
        }


        /// <summary>
        /// Toasts rank below app dialogs but above every API dialog; the enqueue also closes any
        /// open API window and image dialog.
        /// </summary>
        public void EnqueueAppToast(AppToastDialog appToast)
        {
            AppToastQueue.Enqueue(appToast);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                GetCurrentCommandMessageBox()?.Close();
                CloseImageDialog();
            });

            CheckNeedShowDialog();
        }

        /// <summary>
        /// The name check and the insert happen under one lock, so two dialogs with the same
        /// recorded name cannot both pass. Only dialogs with IsApiDialog set whose APIUrl is not on
        /// the whitelist are recorded.
        /// </summary>
        private void ShowApiDialogCore(Dialog dialog)
        {
            lock (ApiDialogNameList)
            {
                if (ApiDialogNameList.Contains(dialog.name))
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "ShowApiDialogCore ApiDialogNameList Contains:" + dialog.name);
                    //对于同一个接口，弹框在name值不变的情况下不会弹出第二次。
                    return;
                }

                if (!whiteList.Contains(dialog.APIUrl)
                    && dialog.IsApiDialog)
                {
                    ApiDialogNameList.Add(dialog.name);
                }
            }

            // Types other than these three show nothing, but the loop still runs the DoneCallback
            // afterwards.
            if (dialog.DialogType == ApiDialogType.standard)
            {
                ShowApiDialogStandard(dialog);
            }
            else if (dialog.DialogType == ApiDialogType.image)
            {
                ShowApiDialogImage(dialog);
            }
            else if (dialog.DialogType == ApiDialogType.toast)
            {
                ShowApiDialogToast(dialog);
            }
        }

        private void ShowAppDialogForApiStyle(AppDialogInfo dialog)
        {
            // Nothing is shown unless the dialog has at least one button; the result then stays
            // unset.
            if (dialog?.Buttons?.Count > 0)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "ShowAppDialogForApiStyle dialog:" + JsonUtils.ToJSON(dialog));

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Built on the UI thread, because WPF windows must be created and shown on the
                    // dispatcher thread.
                    CurrentCommandMessageBoxForAppDialog = new NorviLio.View.MessageBox.ButtonCommandMessageBox();
                    var viewModel = new ButtonCommandMessageBoxViewModel(dialog.NotShowAgain)
                    {
                        Title = dialog.Title,
                        Description = dialog.Message
                    };

                    // At most the first three buttons are used.
                    var btns = dialog.Buttons.Take(3).ToList();
                    if (btns.Count == 0)
                    {
                        btns.Add(new StandardButton() { name = "ok", text = Resources.KEY_APIDIALOG_DEFAULTBTN_OK });
                    }
                    // Each button handler closes the window, which ends ShowDialog and lets the
                    // code below read the chosen button.
                    viewModel.SetButtons(btns, () =>
                    {
                        CurrentCommandMessageBoxForAppDialog.Close();
                    });
                    CurrentCommandMessageBoxForAppDialog.DataContext = viewModel;
                    try
                    {
                        //此窗口是模态的
                        CurrentCommandMessageBoxForAppDialog.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "ShowAppDialogForApiStyle Exception", ex);
                    }

                    //窗口关闭后，获得返回值并发送接口
                    var clickButton = viewModel.SelectedButton;
                    // Closing the window without pressing a button leaves SelectedButton null, so
                    // no result is recorded.
                    if (clickButton != null)
                    {
                        dialog.AppButtonResult = new DialogButtonResult()
                        {
                            SelectButton = clickButton,
                            NotShowAgainChecked = viewModel.CheckStatus
                        };
                        if (string.IsNullOrEmpty(clickButton.url)) 
                            return;
                            
                        // URLs starting with "http" open in the browser; any other non-empty URL
                        // goes to the URL-scheme handler. That call is not awaited, so the loop
                        // does not wait for it.
                        if (clickButton.url.StartsWith("http"))
                        {
                            MainViewModel.Instance.OpenURL(clickButton.url);
                        }
                        else
                        {
                            MainViewModel.Instance.ExecuteUrlSchemeAsync(1, clickButton.url);
                        }
                    }
                });
            }
        }

        private void ShowApiDialogStandard(Dialog dialog)
        {
            if (dialog.standard != null)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "ShowApiDialogStandard dialog.standard:" + JsonUtils.ToJSON(dialog.standard));

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Stored in the field before showing, so an enqueue path can close this window
                    // while it is open.
                    this.CurrentButtonCommandMessageBoxForApiDialog = new NorviLio.View.MessageBox.ButtonCommandMessageBox();
                    var viewModel = new ButtonCommandMessageBoxViewModel(dialog.standard.NotShowAgain)
                    {
                        Title = dialog.standard.title,
                        Description = dialog.standard.desc,
                        Button1Content = "OK",
                        Button1Command = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
                        {
                            CurrentButtonCommandMessageBoxForApiDialog.Close();
                        })
                    };

                    // At most three buttons are used; an empty list becomes one OK button with an
                    // empty name.
                    var btns = dialog.standard.buttons.Take(3).ToList();
                    if (btns.Count == 0)
                    {
                        btns.Add(new StandardButton() { name = "", text = Resources.KEY_APIDIALOG_DEFAULTBTN_OK });
                    }
                    viewModel.SetButtons(btns, () =>
                    {
                        CurrentButtonCommandMessageBoxForApiDialog.Close();
                    });
                    CurrentButtonCommandMessageBoxForApiDialog.DataContext = viewModel;
                    try
                    {
                        //此窗口是模态的
                        CurrentButtonCommandMessageBoxForApiDialog.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.ERROR, "ShowApiDialogStandard Exception", ex);
                    }

                    //窗口关闭后，获得返回值并发送接口
                    var clickButton = viewModel.SelectedButton;
                    if (clickButton != null)
                    {
                        // Recorded on the dialog object, so DoneCallback and the code that queued
                        // the dialog can read it.
                        dialog.StandardButtonResult = new StandardButtonResult()
                        {
                            SelectButton = clickButton,
                            NotShowAgainChecked = viewModel.CheckStatus
                        };
                        if (string.IsNullOrEmpty(clickButton.url))
                            return;

                        //按钮类型：用户点击弹框中某按钮打开浏览器
                        if (clickButton.url.StartsWith("http"))
                        {
                            MainViewModel.Instance.OpenURL(clickButton.url);
                        }
                        //按钮类型：接口报错后点击retry重试
                        else if (clickButton.url.StartsWith("norvilio2"))
                        {
                            // Only the URL host and query are checked: host "api" with "retry" in
                            // the query. The dialog's name is then removed so that a dialog from
                            // the retried call can show again.
                            System.Uri.TryCreate(clickButton.url, System.UriKind.Absolute, out var uri);
                            if (uri.Host == "api" && uri.Query.Contains("retry"))
                            {
                                lock (ApiDialogNameList)
                                {
                                    ApiDialogNameList.Remove(dialog.name);
                                }

                                // Each check below compares APIUrl with "/{ApiVersion}/..." and
                                // starts the matching request again on a task that is not awaited,
                                // so the window closes without waiting for the retry.
                                string curApiVersion = NorviLio.Helpers.AppEnvHelper.GetAppEnv().ApiVersion;
                                if (dialog.APIUrl == $"/{curApiVersion}/app/log"
                                    || dialog.APIUrl == $"/{curApiVersion}/app/log/auto")
                                {
                                    Task.Run(async () =>
                                    {
                                        await MainMenuViewModel.UploadLogAsyncAction();
                                    });
                                }

                                if (dialog.APIUrl == $"/{curApiVersion}/app/upgrade")
                                {
                                    Task.Run(() =>
                                    {
                                        MainViewModel.Instance.GetRequesAppUpgradeInfo(true, false);
                                    });
                                }

                                if (dialog.APIUrl == $"/{curApiVersion}/device")
                                {
                                    Task.Run( async () =>
                                    {
                                        await MainViewModel.Instance.GetDeviceInfo();
                                    });
                                }

                                if (dialog.ApiMethod == APIMethod.POST && 
                                    dialog.APIUrl == $"/{curApiVersion}/user/device")
                                {
                                    // ApiStatus 106 or 107 makes the repeated login pass needBind
                                    // as true; any other status passes false.
                                    bool needBind = dialog.ApiStatus == 106 || dialog.ApiStatus == 107;
                                    Task.Run(() =>
                                    {
                                        MainViewModel.Instance.ExecLogin(MainViewModel.Instance.UserLoginUserName, MainViewModel.Instance.UserLoginPassword, needBind);
                                    });
                                }

                                //按钮类型：试用开始后panel倒计时显示52:20，用户将设备时间往后修改，在状态接口返回后判断，
                                //此时提示 Timing error.Please restart and try again\nretry
                                //用户点击retry按钮后重试status接口
                                if (dialog.APIUrl == $"/{AppEnvHelper.GetAppEnv().ApiVersion}/user/trial")
                                {
                                    // The trial retry restarts the counter on the free-membership
                                    // view model.
                                    Task.Run(() => MainViewModel.Instance.MemberShipForFreeViewModel.StartButtonCounter());
                                }
                            }
                            else
                            {
                                // Any other non-http URL goes to the same scheme handler that app
                                // dialogs use.
                                MainViewModel.Instance.ExecuteUrlSchemeAsync(1, clickButton.url);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Records the dialog as the current image dialog, then opens the overlay with the cached
        /// file path and the link URL. OpenImageDialog returns at once, so the loop does not block
        /// here.
        /// </summary>
        private void ShowApiDialogImage(Dialog dialog)
        {
            if (dialog.image != null)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "ShowApiDialogStandard dialog.image:" + JsonUtils.ToJSON(dialog.image));

                MainViewModel.Instance.CurrentImageDialog = dialog;
                OpenImageDialog(dialog.image.ImageFilePath, dialog.image.url);
            }
        }

        /// <summary>
        /// The cache key is the culture name, a dash and the file name; for culture "en-US" and
        /// file "a.png" the key is "en-US-a.png". A download is tried only when a media domain is
        /// known.
        /// </summary>
        public async Task DownloadAndEnqueueApiImageDialog(Dialog dialog, string domainMedia)
        {
            ApiImage imageDialog = dialog.image;
            ImageCacheService imageCacheService = new ImageCacheService();
            var lang = Resources.Culture.Name;
            var imageCache = await imageCacheService.GetImageCache(lang + '-' + imageDialog.filename);
            // The domainMedia argument takes precedence over the account's Domain.Media. With
            // neither set, any cached entry is used even after it has expired.
            if (!string.IsNullOrEmpty(domainMedia) || !string.IsNullOrEmpty(MainViewModel.Instance.CurrentAccount.Domain?.Media))
            {
                var domain = string.IsNullOrEmpty(domainMedia) ? MainViewModel.Instance.CurrentAccount.Domain?.Media : domainMedia;
                var requestUri = $"https://{domain}/dialogs/{imageDialog.filename}";

                if (imageCache == null || DateTime.Now > imageCache.Expired)
                {
                    imageCache = await imageCacheService.DownloadImage(requestUri, imageDialog.filename, lang,
                       MainViewModel.Instance.CurrentAccount.GID, MainViewModel.Instance.CurrentAccount.RID, imageCache?.Etag);
                }
            }

            // After a cache or download hit, the path is set and the dialog is queued again with
            // processImageDialog true, so it skips this download step.
            if (imageCache != null)
            {
                dialog.image.ImageFilePath = imageCache.ImageFilePath;
                EnqueApiDialog(dialog, false, true);
            }
            else
            {
                // Without an image, the alt text becomes a standard dialog: one Close button when
                // the image had no link, or View plus Close when it had one. The image is cleared
                // and CustomDialogType is set before queuing again.
                string message = imageDialog.alt;
                if (string.IsNullOrEmpty(imageDialog.url))
                {
                    // 仅展示图片的弹框
                    dialog.standard = new NorviLio.Model.Standard
                    {
                        title = Resources.KEY_TIPS,
                        desc = message,
                        buttons = new List<StandardButton>
                        {
                            new StandardButton
                            {
                                name = "close",
                                text = Resources.KEY_COMMON_CLOSE,
                                url = ""
                            }
                        }
                    };
                    dialog.image = null;
                    dialog.CustomDialogType = ApiDialogType.image;
                    EnqueApiDialog(dialog);
                }
                else
                {
                    // 展示图片+查看按钮的弹框
                    dialog.standard = new NorviLio.Model.Standard
                    {
                        title = Resources.KEY_TIPS,
                        desc = message,
                        buttons = new List<StandardButton>
                        {
                            new StandardButton
                            {
                                name = "click",
                                text = Resources.KEY_COMMON_VIEW,
                                url = imageDialog.url
                            },
                            new StandardButton
                            {
                                name = "close",
                                text = Resources.KEY_COMMON_CLOSE,
                                url = ""
                            }
                        }
                    };
                    dialog.image = null;
                    dialog.CustomDialogType = ApiDialogType.image;
                    EnqueApiDialog(dialog);
                }
            }
        }

        /// <summary>
        /// Records the source API and the dialog name on the view model before adding the toast. A
        /// duration of zero or less is replaced with 3, and isClearLastToast false lets the new
        /// toast stack on existing ones.
        /// </summary>
        private void ShowApiDialogToast(Dialog dialog)
        {
            if (dialog.toast != null)
            {
                MainViewModel.Instance.CurrentToastAPI = dialog.APIUrl;
                MainViewModel.Instance.CurrentToastName = dialog.name;
                if (dialog.toast.duration <= 0)
                {
                    dialog.toast.duration = 3;//持续时间为空时显示3秒
                }

                var appToast = new AppToastDialog
                {
                    message = dialog.toast.text,
                    lifeTime = dialog.toast.duration,
                    isClearLastToast = false
                };
                ShowAppToastCore(appToast);
            }
        }

        /// <summary>
        /// When isClearLastToast is set, the first toast is removed before the new one is added
        /// with its lifetime.
        /// </summary>
        private void ShowAppToastCore(AppToastDialog appToast)
        {
            if(appToast.isClearLastToast)
                MainViewModel.Instance.RemoveFirstToastMessage();
            MainViewModel.Instance.AddToastMessage(appToast.message, appToast.lifeTime);
        }

        //可用于自定义消息框的菜单项弹框和超时弹框
        private bool ShowAppDialogCore(AppDialogInfo appDialogInfo)
        {
            // Result is null when Application.Current is null, and it is mapped to false.
            // DialogResult is null when the window closes without a set result, which also gives
            // false.
            var result = Application.Current?.Dispatcher.Invoke(() =>
            {
                // The window is kept in UserMessageBox's static instance field, so other code can
                // reach the open box.
                UserMessageBox._userMessageBoxInstance = new UserMessageBox(appDialogInfo.Title, appDialogInfo.Message, appDialogInfo.RightButton, appDialogInfo.LeftButton,
                   appDialogInfo.MessageType, appDialogInfo.CheckedAction, appDialogInfo.DefaultCheckStatus);
                try
                {
                    //此窗口是模态的
                    UserMessageBox._userMessageBoxInstance.ShowDialog();
                    return UserMessageBox._userMessageBoxInstance.DialogResult;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "ShowAppDialogCore Exception", ex);
                    return false;
                }
            });
            return result ?? false;
        }

        private bool ShowVersionUpgradeDialogCore(AppDialogInfo appDialogInfo)
        {
            // Returns false if showing throws, and also when DialogResult is still null after the
            // window closes.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var msgBox = new VersionUpgradeMessageBox(appDialogInfo.Title, appDialogInfo.Message, appDialogInfo.UpgradeUrl,
                    appDialogInfo.LeftButton, appDialogInfo.RightButton, appDialogInfo.IsForceUpgrade);
                try
                {
                    //此窗口是模态的
                    msgBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "ShowVersionUpgradeDialogCore Exception", ex);
                    return false;
                }
                return msgBox.DialogResult ?? false;
            });
        }
    }
}
