/*
 * Holds the app-wide view model state behind the start window, main window, tray icon and dialogs,
 * as one partial class reached only through the static Instance. Server calls go through
 * APIHelperService, and their results land in bound properties, in the app's cache (DLLCacheData,
 * written back by SaveCacheData) and in the dialog queue of DialogDisplayService. Most setters
 * raise PropertyChanged under the names the views bind to, and several also re-raise the
 * properties derived from them. VPN control moves the status to Connecting or Disconnecting here,
 * while Connected and Disconnected, and the stop of the tick timer, come back through the SDK's
 * callbacks in DLLHelper. InitViewModel has to run once the cache has been read, since the
 * free-trial view model and the cached account are only set there.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Remoting.Contexts;
using System.Windows.Threading;

using PelvaNia;
using EltaTia;

using Utils;

using Hardcodet.Wpf.TaskbarNotification;

using Newtonsoft.Json;

using NorviLio.Logging;
using NorviLio.Service;
using NorviLio.Model;
using NorviLio.Notifier;
using NorviLio.View;
using NorviLio.Helpers;
using NorviLio.Interface;
using NorviLio.View.Controls;
using NorviLio.View.MessageBox;
using NorviLio.View.Converters;
using NorviLio.View.Pages;
using NorviLio.Properties;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Resources;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Media.TextFormatting;
using System.Globalization;
using Microsoft.Win32;
using System.Reflection.Emit;
using System.Threading;
using System.Security.Principal;
using System.Windows.Controls.Primitives;

namespace NorviLio.ViewModel
{
    public partial class MainViewModel : NotifyObject
    {

        #region startWindow
        /// <summary>
        /// Backing fields for the full-window cover spinner, its success tick and the log upload
        /// flag; all three start false.
        /// </summary>
        private bool _isShowCoverLoading = false;
        private bool _isShowCoverSuccessCheck = false;
        private bool _isLogUploading = false;
        /// <summary>
        /// Raises only on a real change, so setting true twice in a row notifies the view once.
        /// </summary>
        public bool IsShowCoverLoading
        {
            get { return _isShowCoverLoading; }
            set
            {
                if (_isShowCoverLoading != value)
                {
                    _isShowCoverLoading = value;
                    RaisePropertyChanged("IsShowCoverLoading");
                }
            }
        }
        /// <summary>
        /// Unlike its neighbours this setter raises on every assignment, even when the value is the
        /// same as before.
        /// </summary>
        public bool IsShowCoverSuccessCheck
        {
            get { return _isShowCoverSuccessCheck; }
            set
            {
                _isShowCoverSuccessCheck = value;
                RaisePropertyChanged("IsShowCoverSuccessCheck");
            }
        }

        /// <summary>
        /// A change here also re-raises MenuItems, so anything bound to the menu items recomputes
        /// whenever an upload starts or ends.
        /// </summary>
        public bool IsLogUploading
        {
            get
            {
                return _isLogUploading;
            }
            set
            {
                if (_isLogUploading != value)
                {
                    _isLogUploading = value;
                    RaisePropertyChanged("IsLogUploading");
                    RaisePropertyChanged("MenuItems");
                }
            }
        }

        /// <summary>
        /// Spinner for the version check; GetRequesAppUpgradeInfo also reads it as a guard, so a
        /// second manual check is dropped while one is still showing.
        /// </summary>
        private bool _isShowVersionCheckLoading = false;
        public bool IsShowVersionCheckLoading
        {
            get { return _isShowVersionCheckLoading; }
            set
            {
                if (_isShowVersionCheckLoading != value)
                {
                    _isShowVersionCheckLoading = value;
                    RaisePropertyChanged("IsShowVersionCheckLoading");
                }
            }
        }

        //start window
        private StartWindowsLoadingStatus _startWindowLoadingStatus = StartWindowsLoadingStatus.Start;

        /// <summary>
        /// The target percentage of the start window's bar, set from the loading status by
        /// UpdateProgress.
        /// </summary>
        private double _startWindowProgress = 0;

        /// <summary>
        /// The percentage actually shown; the background task in UpdateProgress steps it toward
        /// _startWindowProgress.
        /// </summary>
        private double _startWindowCurrentProgress = 0;
        /// <summary>
        /// The single stepping task; while it runs no other is started, and a running one picks up
        /// a new target because it reads the field on each pass.
        /// </summary>
        Task StartWindowProgressTask;


        /// <summary>
        /// Write-only: a new status sets the bar's target through UpdateProgress and re-raises the
        /// status text. StartWindowProgress itself is raised by the stepping task, not here.
        /// Setting the current status again does nothing.
        /// </summary>
        public StartWindowsLoadingStatus StartWindowsLoadingStatus
        {
            set
            {
                if (_startWindowLoadingStatus != value)
                {
                    _startWindowLoadingStatus = value;
                    UpdateProgress(value);
                    RaisePropertyChanged("StartWindowLoadingState");
                }
            }
        }

        /// <summary>
        /// Turns the current loading status into its localized text. Start, StartWindowLoaded and
        /// any status without a case give an empty string. The empty setter lets a two-way binding
        /// write without changing anything.
        /// </summary>
        public string StartWindowLoadingState
        {
            get
            {
                string statusString = "";
                switch (_startWindowLoadingStatus)
                {
                    case StartWindowsLoadingStatus.InitLoaclCacheData:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_INTCHACHE;
                        break;
                    case StartWindowsLoadingStatus.InitLocalDatabase:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_INTDB;
                        break;
                    case StartWindowsLoadingStatus.CheckEnv:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_ENVCHECK;
                        break;
                    case StartWindowsLoadingStatus.CheckAdaperV9:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_ADAPTERCHECK;
                        break;
                    case StartWindowsLoadingStatus.InitFalconSDK:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_INTSDK;
                        break;
                    case StartWindowsLoadingStatus.UpdatInternalNodeList:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_UPDATEINTERNALNODELIST;
                        break;

                    case StartWindowsLoadingStatus.RigisterDevice:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_REGISTERDEVICE;
                        break;
                    case StartWindowsLoadingStatus.GetDeviceInfo:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_GETDEVICEINFO;
                        break;

                    case StartWindowsLoadingStatus.Finished:
                        statusString = NorviLio.Properties.Resources.KEY_START_WINDOW_LOADING_FINISHI;
                        break;
                    default:
                        statusString = "";
                        break;
                }
                return statusString;
            }
            set
            {

            }
        }
        /// <summary>
        /// Gives the displayed value, not the target, so the bar moves in steps; writes from a
        /// binding are ignored.
        /// </summary>
        public double StartWindowProgress
        {
            get
            {
                return _startWindowCurrentProgress;
            }
            set
            {

            }
        }


        /// <summary>
        /// Maps each status to a target percentage and starts the animation toward it. Example:
        /// after CheckEnv (20), CheckAdaperV9 sets 50, and the task adds 2.5 every 50 ms, so 12
        /// steps take about 0.6 s. RigisterDevice and GetDeviceInfo share 95. Finished sets both
        /// values to 100 and raises at once, so the bar is full even before the task ends.
        /// </summary>
        private void UpdateProgress(StartWindowsLoadingStatus status)
        {
            switch (status)
            {
                case StartWindowsLoadingStatus.Start:
                    _startWindowProgress = 0;
                    break;
                case StartWindowsLoadingStatus.StartWindowLoaded:
                    _startWindowProgress = 5;
                    break;
                case StartWindowsLoadingStatus.InitLoaclCacheData:
                    _startWindowProgress = 10;
                    break;
                case StartWindowsLoadingStatus.InitLocalDatabase:
                    _startWindowProgress = 15;
                    break;
                case StartWindowsLoadingStatus.CheckEnv:
                    _startWindowProgress = 20;
                    break;
                case StartWindowsLoadingStatus.CheckAdaperV9:
                    _startWindowProgress = 50;
                    break;
                case StartWindowsLoadingStatus.InitFalconSDK:
                    _startWindowProgress = 80;
                    break;
                case StartWindowsLoadingStatus.UpdatInternalNodeList:
                    _startWindowProgress = 85;
                    break;
                case StartWindowsLoadingStatus.RigisterDevice:
                case StartWindowsLoadingStatus.GetDeviceInfo:
                    _startWindowProgress = 95;
                    break;
                case StartWindowsLoadingStatus.Finished:
                    _startWindowProgress = 100;
                    _startWindowCurrentProgress = 100;
                    RaisePropertyChanged("StartWindowProgress");
                    break;
            }
            try
            {
                // A new task starts only when none exists or the last has ended; otherwise the
                // running one just follows the new target.
                if (StartWindowProgressTask == null || StartWindowProgressTask.IsCompleted || StartWindowProgressTask.IsCanceled || StartWindowProgressTask.IsFaulted)
                {
                    StartWindowProgressTask = Task.Run(() =>
                    {
                        // Loops until the shown value equals the target; each pass raises
                        // StartWindowProgress from the worker thread.
                        while (_startWindowCurrentProgress != _startWindowProgress)
                        {
                            if (_startWindowCurrentProgress < _startWindowProgress)
                            {
                                // The step is at most 2.5 and never overshoots: from 93 toward 95
                                // it adds 2, landing exactly on the target so the loop can end.
                                _startWindowCurrentProgress += Math.Min(2.5, _startWindowProgress - _startWindowCurrentProgress);
                                Thread.Sleep(50);
                            }
                            else if (_startWindowCurrentProgress > _startWindowProgress)
                            {
                                // A lower target (for example the status set back to Start) is
                                // applied in one jump, without sleeping.
                                _startWindowCurrentProgress = _startWindowProgress;
                            }
                            RaisePropertyChanged("StartWindowProgress");
                        }
                        // Clearing the reference lets the next status change start a fresh task.
                        StartWindowProgressTask = null;
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure to start the task is only logged; the status text has already been
                // raised by the caller.
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("UpdateProgress"), ex);
            }
        }


        #endregion




        #region app version

        /// <summary>
        /// The marketing version from the app environment, for display.
        /// </summary>
        public static string AppVersion
        {
            get { return AppEnvHelper.GetAppEnv().MarketingVersion; }
        }
        #endregion


        /// <summary>
        /// Fire-and-forget upgrade check. isShowLoading marks a manual check: it shows the spinner,
        /// is skipped while one is already running, tells the upgrade dialog it was manual, and is
        /// the only case that shows an error notice. silentFlag is passed straight to the API. A
        /// server dialog takes precedence: it is queued when it has a toast, and the upgrade box is
        /// then not shown; otherwise the upgrade box appears only when the agent reports OK.
        /// </summary>
        public async void GetRequesAppUpgradeInfo(bool isShowLoading = true, bool silentFlag = false)
        {
            if (isShowLoading)
            {
                if (IsShowVersionCheckLoading)
                {
                    return;
                }
                IsShowVersionCheckLoading = true;
            }

            // The spinner is cleared once the call returns, whatever the outcome, so the guard
            // above opens again.
            APIResponse<Body_of_upgrade_API> response = await APIHelperService.GetRequesAppUpgradeInfo(silentFlag);

            if (isShowLoading)
            {
                IsShowVersionCheckLoading = false;
            }
            if (response.data != null)
            {
                if (response.data.Data?.dialog != null)
                {
                    if (response.data.Data.dialog.toast != null)
                    {
                        DialogDisplayService.EnqueApiDialog(response.data.Data.dialog, false, false);
                    }
                }
                else if (response.ApiAgentError == NorviLio.Exceptions.ApiAgentError.OK)
                {
                    VersionUpgradeMessageBox.ShowUpgradeDialog(response.data, isShowLoading);
                }
            }
            else if (!response.isErrorConsumed)
            {
                if (isShowLoading)
                {
                    NotifierHelper.ShowInformation(response.errorMsg, 3, "");
                }
            }

        }

        /// <summary>
        /// Asks the server to ensure the trial for the cached account's RID and gives back the
        /// server's dialog for the caller to show. A reply without Data, or a failure, gives null;
        /// a failure whose error nobody has handled also shows its message for 3 seconds.
        /// </summary>
        internal async Task<Dialog?> EnsureTrial()
        {
            Dialog? dialogData = null;
            APIResponse<Body_of_freetrial_API> response = await APIHelperService.EnsureTrial(DLLCacheData.Instance.CurrentLetsAccount.RID);

            if (response?.data != null)
            {
                if (response.data.Data != null)
                {
                    dialogData = response.data.Data.dialog;
                }
            }
            else if (!response.isErrorConsumed)
            {
                NotifierHelper.ShowInformation(response.errorMsg, 3, "");
            }
            return dialogData;
        }

        /// <summary>
        /// Refreshes the account from the server. The timestamp is taken before the request, so it
        /// marks when the data was asked for. On success the reply is merged into the account now
        /// shown, written to the cache, and published through CurrentAccount, whose setter runs
        /// OnCurrentAccountChanged. A server dialog is queued whether or not the reply was a
        /// success.
        /// </summary>
        internal async void GetAccountInfo(EltaTia.OnApiAgentErrorDelegate? onApiAgentError = null)
        {
            RefershUserInfoDataTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            APIResponse<Body_of_user_API> response = await APIHelperService.GetRequesOfGetAccountInfo();
            if (response.data != null)
            {
                if (response.data.IsSuccess())
                {
                    DLLCacheData.Instance.CurrentLetsAccount = response.data.MergeIntoLetsAccount(Instance.CurrentAccount);
                    APIHelperService.SaveCacheData(DLLCacheData.Instance);
                    CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                }
                if (response.data.Data?.dialog != null)
                {
                    DialogDisplayService.EnqueApiDialog(response.data.Data?.dialog, false, false);
                }
            }
            else if (!response.isErrorConsumed)
            {
                NotifierHelper.ShowInformation(response.errorMsg, 3, "");
            }
        }

        /// <summary>
        /// Lets only one SendDeviceAttribute run at a time, so two callers cannot both send the
        /// same pending attribute.
        /// </summary>
        private readonly SemaphoreSlim sendDeviceAttributeSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Sends the pending campaign attribute once. It runs only while Status.Self is false and
        /// Content.Self holds text; a success clears the content and timestamp and sets
        /// Status.Self, so later calls skip the send. A failed send changes nothing and is tried
        /// again on the next call. The semaphore is released in finally, so an exception from the
        /// API does not block later calls.
        /// </summary>
        public async Task SendDeviceAttribute()
        {
            await sendDeviceAttributeSemaphore.WaitAsync();
            try
            {
                if (!DLLCacheData.Instance.CampaignAttributeData.Status.Self && !string.IsNullOrEmpty(DLLCacheData.Instance.CampaignAttributeData.Content.Self))
                {
                    APIResponse<Body_of_device_API> response = await APIHelperService.SendDeviceAttributeCommand(DLLCacheData.Instance.CampaignAttributeData);
                    if (response.data != null && response.data.IsSuccess())
                    {
                        DLLCacheData.Instance.CampaignAttributeData.Content.TimeStamp = string.Empty;
                        DLLCacheData.Instance.CampaignAttributeData.Content.Self = string.Empty;
                        DLLCacheData.Instance.CampaignAttributeData.Status.Self = true;

                        // The app environment's ad campaign is recorded as uploaded when it is
                        // non-empty and differs from the stored one; an empty campaign keeps what
                        // was stored.
                        string nowCampaign = AppEnvHelper.GetAppEnv().ADCampaign;
                        string uploadedCampaign = DLLCacheData.Instance.UploadAdCampaignInfo;
                        if (!string.IsNullOrEmpty(nowCampaign) && nowCampaign != uploadedCampaign && DLLCacheData.Instance.UploadAdCampaignInfo != nowCampaign)
                        {
                            DLLCacheData.Instance.UploadAdCampaignInfo = nowCampaign;
                        }

                        // One save covers both the cleared attribute and the campaign record.
                        SaveCacheData();

                    }
                }
            }
            finally
            {
                sendDeviceAttributeSemaphore.Release();
            }
        }

        /// <summary>
        /// Fetches the device's registration and returns the response unchanged so the caller can
        /// handle errors. On success the account is merged and cached, the inviter flag is read
        /// from the whitelist, and the banner named by Dialog_banner is fetched. An empty banner
        /// name or a failed fetch clears ImageBannerData, which also hides the banner. A failed
        /// registration leaves all of this as it was.
        /// </summary>
        public async Task<APIResponse<Body_of_device_API>> GetRegisterDeviceInfo(bool silentFlag = false)
        {
            APIResponse<Body_of_device_API> response = await APIHelperService.GetRegisterDeviceInfo(silentFlag);

            if (response.data != null && response.data.IsSuccess())
            {
                DLLCacheData.Instance.CurrentLetsAccount = response.data.MergeIntoLetsAccount(CurrentAccount);
                APIHelperService.SaveCacheData(DLLCacheData.Instance);
                // With no whitelist in the reply, ShowHaveInviter keeps its earlier value.
                if (response.data.Whitelist != null)
                {
                    // 是否有邀请人，显示相应文案
                    ShowHaveInviter = response.data.Whitelist.Contains("referrer-id");
                }
                if (string.IsNullOrEmpty(response.data.Dialog_banner))
                {
                    ImageBannerData = null;
                }
                else
                {
                    // A second request, made only when a banner is named; the registration reply
                    // is returned only after it finishes.
                    APIResponse<Body_of_imageDialog_API> dialogResponse = await APIHelperService.GetRequesGetExtraResourceOfApp(response.data.Dialog_banner);
                    if (dialogResponse.data != null && dialogResponse.data.IsSuccess())
                    {
                        ImageBannerData = dialogResponse.data.Dialog;
                    }
                    else
                    {
                        ImageBannerData = null;
                    }
                }
            }
            return response;
        }



        #region ImageDialog

        /// <summary>
        /// Bound to the image dialog's click and close; both are set in the constructor to
        /// ImageClick and ImageClose.
        /// </summary>
        public ICommand ImageClickCommand { get; set; }

        public ICommand ImageCloseCommand { get; set; }

        public Dialog CurrentImageDialog { get; set; }

        private bool _isShowImageDialog = false;

        /// <summary>
        /// On a change it also asks the dialog service to check its queue, so closing the image
        /// dialog lets the next queued dialog show.
        /// </summary>
        public bool IsShowImageDialog
        {
            get
            {
                return _isShowImageDialog;
            }
            set
            {
                if (_isShowImageDialog != value)
                {
                    _isShowImageDialog = value;
                    RaisePropertyChanged("IsShowImageDialog");
                    MainViewModel.Instance.DialogDisplayService.CheckNeedShowDialog();
                }
            }
        }

        private BitmapImage _ImageDialog;

        /// <summary>
        /// The image dialog's display values below raise on every set, with no equality check.
        /// </summary>
        public BitmapImage ImageDialog
        {
            get { return _ImageDialog; }
            set { _ImageDialog = value; RaisePropertyChanged("ImageDialog"); }
        }

        private string _svgImagePath = string.Empty;

        public string SvgImagePath
        {
            get { return _svgImagePath; }
            set { _svgImagePath = value; RaisePropertyChanged("SvgImagePath"); }
        }

        private bool _isShowPng = false;

        /// <summary>
        /// IsShowPng and IsShowSvg pick which of the two image forms the dialog shows.
        /// </summary>
        public bool IsShowPng
        {
            get { return _isShowPng; }
            set { _isShowPng = value; RaisePropertyChanged("IsShowPng"); }
        }

        private bool _isShowSvg = false;

        public bool IsShowSvg
        {
            get { return _isShowSvg; }
            set { _isShowSvg = value; RaisePropertyChanged("IsShowSvg"); }
        }

        /// <summary>
        /// Its prefix decides what ImageClick does: http opens a browser, norvilio2 runs the URL
        /// scheme.
        /// </summary>
        public string ImageDialogUrl
        {
            get { return _imageDialogUrl; }
            set { _imageDialogUrl = value; RaisePropertyChanged("ImageDialogUrl"); }
        }

        public double ImageDialogWidth
        {
            get { return _ImageDialogWidth; }
            set { _ImageDialogWidth = value; RaisePropertyChanged("ImageDialogWidth"); }
        }

        public double ImageDialogHeight
        {
            get { return _ImageDialogHeight; }
            set { _ImageDialogHeight = value; RaisePropertyChanged("ImageDialogHeight"); }
        }
        #endregion



        private bool _isShowImageBanner = false;

        /// <summary>
        /// Normally driven by BannerImage: it becomes true when a decoded image is set and false
        /// when it is cleared or decoding fails.
        /// </summary>
        public bool IsShowImageBanner
        {
            get
            {
                return _isShowImageBanner;
            }
            set
            {
                if (_isShowImageBanner != value)
                {
                    _isShowImageBanner = value;
                    RaisePropertyChanged("IsShowImageBanner");
                }
            }
        }
        private ImageDialog _imageBannerData;

        /// <summary>
        /// A new banner object clears the old image, then decodes Base64_image (with any double
        /// quotes removed) into a bitmap. A blank image leaves the banner hidden; a decode failure
        /// is logged and hides it. BannerImageCursor is raised last because it depends on both the
        /// banner flag and the Url.
        /// </summary>
        public ImageDialog ImageBannerData
        {
            get
            {
                return _imageBannerData;
            }
            set
            {
                if (_imageBannerData != value)
                {
                    _imageBannerData = value;
                    RaisePropertyChanged("ImageBannerData");

                    // Clearing first means a banner without an image, or one that fails to decode,
                    // never keeps showing the previous picture.
                    this.BannerImage = null;
                    if (!string.IsNullOrWhiteSpace(_imageBannerData?.Base64_image))
                    {

                        try
                        {
                            // FromBase64String throws on malformed input, which lands in the catch
                            // below.
                            var data = Convert.FromBase64String(_imageBannerData.Base64_image.Replace("\"", ""));
                            MemoryStream stream = new MemoryStream(data);
                            BitmapImage bitmap = new BitmapImage();

                            bitmap.BeginInit();
                            bitmap.StreamSource = stream;
                            // OnLoad reads the whole stream during EndInit, so the bitmap no
                            // longer needs the MemoryStream afterwards.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();

                            // A frozen bitmap can be read from threads other than the one that
                            // created it.
                            bitmap.Freeze();
                            this.BannerImage = bitmap;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("ImageBannerData"), ex);
                            this.IsShowImageBanner = false;
                        }

                    }


                    RaisePropertyChanged("BannerImageCursor");
                }
            }
        }



        private BitmapImage _bannerImage;

        /// <summary>
        /// Setting it also sets IsShowImageBanner to whether an image is present.
        /// </summary>
        public BitmapImage BannerImage
        {
            get
            {
                return _bannerImage;
            }
            set
            {
                if (_bannerImage != value)
                {
                    _bannerImage = value;
                    this.RaisePropertyChanged("BannerImage");
                    this.IsShowImageBanner = this._bannerImage != null;
                }
            }
        }




        /// <summary>
        /// Opens the banner's target on click, only while the banner is shown; nothing happens when
        /// it is hidden.
        /// </summary>
        public void ShowBannerWebPage()
        {
            if (this._isShowImageBanner)
            {
                LogHelper.WriteLog(LogLevel.INFO, "try to open image_bnanner scheme");
                // A redirection scheme is tried first. The plain Url is the fallback when the
                // scheme is absent or is not norvilio2.
                if (string.IsNullOrEmpty(ImageBannerData.Redirection) || !OpenScheme(ImageBannerData.Redirection))
                {
                    LogHelper.WriteLog(LogLevel.INFO, "Try to open image_banner url");
                    TryOpenCustomerUrl(ImageBannerData?.Url, null, null);
                }
            }
        }





        /// <summary>
        /// Shows a hand only when the banner is shown and has a non-blank Url; a banner with only a
        /// Redirection shows the arrow.
        /// </summary>
        public System.Windows.Input.Cursor BannerImageCursor
        {
            get
            {
                if (_isShowImageBanner)
                {
                    if (!string.IsNullOrWhiteSpace(ImageBannerData?.Url))
                    {
                        return System.Windows.Input.Cursors.Hand;
                    }
                }
                return System.Windows.Input.Cursors.Arrow;
            }
        }



        #region UrlScheme
        /// <summary>
        /// Returns false at once for a null or empty string, without logging. A relative URI or
        /// another scheme is logged and also gives false.
        /// </summary>
        public bool OpenScheme(string sc)
        {
            Uri uri = null;
            if (!string.IsNullOrEmpty(sc))
            {
                // Only absolute URIs with the norvilio2 scheme, in any case, are forwarded. The
                // send is not awaited, so true means the send was started, not that it was
                // delivered.
                if (Uri.TryCreate(sc, UriKind.Absolute, out uri) && string.Equals(uri.Scheme, "norvilio2", StringComparison.OrdinalIgnoreCase))
                {
                    LogHelper.WriteLog(LogLevel.DEBUG, "Try to open scheme: " + sc);
                    NamedPipeHelper.SendAsync(sc);
                    LogHelper.WriteLog(LogLevel.INFO, "Open Scheme success");
                    return true;
                }
                LogHelper.WriteLog(LogLevel.INFO, "Open Scheme failed. scheme :" + sc);
            }

            return false;
        }

        /// <summary>
        /// Routes the image dialog's URL by prefix: anything starting with http (so https too)
        /// opens through OpenURL, a norvilio2 URL goes to ExecuteUrlSchemeAsync with 1, and any
        /// other value does nothing. The dialog is closed in every case.
        /// </summary>
        private void ImageClick()
        {
            LogHelper.WriteLog(LogLevel.INFO, "Try to open image_banner scheme");
            if (ImageDialogUrl.StartsWith("http"))
            {
                MainViewModel.Instance.OpenURL(ImageDialogUrl, false);
            }
            else if (ImageDialogUrl.StartsWith("norvilio2"))
            {
                ExecuteUrlSchemeAsync(1, ImageDialogUrl);
            }
            DialogDisplayService.CloseImageDialog();
        }

        /// <summary>
        /// Closes the image dialog without opening anything.
        /// </summary>
        private void ImageClose()
        {
            LogHelper.WriteLog(LogLevel.INFO, "Try to close image_banner window");
            DialogDisplayService.CloseImageDialog();
        }

        #endregion

        #region invite
        private Body_of_invite_API _inviteData;

        /// <summary>
        /// A new object re-raises every derived invite property and the empty tip, so each
        /// recomputes from it; assigning the same reference does nothing.
        /// </summary>
        public Body_of_invite_API InviteData
        {
            get
            {
                return _inviteData;
            }

            set
            {
                if (_inviteData != value)
                {
                    _inviteData = value;
                    RaisePropertyChanged("InviteRewards");
                    RaisePropertyChanged("InviteeNum");
                    RaisePropertyChanged("InviteGivenTimeValue");
                    RaisePropertyChanged("InviteGivenTimeUnit");
                    RaisePropertyChanged("InviteGivenMoneyCurrency");
                    RaisePropertyChanged("InviteGivenMoneyValue");

                    RaisePropertyChanged("IsShowInviteDataEmptyTip");
                }
            }
        }


        /// <summary>
        /// Empty string while no invite data has been loaded.
        /// </summary>
        public string InviteShareInfo
        {
            get { return _inviteData != null ? InviteData.Share_info : ""; }
        }


        /// <summary>
        /// Never null: gives the server's rewards, or a new empty list when there is no data or no
        /// Rewards, so the view can always bind to it.
        /// </summary>
        public List<InviteReward> InviteRewards
        {
            get
            {
                List<InviteReward> items = null;
                if (InviteData != null)
                {
                    items = InviteData.Rewards;
                }
                if (items == null)
                {
                    items = new List<InviteReward>();
                }
                return items;
            }
        }


        /// <summary>
        /// "0" until invite data arrives.
        /// </summary>
        public string InviteeNum
        {
            get { return _inviteData != null ? _inviteData.Invitee_num.ToString() : "0"; }
        }


        /// <summary>
        /// The formatting of the hours is left to ToDayHourDisplay; without data the value is "0".
        /// </summary>
        public string InviteGivenTimeValue
        {
            get { return _inviteData != null ? _inviteData.Given_hours.ToDayHourDisplay() : "0"; }
        }

        /// <summary>
        /// Days from 24 hours up, hours below: 48 hours picks the days unit, 23 picks hours; no
        /// data also picks hours.
        /// </summary>
        public string InviteGivenTimeUnit
        {
            get { return _inviteData != null && _inviteData.Given_hours >= 24 ? NorviLio.Properties.Resources.KEY_TIME_UNIT_DAYS : NorviLio.Properties.Resources.KEY_TIME_UNIT_HOURS; }
        }

        /// <summary>
        /// Falls back to a localized text when there is no data or the server sent no currency.
        /// </summary>
        public string InviteGivenMoneyCurrency
        {
            get { return _inviteData != null && _inviteData.Currency != null ? _inviteData.Currency : NorviLio.Properties.Resources.KEY_INVITE_MEMBER_SUCCESS_MONEY_CONTENT; }
        }
        /// <summary>
        /// "0" unless the data carries a Convert_amount.
        /// </summary>
        public string InviteGivenMoneyValue
        {
            get { return _inviteData != null && _inviteData.Convert_amount != null ? _inviteData.Convert_amount.ToString() : "0"; }
        }

        /// <summary>
        /// True when there are no rewards; since InviteRewards never returns null, this means an
        /// empty list.
        /// </summary>
        public bool IsShowInviteDataEmptyTip
        {
            get
            {
                return InviteRewards == null || InviteRewards.Count <= 0;
            }
        }

        private bool _isShowUpdateInviteShareInfoLoading = false;
        /// <summary>
        /// The invite section's own spinner, used instead of the cover when UpdateInviteShareInfo
        /// is not asked to cover the whole window.
        /// </summary>
        public bool IsShowUpdateInviteShareInfoLoading
        {
            get { return _isShowUpdateInviteShareInfoLoading; }
            set
            {
                if (_isShowUpdateInviteShareInfoLoading != value)
                {
                    _isShowUpdateInviteShareInfoLoading = value;
                    RaisePropertyChanged("IsShowUpdateInviteShareInfoLoading");
                }
            }
        }

        /// <summary>
        /// 更新用户邀请信息
        /// </summary>
        public async void UpdateInviteShareInfo(bool isShowMainLoading)
        {
            // The dialog service's group name list is cleared before the request is made.
            Instance.DialogDisplayService.ClearAppDialogGroupNameList();

            // isShowMainLoading picks the full cover or the section's spinner; the same choice is
            // undone after the reply, whatever its outcome.
            if (isShowMainLoading)
            {
                IsShowCoverLoading = true;
            }
            else
            {
                IsShowUpdateInviteShareInfoLoading = true;
            }

            // Marks when the invite data was asked for, then requests it for the OS region.
            RefershInviteeInfoDataTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            APIResponse<Body_of_invite_API> response = await APIHelperService.GetRequesOfInviterInfo(SystemEnvHelper.GetOSRegion());
            if (isShowMainLoading)
            {
                IsShowCoverLoading = false;
            }
            else
            {
                IsShowUpdateInviteShareInfoLoading = false;
            }


            // A server dialog is queued even when the reply is not a success; only a success
            // replaces InviteData. A failure shows a notice only when it has a non-blank message
            // nobody has handled.
            if (response.data != null)
            {
                if (response.data.Data?.dialog != null)
                {
                    DialogDisplayService.EnqueApiDialog(response.data.Data?.dialog, false, false);
                }
                if (response.data.IsSuccess())
                {
                    InviteData = response.data;
                }

            }
            else if (!response.isErrorConsumed && !String.IsNullOrWhiteSpace(response.errorMsg))
            {
                NotifierHelper.ShowInformation(response.errorMsg, 3, "");
            }


        }



        /// <summary>
        /// The part of KEY_INVITE_TIP3 before its first {0}; the tail gives the part after it, so
        /// the view can put its own element in between. Example: "Invite {0} now" gives "Invite "
        /// and " now". Without a {0} both give an empty string.
        /// </summary>
        public static string InviteTipDisplayHeader
        {
            get
            {
                // 分割： 传递格式{0}
                string format = "{0}";
                string formatContent = NorviLio.Properties.Resources.KEY_INVITE_TIP3;
                int formatIndex = formatContent.IndexOf(format);
                if (formatIndex >= 0)
                {
                    return formatContent.Substring(0, formatIndex);
                }
                return "";
            }
        }


        public static string InviteTipDisplayTail
        {
            get
            {
                // 分割： 传递格式{0}
                string format = "{0}";
                string formatContent = NorviLio.Properties.Resources.KEY_INVITE_TIP3;
                int formatIndex = formatContent.IndexOf(format);
                if (formatIndex >= 0)
                {
                    // Skips the three characters of {0} itself.
                    return formatContent.Substring(formatIndex + format.Length);
                }
                return "";
            }
        }



        /// <summary>
        /// GID wrapped in full-width parentheses.
        /// </summary>
        public string InviteTipDisplayID
        {
            get { return "（" + GID + "）"; }
        }


        #endregion





        #region MessageCenter

        /// <summary>
        /// Starts as an empty list, so the counters below have something to iterate before the
        /// first fetch.
        /// </summary>
        private List<MessageNode> _messages = new List<MessageNode>();

        /// <summary>
        /// A new list reference re-raises all message-derived properties; assigning the same list
        /// does nothing.
        /// </summary>
        public List<MessageNode> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                if (_messages != value)
                {
                    _messages = value;
                    RaiseMessagesChanged();
                }
            }
        }

        /// <summary>
        /// The one place that re-raises every property computed from Messages, including MenuItems.
        /// </summary>
        private void RaiseMessagesChanged()
        {
            RaisePropertyChanged("Messages");
            RaisePropertyChanged("IsShowMessageCenterEmptyTip");
            RaisePropertyChanged("IsHasUnreadUrgencyMessage");
            RaisePropertyChanged("UnreadUrgencyMessage");
            RaisePropertyChanged("UnreadMessageCounter");
            RaisePropertyChanged("IsHasUnreadMessage");
            RaisePropertyChanged("UnreadMessageCounterDisplayStr");
            RaisePropertyChanged("MenuItems");
        }

        /// <summary>
        /// A message opened in the message center: marked read in the database, so the unread count
        /// drops and the next refresh keeps the mark.
        /// </summary>
        public async void ReadMessage(MessageNode message)
        {
            await NorviLio.DB.LetsDatabase.Database.MarkMessageReadAsync(message);
            // Raised only after the database write finishes, so the counters are re-read after the
            // mark is made.
            RaiseMessagesChanged();
        }


        public bool IsShowMessageCenterEmptyTip
        {
            get
            {
                return Messages == null || Messages.Count <= 0;
            }
        }


        /// <summary>
        /// Counts the messages not yet read by walking the whole list each time it is read.
        /// </summary>
        public int UnreadMessageCounter
        {
            get
            {
                int unreadMessageCount = 0;
                foreach (MessageNode messageNode in Messages)
                {
                    if (!messageNode.IsRead) { unreadMessageCount++; }
                }
                return unreadMessageCount;
            }
        }

        /// <summary>
        /// Returns true at the first unread message; with none the final count check gives false.
        /// </summary>
        public bool IsHasUnreadMessage
        {
            get
            {
                foreach (var messageNode in Messages)
                {
                    if (!messageNode.IsRead) { return true; }
                }

                return this.UnreadMessageCounter > 0;
            }
        }


        public string UnreadMessageCounterDisplayStr
        {
            get
            {
                return UnreadMessageCounter.ToString();
            }
        }

        /// <summary>
        /// True when any message is both urgent and unread.
        /// </summary>
        public bool IsHasUnreadUrgencyMessage
        {
            get
            {
                foreach (MessageNode messageNode in Messages)
                {
                    if (messageNode.Is_urgency && !messageNode.IsRead) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// The first urgent unread message in list order, or null when there is none.
        /// </summary>
        public MessageNode? UnreadUrgencyMessage
        {
            get
            {
                foreach (MessageNode messageNode in Messages)
                {
                    if (messageNode.Is_urgency && !messageNode.IsRead) { return messageNode; }
                }
                return null;
            }
        }
        private bool _isShowMessageCenterLoading = false;
        public bool IsShowMessageCenterLoading
        {
            get { return _isShowMessageCenterLoading; }
            set
            {
                if (_isShowMessageCenterLoading != value)
                {
                    _isShowMessageCenterLoading = value;
                    RaisePropertyChanged("IsShowMessageCenterLoading");
                }
            }
        }

        /// <summary>
        /// Fire-and-forget fetch of the message center. The spinner shows even for a silent fetch.
        /// A thrown request is logged and ends the method with the spinner off and the list
        /// unchanged. A server dialog is queued whatever the result; on success the notices are
        /// written to the database and then become Messages. A database failure is only logged, and
        /// the new list is shown anyway.
        /// </summary>
        public async void GetRequesGetBrodcastInfo(bool silentFlag = false)
        {
            this.IsShowMessageCenterLoading = true;
            APIResponse<Body_of_message_API> response;
            try
            {
                // The timestamp marks when the messages were asked for, before the reply.
                RefershBroadcastInfoDataTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                response = await APIHelperService.GetRequesGetBrodcastInfo(silentFlag);
            }
            catch (Exception ex)
            {
                this.IsShowMessageCenterLoading = false;
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("MainViewModel GetRequesGetBrodcastInfo"), ex);
                return;
            }
            this.IsShowMessageCenterLoading = false;
            if (response.data != null)
            {
                if (response.data.Data?.dialog != null)
                {
                    DialogDisplayService.EnqueApiDialog(response.data.Data?.dialog, false, false);
                }
                if (response.data.IsSuccess())
                {
                    try
                    {
                        await NorviLio.DB.LetsDatabase.Database.UpdateMessagesAsync(response.data.Notice);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("GetRequesGetBrodcastInfo"), ex);
                    }
                    // The server's list replaces the old one, so every message-derived property is
                    // raised through the setter.
                    Messages = response.data.Notice;
                }
            }
            else if (!response.isErrorConsumed && !String.IsNullOrWhiteSpace(response.errorMsg))
            {
                NotifierHelper.ShowInformation(response.errorMsg, 3, "");
            }

            return;
        }
        #endregion


        #region ToastMessage


        /// <summary>
        /// Timer, expiry and text of the toast message currently shown, and whether it is visible.
        /// </summary>
        private System.Timers.Timer toastimer;
        int currentExpiredTime;
        private string _currentToastMessage = "";
        private bool _isToastMessageVisable = false;
        #endregion




        #region internal server list select









        //internal nodes
        private bool _isOnRoutingTypeOrSelectNodeChanging = false;



        /// <summary>
        /// Backing fields of NodeList and ContinentDatas.
        /// </summary>
        private List<NodeItem> _nodeList;

        private List<ContinentData> _continentDatas;


        #endregion


        #region side menu button










        #endregion





        #region HomeWindow

        //net setting
        private bool _isShowNetSettingLoading = false;
        /// <summary>
        /// Spinner for the network setting tab; raised only on a change.
        /// </summary>
        public bool IsShowNetSettingLoading
        {
            get { return _isShowNetSettingLoading; }
            set
            {
                if (_isShowNetSettingLoading != value)
                {
                    _isShowNetSettingLoading = value;
                    RaisePropertyChanged("IsShowNetSettingLoading");
                }
            }
        }



        /// <summary>
        /// Tracks which user panel is shown. The default is the auth guide, the panel before log in.
        /// </summary>
        private UserInfoShowType _currentUserInfoShowType = UserInfoShowType.AuthGuide;

        /// <summary>
        /// Backing fields of the login form: the error tips, the entered account and password, and
        /// the account now shown.
        /// </summary>
        private bool _isLoginUsernameErrorTipVisible = false;




        private string _loginAccount;



        private bool _isLoginPasswordErrorTipVisible = false;





        private string _loginPassword;




        private LetsAccount _currentAccount;




        /// <summary>
        /// Account panel state: whether the device list and the password are shown, and the font
        /// sizes of the account and password texts, starting at 18.
        /// </summary>
        private bool _isShowDeviceList = false;







        private bool _isUserInfoPwdVisible = false;


        private double _accountUserFontSize = 18;
        private double _accountPasswordFontSize = 18;

        #endregion







        //userInfo
        private string _userInfoDisplayPwd;


        private long _expiredDate;

        private long _edate;

        /// <summary>
        /// A plain field: changing it sends no notification.
        /// </summary>
        public bool IsConnectGiftWindowShowing = false;

        #region timmer
        /// <summary>
        /// The tick timer of StartTimeTick; it is created and disposed only under lock(this).
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Seconds between the timer's log lines (StartTimeTick).
        /// </summary>
        private long timerInterval = 3;
        /// <summary>
        /// Ticks since the last start; times timerInterval it gives the seconds in the log line,
        /// and StopTimeTick resets it to 0.
        /// </summary>
        private int timerCounter = 0;
        #endregion

        #region vpnconnecting
        /// <summary>
        /// Poll counter of ExecStopVPNAsyncAndWaitResult; each step stands for 100 ms.
        /// </summary>
        int vpnstopcheck = 0;

        /// <summary>
        /// The config last handed to the SDK by a start or an update; exposed as
        /// ConnectingVPNConfig.
        /// </summary>
        private VPNConnectConfig _connectingVPNConfig;

        private VPNConnectConfig _lastSuccessVPNConfig;


        #endregion



        #region 内存优化 仅应用在登录过程
        private bool _isUpdateing;
        /// <summary>
        /// Set while CheckOSEnvForOpenVPNAsync runs, so a second check started at the same time
        /// returns false at once.
        /// </summary>
        private bool _isCheckingOSEnvAsync;


        #endregion

        /// <summary>
        /// The services are created once in the constructor and are readonly, so every caller
        /// shares the same instances for the life of the process.
        /// </summary>
        public readonly ErrorInfoService ErrorInfoService;
        public readonly IDialogDisplayService DialogDisplayService;
        public readonly IAPIHelper APIHelperService;


        /// <summary>
        /// Child view models. The free-trial one is created only in InitViewModel, so it is null
        /// before that; the other two come from the constructor.
        /// </summary>
        private MemberShipForFreeViewModel _memberShipForFreeViewModel;




        private MemberShipFreezeViewModel _memberShipFreezeViewModel;



        private AppSettingViewModel _appSettingViewModel;



        /// <summary>
        /// _isAppInited picks the main window over the start window in ShowWindow;
        /// _mainWindowEverLoaded marks that the main window has loaded at least once.
        /// </summary>
        private bool _isAppInited = false;
        private bool _mainWindowEverLoaded = false;


        private Window _currentWindow;

        private TaskbarIcon _TaskbarIcon;

        private System.Globalization.CultureInfo _sysCulture;




        private bool _isAppActivated = false;
        private bool _isBackToUserInfoTab = false;


        private bool _isSDKInitSuccess = false;

        //drag move window
        private bool _isDragMove = false;

        /// <summary>
        /// Created in the constructor; a concurrent queue, so notices can be added from any thread.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<string> _notifierHelperMsg;



        bool mIsShowChangedErrorDialog;
        bool _haveCheckAppUpdateInfo = false;

        /// <summary>
        /// Unix seconds of the last request for each kind of data. 0 means never asked, so the
        /// first WindowLoadedAPIAction always fetches device info, since now minus 0 is far above
        /// 60.
        /// </summary>
        long _refershDeviceInfoDataTimestamp = 0;
        long _refershNodeInfoDataTimestamp = 0;
        long _refershInviteeInfoDataTimestamp = 0;
        long _refershBroadcastInfoDataTimestamp = 0;
        long _refershUserInfoDataTimestamp = 0;
        FreeTrialInfo _freeTrialCacheData;
        /// <summary>
        /// Stays UnknownInstall until something sets it.
        /// </summary>
        public InstallType CurrentInstallType = InstallType.UnknownInstall;

        private bool _isShowStartWindowLoading = false;

        /// <summary>
        /// Raised only on a change.
        /// </summary>
        public bool IsShowStartWindowLoading
        {
            get => _isShowStartWindowLoading;
            set
            {
                if (_isShowStartWindowLoading != value)
                {
                    _isShowStartWindowLoading = value;
                    RaisePropertyChanged(nameof(IsShowStartWindowLoading));
                }
            }
        }


        #region instance, services and child view models

        /// <summary>
        /// The process-wide view model. App's constructor reads it first, so it and the services it
        /// creates exist before any window, dialog or SDK call.
        /// </summary>
        public static MainViewModel Instance { get; } = new MainViewModel();

        /// <summary>
        /// Private, so Instance is the only object. The services, two child view models, the notice
        /// queue and the image dialog commands are made here; the free-trial view model and the
        /// account wait for InitViewModel.
        /// </summary>
        private MainViewModel()
        {
            DialogDisplayService = new DialogDisplayService();
            ErrorInfoService = new ErrorInfoService();
            APIHelperService = new APIHelper();
            MemoryMonitorService = new MemoryMonitorService();
            _memberShipFreezeViewModel = new MemberShipFreezeViewModel();
            _appSettingViewModel = new AppSettingViewModel();
            _notifierHelperMsg = new ConcurrentQueue<string>();
            ImageClickCommand = new RelayCommand(ImageClick);
            ImageCloseCommand = new RelayCommand(ImageClose);
        }

        /// <summary>
        /// Fills in what comes from the app's cache, once it has been read from the SDK at start.
        /// </summary>
        public void InitViewModel(DLLCacheData info)
        {
            // A cache without trial data gets an empty FreeTrialInfo, so the free-trial view model
            // always receives an object.
            _freeTrialCacheData = info.FreeTrialInfoData ?? new FreeTrialInfo();
            MemberShipForFreeViewModel = new MemberShipForFreeViewModel(_freeTrialCacheData);
            // Goes through the setter, so OnCurrentAccountChanged runs for the cached account too.
            CurrentAccount = info.CurrentLetsAccount;
            // A cached account that has logged in opens on its user panel.
            if (!string.IsNullOrEmpty(CurrentAccount?.Username))
            {
                CurrentUserInfoShowType = UserInfoShowType.UserInfo;
            }
        }

        /// <summary>
        /// Watches the app's memory while the VPN is connected.
        /// </summary>
        public MemoryMonitorService MemoryMonitorService { get; }

        /// <summary>
        /// The private setter raises, so bindings made before InitViewModel pick up the view model
        /// it creates.
        /// </summary>
        public MemberShipForFreeViewModel MemberShipForFreeViewModel
        {
            get => _memberShipForFreeViewModel;
            private set
            {
                _memberShipForFreeViewModel = value;
                RaisePropertyChanged(nameof(MemberShipForFreeViewModel));
            }
        }

        /// <summary>
        /// Both are created once in the constructor and never replaced.
        /// </summary>
        public MemberShipFreezeViewModel MemberShipFreezeViewModel => _memberShipFreezeViewModel;

        public AppSettingViewModel AppSettingViewModel => _appSettingViewModel;

        /// <summary>
        /// Saves the app's cache (DLLCacheData) in the SDK's storage.
        /// </summary>
        public void SaveCacheData()
        {
            // Writes the whole shared cache object, so any field changed on DLLCacheData.Instance
            // before this call is saved with it.
            APIHelperService.SaveCacheData(DLLCacheData.Instance);
        }

        #endregion

        #region app state

        /// <summary>
        /// Raises and runs OnCurrentAccountChanged on every assignment, even of the same object, so
        /// each refresh of the account reruns that handler.
        /// </summary>
        public LetsAccount CurrentAccount
        {
            get => _currentAccount;
            set
            {
                _currentAccount = value;
                RaisePropertyChanged(nameof(CurrentAccount));
                OnCurrentAccountChanged();
            }
        }

        /// <summary>
        /// Raised only on a change; TracePageEvent reads it to name the account tab's screen.
        /// </summary>
        public UserInfoShowType CurrentUserInfoShowType
        {
            get => _currentUserInfoShowType;
            set
            {
                if (_currentUserInfoShowType != value)
                {
                    _currentUserInfoShowType = value;
                    RaisePropertyChanged(nameof(CurrentUserInfoShowType));
                }
            }
        }

        /// <summary>
        /// The login form's fields raise on every set.
        /// </summary>
        public string UserLoginUserName
        {
            get => _loginAccount;
            set
            {
                _loginAccount = value;
                RaisePropertyChanged(nameof(UserLoginUserName));
            }
        }

        public string UserLoginPassword
        {
            get => _loginPassword;
            set
            {
                _loginPassword = value;
                RaisePropertyChanged(nameof(UserLoginPassword));
            }
        }

        /// <summary>
        /// When each kind of server data was last asked for, in Unix seconds.
        /// </summary>
        public long RefershUserInfoDataTimestamp
        {
            get => _refershUserInfoDataTimestamp;
            set { _refershUserInfoDataTimestamp = value; RaisePropertyChanged(nameof(RefershUserInfoDataTimestamp)); }
        }

        /// <summary>
        /// WindowLoadedAPIAction compares this one with the clock to skip a device refresh newer
        /// than 60 seconds.
        /// </summary>
        public long RefershDeviceInfoDataTimestamp
        {
            get => _refershDeviceInfoDataTimestamp;
            set { _refershDeviceInfoDataTimestamp = value; RaisePropertyChanged(nameof(RefershDeviceInfoDataTimestamp)); }
        }

        public long RefershInviteeInfoDataTimestamp
        {
            get => _refershInviteeInfoDataTimestamp;
            set { _refershInviteeInfoDataTimestamp = value; RaisePropertyChanged(nameof(RefershInviteeInfoDataTimestamp)); }
        }

        public long RefershBroadcastInfoDataTimestamp
        {
            get => _refershBroadcastInfoDataTimestamp;
            set { _refershBroadcastInfoDataTimestamp = value; RaisePropertyChanged(nameof(RefershBroadcastInfoDataTimestamp)); }
        }

        public long RefershNodeInfoDataTimestamp
        {
            get => _refershNodeInfoDataTimestamp;
            set { _refershNodeInfoDataTimestamp = value; RaisePropertyChanged(nameof(RefershNodeInfoDataTimestamp)); }
        }

        /// <summary>
        /// The SDK's init (LibInit and WarmAPI) succeeded; the OS events reach the SDK only then.
        /// </summary>
        public bool IsSDKInitSuccess
        {
            // Raised only on a change; CheckConnectedStatus reconnects only once it is true.
            get => _isSDKInitSuccess;
            set
            {
                if (_isSDKInitSuccess != value)
                {
                    _isSDKInitSuccess = value;
                    RaisePropertyChanged(nameof(IsSDKInitSuccess));
                }
            }
        }

        /// <summary>
        /// The start-up chain has finished (account known); the start window then opens the main one.
        /// </summary>
        public bool IsAppInited
        {
            // Read by ShowWindow to choose between the main and the start window.
            get => _isAppInited;
            set
            {
                if (_isAppInited != value)
                {
                    _isAppInited = value;
                    RaisePropertyChanged(nameof(IsAppInited));
                }
            }
        }

        public bool IsAppActivated
        {
            get => _isAppActivated;
            set
            {
                if (_isAppActivated != value)
                {
                    _isAppActivated = value;
                    RaisePropertyChanged(nameof(IsAppActivated));
                }
            }
        }

        /// <summary>
        /// The OS culture the app started under, kept apart from the chosen app language.
        /// </summary>
        public CultureInfo SysCulture
        {
            // Raises on every set.
            get => _sysCulture;
            set
            {
                _sysCulture = value;
                RaisePropertyChanged(nameof(SysCulture));
            }
        }

        /// <summary>
        /// The app keeps its logs beside itself rather than under the user's profile.
        /// </summary>
        public bool IsSelfContained { get; set; }

        /// <summary>
        /// The time the user has spent in the app, sent with the analytics events.
        /// </summary>
        public System.Diagnostics.Stopwatch AppEngagementTime { get; } = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// The SDK's log level: the temporary one saved in the registry while it has not expired,
        /// else INFO.
        /// </summary>
        public LogLevel CurrentLogLevel => LogLevelExtensions.ParsefromServerData(LogLevel.INFO, DLLHelper.readLogLevel());

        /// <summary>
        /// Notices that arrived while no main window was loaded; the main window shows them on load.
        /// </summary>
        public ConcurrentQueue<string> NotifierHelperMsg => _notifierHelperMsg;

        #endregion

        #region windows and tray

        /// <summary>
        /// The window shown now (start or main window). The dialog service shows nothing while there
        /// is none, so a new one wakes it.
        /// </summary>
        public Window CurrentWindow
        {
            // Raised only on a change, and each new value, including null, asks the dialog service
            // to check its queue.
            get => _currentWindow;
            set
            {
                if (_currentWindow != value)
                {
                    _currentWindow = value;
                    RaisePropertyChanged(nameof(CurrentWindow));
                    DialogDisplayService.CheckNeedShowDialog();
                }
            }
        }

        /// <summary>
        /// True while a start or main window is the current one.
        /// </summary>
        public bool HasWindowShown()
        {
            return _currentWindow != null;
        }

        /// <summary>
        /// Brings the current window to the front, or opens one: the main window once the app is
        /// set up, else the start window, which moves on to the main one by itself.
        /// </summary>
        public void ShowWindow()
        {
            // Runs synchronously on the UI thread; without a current Application nothing happens.
            // The new window is made current before Show, and the current window is activated in
            // every case.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_currentWindow == null)
                {
                    CurrentWindow = IsAppInited ? (Window)new MainWindow() : new StartWindow();
                    _currentWindow.Show();
                }
                else if (_currentWindow.WindowState == WindowState.Minimized)
                {
                    _currentWindow.WindowState = WindowState.Normal;
                }
                _currentWindow?.Activate();
            });
        }

        /// <summary>
        /// The window is no longer current before Close runs, so anything Close triggers already
        /// sees no current window and the dialog service has already been told.
        /// </summary>
        public void CloseWindow()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                Window window = _currentWindow;
                CurrentWindow = null;
                window?.Close();
            });
        }

        /// <summary>
        /// Raises on every set.
        /// </summary>
        public bool MainWindowEverLoaded
        {
            get => _mainWindowEverLoaded;
            set
            {
                _mainWindowEverLoaded = value;
                RaisePropertyChanged(nameof(MainWindowEverLoaded));
            }
        }

        /// <summary>
        /// The main window's layout: Maximized is the wide one with the tabs, Normal the narrow one.
        /// It is kept in the cache for the next start and applied to the main window at once.
        /// </summary>
        public WindowState StateToRecover
        {
            get => _stateToRecover;
            set
            {
                _stateToRecover = value;
                // The cache is written only when the state differs, so setting the same layout
                // again saves nothing.
                if (DLLCacheData.Instance.CurrentWindowState != value)
                {
                    DLLCacheData.Instance.CurrentWindowState = value;
                    SaveCacheData();
                }
                RaisePropertyChanged(nameof(StateToRecover));
                RaisePropertyChanged(nameof(IsShowMainGridLarge));
                // The resize is queued on the UI thread and applies only when the current window
                // is a MainWindow; with the start window shown, the value is only kept.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (_currentWindow as MainWindow)?.UpdateWindowSize(value);
                }));
            }
        }

        /// <summary>
        /// True for the wide layout; the getter of StateToRecover uses the same field.
        /// </summary>
        public bool IsShowMainGridLarge => _stateToRecover == WindowState.Maximized;

        /// <summary>
        /// Raises on every set.
        /// </summary>
        public bool IsDragMove
        {
            get => _isDragMove;
            set
            {
                _isDragMove = value;
                RaisePropertyChanged(nameof(IsDragMove));
            }
        }

        /// <summary>
        /// The "still working in the background" notice is shown the first time the main window is
        /// closed in a session.
        /// </summary>
        public bool IsShownBackgroundNotify { get; set; }

        /// <summary>
        /// Traces the main window's tab as an analytics screen; the account tab by the panel it shows.
        /// </summary>
        public void TracePageEvent(int tabIndex)
        {
            // The tab index is cast to the side menu's button type; an index without a case traces
            // Main. On the account tab, AuthGuide and any panel without a case trace AccountGuide.
            string screenName;
            switch ((SideMenuConverter.SideMenuButtonType)tabIndex)
            {
                case SideMenuConverter.SideMenuButtonType.Account:
                    switch (CurrentUserInfoShowType)
                    {
                        case UserInfoShowType.Login: screenName = GA4ScreenPageName.AccountLogin; break;
                        case UserInfoShowType.Register: screenName = GA4ScreenPageName.AccountRegister; break;
                        case UserInfoShowType.UserInfo: screenName = GA4ScreenPageName.Account; break;
                        case UserInfoShowType.AccountSetting: screenName = GA4ScreenPageName.AccountSettings; break;
                        case UserInfoShowType.ChangePassword: screenName = GA4ScreenPageName.AccountPassword; break;
                        case UserInfoShowType.DeleteAccount: screenName = GA4ScreenPageName.AccountDelete; break;
                        default: screenName = GA4ScreenPageName.AccountGuide; break;
                    }
                    break;
                case SideMenuConverter.SideMenuButtonType.NetworkSetting: screenName = GA4ScreenPageName.Country; break;
                case SideMenuConverter.SideMenuButtonType.Referral: screenName = GA4ScreenPageName.Referral; break;
                case SideMenuConverter.SideMenuButtonType.FreeTrial: screenName = GA4ScreenPageName.FreeTrial; break;
                case SideMenuConverter.SideMenuButtonType.Message: screenName = GA4ScreenPageName.Message; break;
                case SideMenuConverter.SideMenuButtonType.Settings: screenName = GA4ScreenPageName.Settings; break;
                default: screenName = GA4ScreenPageName.Main; break;
            }
            GA4Service.TraceScreenEvent(screenName);
        }

        /// <summary>
        /// The server data the main window shows when it loads: the messages (the menu counts the
        /// unread ones), the device's account when older than a minute and, on the first load, a
        /// silent upgrade check.
        /// </summary>
        public void WindowLoadedAPIAction(bool mainWindowEverLoaded)
        {
            // Each call is fire-and-forget, so the three requests run side by side. Example: last
            // device fetch at 1000, now 1061: 61 > 60, so it fetches; at 1060 it does not.
            GetRequesGetBrodcastInfo(true);
            if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - RefershDeviceInfoDataTimestamp > 60)
            {
                GetDeviceInfo(false);
            }
            if (!mainWindowEverLoaded)
            {
                GetRequesAppUpgradeInfo(false, true);
            }
        }

        /// <summary>
        /// Tray images for connected, disconnected and in-between states; UpdateTaskbarIcon picks
        /// among them.
        /// </summary>
        public System.Windows.Media.ImageSource ConnectedTaskBarIconsource { get; set; }

        public System.Windows.Media.ImageSource DisconnectedTaskBarIconsource { get; set; }

        public System.Windows.Media.ImageSource ConnectingTaskBarIconsource { get; set; }

        /// <summary>
        /// The tray icon; its image follows the VPN status.
        /// </summary>
        public TaskbarIcon TaskbarIcon
        {
            // Setting the icon applies the image for the current VPN status at once.
            get => _TaskbarIcon;
            set
            {
                _TaskbarIcon = value;
                UpdateTaskbarIcon();
            }
        }

        /// <summary>
        /// Connecting and Disconnecting both use the connecting image. The icon and image are
        /// copied to locals, so the queued UI-thread action sets what was chosen now; with either
        /// missing, nothing is queued.
        /// </summary>
        private void UpdateTaskbarIcon()
        {
            TaskbarIcon taskbarIcon = _TaskbarIcon;
            System.Windows.Media.ImageSource iconSource =
                _currentVPNStatus == VPNStatus.Connected ? ConnectedTaskBarIconsource
                : _currentVPNStatus == VPNStatus.Disconnected ? DisconnectedTaskBarIconsource
                : ConnectingTaskBarIconsource;
            if (taskbarIcon != null && iconSource != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() => taskbarIcon.IconSource = iconSource));
            }
        }

        #endregion

        #region vpn

        /// <summary>
        /// The node and route of a connection: VPNSelectNode is a country code, "00" for smart connect.
        /// </summary>
        public class VPNConnectConfig
        {
            public string VPNSelectNode { get; set; }
            public RoutingTypes RoutingType { get; set; }
        }

        /// <summary>
        /// Starts Disconnected, the only status from which ExecStartVPN proceeds.
        /// </summary>
        private VPNStatus _currentVPNStatus = VPNStatus.Disconnected;
        private string _currentConnectCountry;
        private WindowState _stateToRecover = WindowState.Normal;

        /// <summary>
        /// Configs asked for while a connection was being made; the latest is applied once it is up.
        /// </summary>
        private readonly ConcurrentQueue<VPNConnectConfig> _vpnConnectConfigQueue = new ConcurrentQueue<VPNConnectConfig>();

        /// <summary>
        /// Connecting and Disconnecting are set here when a start or stop is asked; Connected and
        /// Disconnected come from the SDK's state callback.
        /// </summary>
        public VPNStatus CurrentVPNStatus
        {
            // Raised only on a change, and every change also updates the tray image.
            get => _currentVPNStatus;
            set
            {
                if (_currentVPNStatus != value)
                {
                    _currentVPNStatus = value;
                    RaisePropertyChanged(nameof(CurrentVPNStatus));
                    UpdateTaskbarIcon();
                }
            }
        }

        /// <summary>
        /// The country of the node the VPN is connected to.
        /// </summary>
        public string CurrentConnectCountry
        {
            get => _currentConnectCountry;
            set
            {
                if (_currentConnectCountry != value)
                {
                    _currentConnectCountry = value;
                    RaisePropertyChanged(nameof(CurrentConnectCountry));
                }
            }
        }

        /// <summary>
        /// Asks DLLHelper to refresh the connected country.
        /// </summary>
        public void UpdateCurrentConnectCountry()
        {
            DLLHelper.UpdateCurrentConnectCountry();
        }

        /// <summary>
        /// The chosen node, kept in the cache: a country code, or "00" for smart connect.
        /// </summary>
        public string VPNSelectNode => DLLCacheData.Instance.VPNSelectNode;

        /// <summary>
        /// The node list the SDK keeps, published at start and after each refresh; the node picker is
        /// built again from each.
        /// </summary>
        public List<NodeItem> NodeList
        {
            // Raises and rebuilds ContinentDatas on every set, so the picker always matches the
            // latest list.
            get => _nodeList;
            set
            {
                _nodeList = value;
                RaisePropertyChanged(nameof(NodeList));
                UpdateContinentDatas();
            }
        }

        /// <summary>
        /// The node picker of the network setting tab: NodeList's countries by continent, the chosen
        /// node selected (Auto when the list doesn't hold it).
        /// </summary>
        public List<ContinentData> ContinentDatas
        {
            // Only UpdateContinentDatas sets it.
            get => _continentDatas;
            private set
            {
                _continentDatas = value;
                RaisePropertyChanged(nameof(ContinentDatas));
            }
        }

        /// <summary>
        /// The chosen code is passed by ref to a local copy, so whatever the helper writes into it
        /// is not stored back in the cache.
        /// </summary>
        private void UpdateContinentDatas()
        {
            string selectCountryCode = VPNSelectNode;
            ContinentDatas = CountryHelper.GetContinentData(NodeList.Select(node => node.Country).ToList(), ref selectCountryCode, OnCountryNodeChange, LevelType);
        }

        /// <summary>
        /// A country chosen in the node picker: switched to while connected (the user confirms), else
        /// kept for the next connect. A switch declined or failed shows the kept node again.
        /// </summary>
        private void OnCountryNodeChange(string countryCode)
        {
            // Keeps the cached routing type and changes only the node. While connecting the config
            // is queued and onUpdated is not called, so the picker keeps the new choice until the
            // queued config is used.
            ExecUpdateVPN(new VPNConnectConfig { VPNSelectNode = countryCode, RoutingType = DLLCacheData.Instance.DNSRoutingType }, false, isUpdated =>
            {
                if (!isUpdated)
                {
                    UpdateContinentDatas();
                }
            });
        }

        /// <summary>
        /// The country nodes built for the node list; each is told when a change starts or ends.
        /// </summary>
        public List<CountryNode> AffectedCountryNodes { get; } = new List<CountryNode>();

        /// <summary>
        /// A node or route change is being applied; every node reads as locked until it ends.
        /// </summary>
        public bool IsOnRoutingTypeOrSelectNodeChanging
        {
            // Each affected node is told on a change so its lock state is re-read. The list is
            // copied first, so it can change during the loop without breaking the foreach.
            get => _isOnRoutingTypeOrSelectNodeChanging;
            set
            {
                if (_isOnRoutingTypeOrSelectNodeChanging != value)
                {
                    _isOnRoutingTypeOrSelectNodeChanging = value;
                    RaisePropertyChanged(nameof(IsOnRoutingTypeOrSelectNodeChanging));
                    foreach (CountryNode countryNode in AffectedCountryNodes.ToList())
                    {
                        countryNode.RaiseIsNodeLockedChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Read only; the start and update paths set the backing field.
        /// </summary>
        public VPNConnectConfig ConnectingVPNConfig => _connectingVPNConfig;

        public VPNConnectConfig LastSuccessVPNConfig
        {
            get => _lastSuccessVPNConfig;
            set => _lastSuccessVPNConfig = value;
        }

        /// <summary>
        /// Takes the latest config asked for while connecting and drops the older ones.
        /// </summary>
        public bool TryGetLatestVPNConnectConfigFromQueue(out VPNConnectConfig vpnConnectConfig)
        {
            // Drains the queue and keeps the last entry. Example: A, B and C queued give C with
            // the queue emptied; an empty queue gives false and null.
            vpnConnectConfig = null;
            while (_vpnConnectConfigQueue.TryDequeue(out VPNConnectConfig queued))
            {
                vpnConnectConfig = queued;
            }
            return vpnConnectConfig != null;
        }

        private VPNConnectConfig CachedVPNConnectConfig()
        {
            // A fresh object each call, from the node and routing type now in the cache.
            return new VPNConnectConfig { VPNSelectNode = VPNSelectNode, RoutingType = DLLCacheData.Instance.DNSRoutingType };
        }

        /// <summary>
        /// Connects with the cached node and route. A start by the user first runs the pre-connect
        /// environment checks. The result comes through the SDK's callbacks (DLLHelper); a refused
        /// start shows the SDK's error.
        /// </summary>
        public async void ExecStartVPN(StartVPNTypes startVPNType)
        {
            // Only a disconnected VPN is started; any other status is logged and ignored.
            if (CurrentVPNStatus != VPNStatus.Disconnected)
            {
                LogHelper.WriteLog(LogLevel.INFO, "ExecStartVPN ignored, VPN status: " + CurrentVPNStatus);
                return;
            }
            // Connecting is set before the checks, so a second press during the dialogs is ignored
            // by the guard above; a failed or declined check sets Disconnected again.
            CurrentVPNStatus = VPNStatus.Connecting;
            if (startVPNType == StartVPNTypes.StartByButton && !await CheckOSEnvForOpenVPNAsync())
            {
                CurrentVPNStatus = VPNStatus.Disconnected;
                return;
            }
            // The config is read from the cache after the checks, so a node chosen during them is
            // the one used.
            VPNConnectConfig vpnConnectConfig = CachedVPNConnectConfig();
            _connectingVPNConfig = vpnConnectConfig;
            // The tick timer starts before the SDK call; the SDK's state callback is what stops it
            // after success.
            StartTimeTick();
            // OpenVPN runs on the thread pool. A true result leaves the status at Connecting for
            // the callback to move on; false undoes the timer and the status and shows the SDK's
            // error.
            Tuple<bool, int, DLLHelper.ErrorInfoObject> result = await Task.Run(() => DLLHelper.OpenVPN(startVPNType, vpnConnectConfig));
            if (!result.Item1)
            {
                StopTimeTick();
                CurrentVPNStatus = VPNStatus.Disconnected;
                ErrorInfoService.DisplayError(result.Item3);
            }
        }

        /// <summary>
        /// Reconnects: stops, and the "disconnected" state callback starts again (DLLHelper).
        /// </summary>
        public void ExecReStartVPN(StartVPNTypes startVPNType)
        {
            // With nothing running this is a plain start; otherwise the start type and the
            // reconnect flag are left for DLLHelper before stopping, and the stop itself is made
            // with StartByAuto.
            if (CurrentVPNStatus == VPNStatus.Disconnected)
            {
                ExecStartVPN(startVPNType);
                return;
            }
            DLLHelper.StartVPNType = startVPNType;
            DLLHelper.ReconnectOnDisconnected = true;
            ExecStopVPNAsync(StartVPNTypes.StartByAuto);
        }

        /// <summary>
        /// Applies another node or route. While connecting it is queued until the connection is up;
        /// while disconnected it is only kept for the next start. Unless restarting is the default,
        /// the user is asked first. onUpdated gets whether the config was applied.
        /// </summary>
        public async void ExecUpdateVPN(VPNConnectConfig vpnConnectConfig, bool isDefaultRestart, Action<bool> onUpdated)
        {
            // A queued config does not call onUpdated and is not saved to the cache here.
            if (CurrentVPNStatus == VPNStatus.Connecting)
            {
                _vpnConnectConfigQueue.Enqueue(vpnConnectConfig);
                return;
            }
            // Disconnected and Disconnecting skip the branch below, so the config is only saved
            // for the next start and reported as applied.
            bool isUpdated = true;
            if (CurrentVPNStatus == VPNStatus.Connected)
            {
                // EnqueueAppDialogAndWaitResult gives true for the left button, here the switch;
                // any other answer reports false and saves nothing.
                if (!isDefaultRestart && !await DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo
                {
                    Title = Resources.KEY_COUNTRY_CHANGE_TIP_TITLE,
                    Message = Resources.KEY_COUNTRY_CHANGE_TIP,
                    LeftButton = Resources.KEY_VPN_SWITCH,
                    RightButton = Resources.KEY_VPN_SWITCH_IGNORE,
                    MessageType = MessageType.None,
                }))
                {
                    onUpdated?.Invoke(false);
                    return;
                }
                // Nodes read as locked only while the SDK call runs; the lock is lifted whether it
                // succeeds or fails.
                IsOnRoutingTypeOrSelectNodeChanging = true;
                _connectingVPNConfig = vpnConnectConfig;
                Tuple<bool, int, DLLHelper.ErrorInfoObject> result = await Task.Run(() => DLLHelper.UpdateVPN(vpnConnectConfig));
                IsOnRoutingTypeOrSelectNodeChanging = false;
                isUpdated = result.Item1;
                if (isUpdated)
                {
                    LastSuccessVPNConfig = vpnConnectConfig;
                    NotifierHelper.ShowInformation(Resources.KEY_VPN_COUNTRY_UPDATE_SUCCESS);
                }
                else
                {
                    ErrorInfoService.DisplayError(result.Item3);
                }
            }
            // The cache changes only when the config was applied; a declined or failed switch
            // keeps the old node and route.
            if (isUpdated)
            {
                DLLCacheData.Instance.VPNSelectNode = vpnConnectConfig.VPNSelectNode;
                DLLCacheData.Instance.DNSRoutingType = vpnConnectConfig.RoutingType;
                SaveCacheData();
            }
            onUpdated?.Invoke(isUpdated);
        }

        /// <summary>
        /// Asks the SDK to disconnect; the state callback reports when it has. A stop by the user
        /// also clears the cached "connected" flag (DLLHelper.CloseVPN), so the next start does not
        /// reconnect.
        /// </summary>
        public Task ExecStopVPNAsync(StartVPNTypes stopVPNType)
        {
            // Configs queued while connecting are dropped with the connection.
            TryGetLatestVPNConnectConfigFromQueue(out _);
            // Already disconnected: nothing to stop, and a completed task is returned.
            if (CurrentVPNStatus == VPNStatus.Disconnected)
            {
                return Task.CompletedTask;
            }
            CurrentVPNStatus = VPNStatus.Disconnecting;
            StartTimeTick();
            // The task ends when CloseVPN returns; that the VPN is down is reported later by the
            // state callback.
            return Task.Run(() => DLLHelper.CloseVPN(stopVPNType));
        }

        /// <summary>
        /// Disconnects and returns once the SDK has: used when the process exits.
        /// </summary>
        public void ExecStopVPNSync(StartVPNTypes stopVPNType)
        {
            // Blocks until CloseVPNSync returns; unlike the async stop it does not start the tick
            // timer or drain the queued configs.
            if (CurrentVPNStatus != VPNStatus.Disconnected)
            {
                CurrentVPNStatus = VPNStatus.Disconnecting;
                DLLHelper.CloseVPNSync(stopVPNType);
            }
        }

        /// <summary>
        /// Disconnects and waits, at most timeoutMs, until the SDK reports it (before an upgrade
        /// restarts the app). The cached "connected" flag stays, so the new version reconnects.
        /// </summary>
        public async Task ExecStopVPNAsyncAndWaitResult(int timeoutMs)
        {
            // Polls every 100 ms. Example: timeoutMs 3000 allows up to 30 waits; it returns
            // earlier once Disconnected. On timeout it returns without error, and the status may
            // still be Disconnecting; a timeoutMs of 0 or less does not wait at all.
            await ExecStopVPNAsync(StartVPNTypes.StartByAuto);
            const int checkIntervalMs = 100;
            for (vpnstopcheck = 0; CurrentVPNStatus != VPNStatus.Disconnected && vpnstopcheck * checkIntervalMs < timeoutMs; vpnstopcheck++)
            {
                await Task.Delay(checkIntervalMs);
            }
        }

        /// <summary>
        /// The VPN was connected when the app last ran (it was not stopped by the user): connect
        /// again.
        /// </summary>
        public void CheckConnectedStatus()
        {
            // All three must hold: the SDK is ready, the cache says the VPN was connected, and
            // nothing is running now.
            if (IsSDKInitSuccess && DLLCacheData.Instance.IsVPNConnected && CurrentVPNStatus == VPNStatus.Disconnected)
            {
                LogHelper.WriteLog(LogLevel.INFO, "CheckConnectedStatus: the VPN was connected, reconnect");
                NotifierHelper.ShowInformation(Resources.KEY_VPN_AUTO_CONNECT_TIP);
                ExecStartVPN(StartVPNTypes.StartByAuto);
            }
        }

        /// <summary>
        /// Logs, every timerInterval seconds, a connect or disconnect that the SDK has not finished
        /// yet; the state callback stops it with StopTimeTick.
        /// </summary>
        private void StartTimeTick()
        {
            // Any earlier timer is stopped first, so at most one ticks at a time.
            StopTimeTick();
            lock (this)
            {
                // timerInterval is in seconds; 3 gives 3000 ms. AutoReset makes it tick until
                // StopTimeTick, on a thread-pool thread.
                timer = new System.Timers.Timer(timerInterval * 1000) { AutoReset = true };
                timer.Elapsed += (sender, e) =>
                {
                    timerCounter++;
                    // Example: the third tick during a connect logs "VPN still Connecting after
                    // 9s".
                    LogHelper.WriteLog(LogLevel.INFO, $"VPN still {CurrentVPNStatus} after {timerCounter * timerInterval}s");
                };
                timer.Start();
            }
        }

        public void StopTimeTick()
        {
            // Shares the lock with StartTimeTick; with no timer the calls do nothing and only the
            // counter is reset.
            lock (this)
            {
                timer?.Stop();
                timer?.Dispose();
                timer = null;
                timerCounter = 0;
            }
        }

        /// <summary>
        /// The SDK refused the connection because the membership has expired (errno 102): offer to
        /// renew it.
        /// </summary>
        public void ShowConnectVPNExpired()
        {
            // Not awaited. The renew button carries the norvilio2 purchase URL, the cancel button
            // none.
            DialogDisplayService.EnqueAppDialogForApiStyleAsync(new AppDialogInfo
            {
                Title = Resources.KEY_SDK_ERROR_102_TITLE,
                Message = Resources.KEY_SDK_ERROR_102_CONTENT,
                Buttons = new List<StandardButton>
                {
                    new StandardButton { name = "main", text = Resources.KEY_RENEW_NOW, url = "norvilio2://purchase" },
                    new StandardButton { name = "close", text = Resources.KEY_COMMON_CANCEL, url = "" },
                },
                AppDialogType = AppDialogType.ApiStyle,
            });
        }

        #endregion

        #region environment checks

        /// <summary>
        /// Before any window: checks that the SDK's files are there, then runs the SDK's low-level
        /// init. A failure is shown with its restart or support choices.
        /// </summary>
        public static async Task ExecAppInitSDKLowLevel()
        {
            // On a failed check the dialog is shown outside the queue; the left button restarts
            // the app, the right opens online support. Either way the SDK init is skipped.
            AppEnvCheckResult appEnvCheckResult = AppEnvCheck.CheckEnvForInitApp();
            if (!appEnvCheckResult.IsSuccess)
            {
                bool isRestart = await Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(new AppDialogInfo
                {
                    Title = appEnvCheckResult.TipTitle,
                    Message = appEnvCheckResult.TipContent,
                    LeftButton = Resources.KEY_APP_RESTART,
                    RightButton = Resources.KEY_ONLINE_SUPPORT,
                    ShowWithoutQueue = true,
                    AppDialogType = AppDialogType.Normal,
                });
                if (isRestart)
                {
                    Instance.RestartAPP(false);
                }
                else
                {
                    IntercomMessageBox.OpenCustomerUrlAsync();
                }
                return;
            }
            // The low-level init is reached only after the file check passes; a failure shows the
            // SDK's error through the error service.
            Tuple<bool, DLLHelper.ErrorInfoObject> result = await SDKInitHelper.Instance.LowLevelInitAsync();
            if (!result.Item1)
            {
                Instance.ErrorInfoService.DisplayError(result.Item2);
            }
        }

        /// <summary>
        /// On the main window's first load: warns of the services known to disturb the VPN, each
        /// until the user ticks "don't show again".
        /// </summary>
        public async Task EnvCheck()
        {
            // The checks run on the thread pool. The main-window checks are kept only when due by
            // their register key, or always in debug; the two service checks are always added, and
            // null results are dropped before the dialogs.
            List<AppEnvCheckResult> appEnvCheckResults = await Task.Run(() =>
            {
                List<AppEnvCheckResult> results = AppEnvCheck.CheckEnvForEnterMainWindows()
                    .Where(result => AppEnvCheck.IsDebug || AppEnvCheck.NeedToCheckNow(result.RegisterKey)).ToList();
                results.Add(AppEnvCheck.CheckExpressServiceRun());
                results.Add(AppEnvCheck.CheckWlanAutoConfigServiceRunning());
                return results.Where(result => result != null).ToList();
            });
            // Each warning waits until the previous one is closed, so they appear one at a time.
            foreach (AppEnvCheckResult appEnvCheckResult in appEnvCheckResults)
            {
                await ShowEnvCheckDialogAsync(appEnvCheckResult);
            }
        }

        /// <summary>
        /// Before a start by the user: IPv6, an overlong hosts file, a Wi-Fi hotspot and HuoRong can
        /// each keep the VPN from working. Each is shown with what can be done about it; the start
        /// goes on unless the user closes a warning without choosing.
        /// </summary>
        public async Task<bool> CheckOSEnvForOpenVPNAsync()
        {
            // A check already in progress makes this call return false, which ExecStartVPN treats
            // as a declined start.
            if (_isCheckingOSEnvAsync)
            {
                return false;
            }
            _isCheckingOSEnvAsync = true;
            try
            {
                // One shared "continue" button; a warning closed without any button gives null and
                // ends the check with false.
                StandardButton continueButton = new StandardButton { name = "continue", text = Resources.KEY_CONTINUE_CONNECT_VPN, url = "" };

                // The IPv6 warning offers only continue (and its help link when it has one).
                AppEnvCheckResult ipv6Result = await Task.Run(AppEnvCheck.CheckIpv6);
                if (ipv6Result != null && await ShowEnvCheckDialogAsync(ipv6Result, continueButton) == null)
                {
                    return false;
                }

                if (await Task.Run(AppEnvCheck.CheckEtcHost))
                {
                    StandardButton cleanUpButton = new StandardButton { name = "clean", text = Resources.KEY_CHECK_ENV_ETC_HOST_CLEAN_UP_NOW, url = "" };
                    StandardButton chosen = await ShowEnvCheckDialogAsync(new AppEnvCheckResult(false, Resources.KEY_DETECTED_ETCHOST_TOO_MANY_LINES_TITLE,
                        Resources.KEY_CHECK_ENV_ETC_HOST_TOO_MANY_LINES_TIPS, Resources.KEY_DETECTED_ETCHOST_TOO_MANY_LINES_URL_HELPER,
                        AppEnvCheck.SetNotCheckHostsForNext14Days), cleanUpButton, continueButton);
                    // Choosing clean runs the clean-up off the UI thread and reports its result;
                    // the start then goes on either way.
                    if (chosen == null)
                    {
                        return false;
                    }
                    if (chosen.name == cleanUpButton.name)
                    {
                        bool isCleaned = await Task.Run(AppEnvCheck.CleanUpHostFile);
                        NotifierHelper.ShowInformation(isCleaned ? Resources.KEY_CHECK_ENV_ETC_HOST_CLEAN_UP_SUCCESS : Resources.KEY_CHECK_ENV_ETC_HOST_CLEAN_UP_FAILED);
                    }
                }

                if (await AppEnvCheck.CheckHotpot())
                {
                    StandardButton stopButton = new StandardButton { name = "stop", text = Resources.KEY_CHECK_ENV_WIFI_HOTSPOT_STOP_NOW, url = "" };
                    StandardButton chosen = await ShowEnvCheckDialogAsync(new AppEnvCheckResult(false, Resources.KEY_DETECTED_WIFIHOTSPOT_ENABLE_TITLE,
                        Resources.KEY_CHECK_ENV_FAILED_WIFI_HOSTSPOT_ENABLE, AppEnvCheck.SetNotCheckHotpotForNext14Days), stopButton, continueButton);
                    if (chosen == null)
                    {
                        return false;
                    }
                    // Choosing stop turns the hotspot off and confirms it; continue leaves it on
                    // and goes on.
                    if (chosen.name == stopButton.name)
                    {
                        await AppEnvCheck.StopWifiHotspotEnable();
                        NotifierHelper.ShowInformation(Resources.KEY_CHECK_ENV_WIFI_HOTSPOT_STOP_SUCCESS);
                    }
                }

                // The && means the warning is shown only when HuoRong is detected; closing it
                // without a choice ends with false.
                if (await Task.Run(AppEnvCheck.CheckHuoRong) && await ShowEnvCheckDialogAsync(new AppEnvCheckResult(false, Resources.KEY_DETECTED_HUORONG_RUNNING_TITLE,
                    Resources.KEY_HUORONG_EMAIL_WARNING, AppEnvCheck.SetNotCheckHuoRongForNext14Days), continueButton) == null)
                {
                    return false;
                }
                return true;
            }
            finally
            {
                // The guard is reset even when a check throws, so later starts are not blocked.
                _isCheckingOSEnvAsync = false;
            }
        }

        /// <summary>
        /// Shows one environment warning with the given buttons, a help link when it has one, and a
        /// "don't show again" box that runs its NotShowAgainAction. Gives the button chosen, or null
        /// when the warning was closed without one.
        /// </summary>
        private async Task<StandardButton> ShowEnvCheckDialogAsync(AppEnvCheckResult appEnvCheckResult, params StandardButton[] buttons)
        {
            // A help link adds a "view" button after the given ones; with no buttons and no link a
            // single "got it" is added. Example: EnvCheck passes no buttons, so a result with a
            // link shows only "view", one without shows "got it".
            List<StandardButton> dialogButtons = buttons.ToList();
            if (!string.IsNullOrEmpty(appEnvCheckResult.HelpUrl))
            {
                dialogButtons.Add(new StandardButton { name = "help", text = Resources.KEY_COMMON_VIEW, url = appEnvCheckResult.HelpUrl });
            }
            if (dialogButtons.Count == 0)
            {
                dialogButtons.Add(new StandardButton { name = "ok", text = Resources.KEY_COMMON_GOT_IT, url = "" });
            }
            DialogButtonResult dialogButtonResult = await DialogDisplayService.EnqueAppDialogForApiStyleAsync(new AppDialogInfo
            {
                Title = appEnvCheckResult.TipTitle,
                Message = appEnvCheckResult.TipContent,
                Buttons = dialogButtons,
                NotShowAgain = true,
                AppDialogType = AppDialogType.ApiStyle,
            });
            // The "don't show again" box is always offered; when ticked, the result's own action
            // runs whatever button was chosen.
            if (dialogButtonResult?.NotShowAgainChecked == true)
            {
                appEnvCheckResult.NotShowAgainAction?.Invoke();
            }
            return dialogButtonResult?.SelectButton;
        }

        #endregion


        public static System.Windows.Thickness SlogonTextMargin
        {
            //判断是否有中文，因欧美语系中不持续中文，故有中文时特殊设置间距
            get
            {
                string slogonStr = NorviLio.Properties.Resources.KEY_APP_SLOGON_TITLE;
                bool isContainCNStr = false;
                for (int i = 0; i < slogonStr.Length; i++)
                {
                    if (Regex.IsMatch(slogonStr[i].ToString(), @"[\u4e00-\u9fbb]+"))
                    {
                        isContainCNStr = true;
                        break;
                    }
                }
                if (SystemEnvHelper.GetCurrentUILang().ToLower().Contains("zh") & isContainCNStr)
                {
                    return new System.Windows.Thickness(5, 0, 5, 0);
                }
                else
                {
                    return new System.Windows.Thickness(0, 0, 0, 0);
                }

            }
        }
    }
}
