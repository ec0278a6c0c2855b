using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Remoting.Contexts;
using System.Windows.Threading;

using PelvaNia;
using NorviLio.Config;
using EltaTia;

using Utils;
using WindowsRegHelper;

using Hardcodet.Wpf.TaskbarNotification;

using Newtonsoft.Json;

using NorviLio.Service;
using NorviLio.Model;
using NorviLio.Notifier;
using NorviLio.View;
using NorviLio.Helpers;
using NorviLio.Interface;
using NorviLio.View.Controls;
using NorviLio.View.MessageBox;
using System.Windows.Media.Imaging;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using System.Windows.Input;
using System.IO;
using System.Resources;
using System.Windows.Controls;
using System.Web.UI.WebControls;
using CommunityToolkit.Mvvm.Input;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Media.TextFormatting;
using System.Globalization;
using NorviLio.Util;
using ADClassLibrary;
using Microsoft.Win32;
using ScriptHelperForCSharp;
using System.Reflection.Emit;
using System.Threading;
using System.Security.Principal;
using Microsoft.VisualBasic.Logging;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Microsoft.Shell;
using JalneRix.Model;

namespace NorviLio.ViewModel
{
    public partial class MainViewModel : NotifyObject
    {

        #region startWindow
        private bool _isShowCoverLoading = false;
        private bool _isShowCoverSuccessCheck = false;
        private bool _isLogUploading = false;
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
        public bool IsShowCoverSuccessCheck
        {
            get { return _isShowCoverSuccessCheck; }
            set
            {
                _isShowCoverSuccessCheck = value;
                RaisePropertyChanged("IsShowCoverSuccessCheck");
            }
        }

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

        private double _startWindowProgress = 0;

        private double _startWindowCurrentProgress = 0;
        Task StartWindowProgressTask;


        /// <summary>
        /// Write-only. The displayed text is read through StartWindowLoadingState, and the setter
        /// raises that name rather than this property's name.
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
        /// Statuses with no case, such as Start and StartWindowLoaded, show an empty string.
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
        /// Returns the animated value, not the target. The empty setter only lets a binding assign
        /// to it.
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
        /// Maps each startup status to a target percentage on a 0–100 scale. A status with no case
        /// keeps the previous target.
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
                // Both device steps map to the same 95 target, so moving between them adds no
                // visible progress.
                case StartWindowsLoadingStatus.RigisterDevice:
                case StartWindowsLoadingStatus.GetDeviceInfo:
                    _startWindowProgress = 95;
                    break;
                // Finished sets the displayed value directly and raises the change. The bar then
                // shows 100 at once instead of waiting for the animation.
                case StartWindowsLoadingStatus.Finished:
                    _startWindowProgress = 100;
                    _startWindowCurrentProgress = 100;
                    RaisePropertyChanged("StartWindowProgress");
                    break;
            }
            try
            {
                // Only one animation task runs at a time. A later status change reuses the running
                // loop instead of starting a second one that would race on
                // _startWindowCurrentProgress.
                if (StartWindowProgressTask == null || StartWindowProgressTask.IsCompleted || StartWindowProgressTask.IsCanceled || StartWindowProgressTask.IsFaulted)
                {
                    StartWindowProgressTask = Task.Run(() =>
                    {
                        // Runs on a pool thread and steps the displayed value toward the target by
                        // at most 2.5 every 50 ms. From 20 to 50 that is 12 steps, about 0.6 s. A
                        // status change while the loop runs only moves _startWindowProgress, and
                        // the same loop keeps chasing the new target.
                        while (_startWindowCurrentProgress != _startWindowProgress)
                        {
                            if (_startWindowCurrentProgress < _startWindowProgress)
                            {
                                _startWindowCurrentProgress += Math.Min(2.5, _startWindowProgress - _startWindowCurrentProgress);
                                Thread.Sleep(50);
                            }
                            else if (_startWindowCurrentProgress > _startWindowProgress)
                            {
                                _startWindowCurrentProgress = _startWindowProgress;
                            }
                            RaisePropertyChanged("StartWindowProgress");
                        }
                        // This clears the reference so the next UpdateProgress call starts a fresh
                        // loop. The null check above covers that case.
                        StartWindowProgressTask = null;
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("UpdateProgress"), ex);
            }
        }


        #endregion




        #region app version

        public static string AppVersion
        {
            get { return AppEnvHelper.GetAppEnv().MarketingVersion; }
        }
        #endregion


        public async void GetRequesAppUpgradeInfo(bool isShowLoading = true, bool silentFlag = false)
        {
            if (isShowLoading)
            {
                // With the loading indicator requested, a second call while one check is pending
                // returns at once. This keeps duplicate upgrade checks from overlapping. Calls
                // with isShowLoading false are never blocked.
                if (IsShowVersionCheckLoading)
                {
                    return;
                }
                IsShowVersionCheckLoading = true;
            }

            APIResponse<Body_of_upgrade_API> response = await APIHelperService.GetRequesAppUpgradeInfo(silentFlag);

            if (isShowLoading)
            {
                IsShowVersionCheckLoading = false;
            }
            // An API dialog takes precedence over the upgrade prompt. A dialog without a toast
            // shows nothing, and the upgrade prompt is then skipped as well.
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
                // Errors are shown only for checks the user can see. Silent background checks log
                // nothing here.
                if (isShowLoading)
                {
                    NotifierHelper.ShowInformation(response.errorMsg, 3, "");
                }
            }

        }

        internal async Task<Dialog?> EnsureTrial()
        {
            Dialog? dialogData = null;
            // This dereferences CurrentLetsAccount directly, so an account must be cached before
            // this is called.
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
            // Returns null when the trial response carries no dialog or the request failed.
            return dialogData;
        }

        internal async void GetAccountInfo(EltaTia.OnApiAgentErrorDelegate? onApiAgentError = null)
        {
            // The timestamp is taken before the request. It therefore marks when the refresh was
            // attempted, whether or not it succeeds.
            RefershUserInfoDataTimestamp = (long)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            APIResponse<Body_of_user_API> response = await APIHelperService.GetRequesOfGetAccountInfo();
            if (response.data != null)
            {
                if (response.data.IsSuccess())
                {
                    // Merges server fields into the current account, then saves the cache before
                    // publishing to CurrentAccount. This keeps the bound UI and the persisted copy
                    // consistent.
                    DLLCacheData.Instance.CurrentLetsAccount = response.data.MergeIntoLetsAccount(Instance.CurrentAccount);
                    APIHelperService.SaveCacheData(DLLCacheData.Instance);
                    CurrentAccount = DLLCacheData.Instance.CurrentLetsAccount;
                }
                // A dialog in the response is queued even when the call itself reports failure.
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

        public async Task SendDeviceAttribute()
        {
            // Serializes uploads so that concurrent callers cannot send the same campaign
            // attributes twice.
            await gendDeviceAttributeSemaphore.WaitAsync();
            // Uploads only when not yet marked sent and there is content. After success the
            // content is cleared and Status.Self is set, so later calls do nothing.
            if (!DLLCacheData.Instance.CampaignAttributeData.Status.Self && !string.IsNullOrEmpty(DLLCacheData.Instance.CampaignAttributeData.Content.Self))
            {
                APIResponse<Body_of_device_API> response2 = await APIHelperService.SendDeviceAttributeCommand(DLLCacheData.Instance.CampaignAttributeData);
                if (response2.data != null && response2.data.IsSuccess())
                {
                    DLLCacheData.Instance.CampaignAttributeData.Content.TimeStamp = string.Empty;
                    DLLCacheData.Instance.CampaignAttributeData.Content.Self = string.Empty;
                    DLLCacheData.Instance.CampaignAttributeData.Status.Self = true;

                    string nowCampaign = AppEnvHelper.GetAppEnv().ADCampaign;
                    string uploadedCampaign = DLLCacheData.Instance.UploadAdCampaignInfo;
                    // The last two conditions test the same thing. The stored campaign changes
                    // only when the current one is non-empty and differs.
                    if (!string.IsNullOrEmpty(nowCampaign) && nowCampaign != uploadedCampaign && DLLCacheData.Instance.UploadAdCampaignInfo != nowCampaign)
                    {
                        DLLCacheData.Instance.UploadAdCampaignInfo = nowCampaign;
                    }

                    SaveCacheData();

                }
            }
            // This release is not in a finally block. An exception from the API call or
            // SaveCacheData would leave the semaphore held, and later calls would wait forever.
            gendDeviceAttributeSemaphore.Release();
        }

        public async Task<APIResponse<Body_of_device_API>> GetRegisterDeviceInfo(bool silentFlag = false)
        {
            APIResponse<Body_of_device_API> response = await APIHelperService.GetRegisterDeviceInfo(silentFlag);

            // On failure nothing is cached and the banner keeps its previous value. The caller
            // still receives the raw response.
            if (response.data != null && response.data.IsSuccess())
            {
                DLLCacheData.Instance.CurrentLetsAccount = response.data.MergeIntoLetsAccount(CurrentAccount);
                APIHelperService.SaveCacheData(DLLCacheData.Instance);
                if (response.data.Whitelist != null)
                {
                    // 是否有邀请人，显示相应文案
                    ShowHaveInviter = response.data.Whitelist.Contains("referrer-id");
                }
                // An empty banner id clears the banner. Any failure fetching the banner resource
                // also clears it rather than leaving a stale image.
                if (string.IsNullOrEmpty(response.data.Dialog_banner))
                {
                    ImageBannerData = null;
                }
                else
                {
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

        public ICommand ImageClickCommand { get; set; }

        public ICommand ImageCloseCommand { get; set; }

        public Dialog CurrentImageDialog { get; set; }

        private bool _isShowImageDialog = false;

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
                    // Each visibility change lets the dialog service decide whether a queued
                    // dialog can now show.
                    MainViewModel.Instance.DialogDisplayService.CheckNeedShowDialog();
                }
            }
        }

        private BitmapImage _ImageDialog;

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

        public ImageDialog ImageBannerData
        {
            get
            {
                return _imageBannerData;
            }
            set
            {
                // Setting the same instance again does nothing. Any new value first drops the old
                // bitmap and hides the banner through BannerImage.
                if (_imageBannerData != value)
                {
                    _imageBannerData = value;
                    RaisePropertyChanged("ImageBannerData");

                    this.BannerImage = null;
                    if (!string.IsNullOrWhiteSpace(_imageBannerData?.Base64_image))
                    {

                        try
                        {
                            // Double quotes are stripped before decoding. A string still not valid
                            // Base64 throws and is caught below, which hides the banner.
                            var data = Convert.FromBase64String(_imageBannerData.Base64_image.Replace("\"", ""));
                            MemoryStream stream = new MemoryStream(data);
                            BitmapImage bitmap = new BitmapImage();

                            bitmap.BeginInit();
                            bitmap.StreamSource = stream;
                            // OnLoad reads the whole stream during EndInit, so the bitmap does not
                            // depend on the stream afterwards.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();

                            // Freezing lets the bitmap be used from threads other than the one
                            // that created it.
                            bitmap.Freeze();
                            this.BannerImage = bitmap;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("ImageBannerData"), ex);
                            this.IsShowImageBanner = false;
                        }

                    }


                    // The cursor depends on both the banner data and its visibility, so it is
                    // re-raised after both may have changed.
                    RaisePropertyChanged("BannerImageCursor");
                }
            }
        }



        private BitmapImage _bannerImage;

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
                    // Banner visibility always follows whether a decoded image exists.
                    this.IsShowImageBanner = this._bannerImage != null;
                }
            }
        }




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

        private void ImageClick()
        {
            LogHelper.WriteLog(LogLevel.INFO, "Try to open image_banner scheme");
            // This throws if ImageDialogUrl is null. A value matching neither prefix only closes
            // the dialog.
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

        private void ImageClose()
        {
            LogHelper.WriteLog(LogLevel.INFO, "Try to close image_banner window");
            DialogDisplayService.CloseImageDialog();
        }

        #endregion

        #region invite
        private Body_of_invite_API _inviteData;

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
                    // The raised names are the derived properties built from _inviteData.
                    // InviteShareInfo is not among them.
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


        public string InviteShareInfo
        {
            get { return _inviteData != null ? InviteData.Share_info : ""; }
        }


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


        public string InviteeNum
        {
            get { return _inviteData != null ? _inviteData.Invitee_num.ToString() : "0"; }
        }


        public string InviteGivenTimeValue
        {
            // At 24 hours or more the unit switches to days, and ToDayHourDisplay is expected to
            // produce a matching value.
            get { return _inviteData != null ? _inviteData.Given_hours.ToDayHourDisplay() : "0"; }
        }

        public string InviteGivenTimeUnit
        {
            get { return _inviteData != null && _inviteData.Given_hours >= 24 ? NorviLio.Properties.Resources.KEY_TIME_UNIT_DAYS : NorviLio.Properties.Resources.KEY_TIME_UNIT_HOURS; }
        }

        public string InviteGivenMoneyCurrency
        {
            get { return _inviteData != null && _inviteData.Currency != null ? _inviteData.Currency : NorviLio.Properties.Resources.KEY_INVITE_MEMBER_SUCCESS_MONEY_CONTENT; }
        }
        public string InviteGivenMoneyValue
        {
            get { return _inviteData != null && _inviteData.Convert_amount != null ? _inviteData.Convert_amount.ToString() : "0"; }
        }

        public bool IsShowInviteDataEmptyTip
        {
            get
            {
                // InviteRewards never returns null, so only the count matters here.
                return InviteRewards == null || InviteRewards.Count <= 0;
            }
        }

        private bool _isShowUpdateInviteShareInfoLoading = false;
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
            // Clears the dialog group names before the request, so dialogs from this response can
            // be queued again.
            Instance.DialogDisplayService.ClearAppDialogGroupNameList();

            // The full-cover spinner and the inline spinner are alternatives. The same one is
            // turned off after the await.
            if (isShowMainLoading)
            {
                IsShowCoverLoading = true;
            }
            else
            {
                IsShowUpdateInviteShareInfoLoading = true;
            }

            RefershInviteeInfoDataTimestamp = (long)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            APIResponse<Body_of_invite_API> response = await APIHelperService.GetRequesOfInviterInfo(SystemEnvHelper.GetOSRegion());
            if (isShowMainLoading)
            {
                IsShowCoverLoading = false;
            }
            else
            {
                IsShowUpdateInviteShareInfoLoading = false;
            }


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



        public static string InviteTipDisplayHeader
        {
            get
            {
                // 分割： 传递格式{0}
                string format = "{0}";
                string formatContent = NorviLio.Properties.Resources.KEY_INVITE_TIP3;
                // Splits the localized text at its first "{0}" so the ID can be styled separately.
                // For "Invite {0} now", the header is "Invite " and the tail is " now". Without
                // "{0}" both parts are empty.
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
                    return formatContent.Substring(formatIndex + format.Length);
                }
                return "";
            }
        }



        public string InviteTipDisplayID
        {
            // Wraps the ID in full-width parentheses.
            get { return "（" + GID + "）"; }
        }


        #endregion





        #region MessageCenter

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
                    RaisePropertyChanged("Messages");
                    RaisePropertyChanged("IsShowMessageCenterEmptyTip");
                    RaisePropertyChanged("IsHasUnreadUrgencyMessage");
                    RaisePropertyChanged("UnreadUrgencyMessage");
                    RaisePropertyChanged("UnreadMessageCounter");
                    RaisePropertyChanged("IsHasUnreadMessage");
                    RaisePropertyChanged("UnreadMessageCounterDisplayStr");
                    RaisePropertyChanged("MenuItems");
                }
            }
        }


        public bool IsShowMessageCenterEmptyTip
        {
            get
            {
                return Messages == null || Messages.Count <= 0;
            }
        }


        public int UnreadMessageCounter
        {
            get
            {
                int unreadMessageCount = 0;
                // Messages must not be null here. These getters iterate it directly and would
                // throw before the first successful load if it had never been set.
                foreach (MessageNode messageNode in Messages)
                {
                    if (!messageNode.IsRead) { unreadMessageCount++; }
                }
                return unreadMessageCount;
            }
        }

        public bool IsHasUnreadMessage
        {
            get
            {
                foreach (var messageNode in Messages)
                {
                    if (!messageNode.IsRead) { return true; }
                }

                // Reached only when no message is unread, so the counter check here is always
                // false.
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
        /// This counts urgent messages whether read or not, despite the Unread in the names.
        /// </summary>
        public bool IsHasUnreadUrgencyMessage
        {
            get
            {
                foreach (MessageNode messageNode in Messages)
                {
                    if (messageNode.Is_urgency) { return true; }
                }
                return false;
            }
        }

        public MessageNode? UnreadUrgencyMessage
        {
            get
            {
                foreach (MessageNode messageNode in Messages)
                {
                    if (messageNode.Is_urgency) { return messageNode; }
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
        /// The loading flag is cleared on both the exception path and the normal path. An exception
        /// in the request logs and returns without touching Messages.
        /// </summary>
        public async void GetRequesGetBrodcastInfo(bool silentFlag = false)
        {
            this.IsShowMessageCenterLoading = true;
            APIResponse<Body_of_message_API> response;
            try
            {
                RefershBroadcastInfoDataTimestamp = (long)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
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
                        // A database failure is only logged. The in-memory list is still replaced,
                        // so the UI can differ from the stored messages until the next refresh.
                        await NorviLio.DB.LetsDatabase.Database.UpdateMessagesAsync(response.data.Notice);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.INFO, LogAppService.serviceException("GetRequesGetBrodcastInfo"), ex);
                    }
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


        private System.Timers.Timer toastimer;
        int currentExpiredTime;
        private string _currentToastMessage = "";
        private bool _isToastMessageVisable = false;
        #endregion




        #region internal server list select









        //internal nodes
        private bool _isOnRoutingTypeOrSelectNodeChanging = false;



        private List<NodeItem> _nodeList;


        #endregion


        #region side menu button










        #endregion





        #region HomeWindow

        //net setting
        private bool _isShowNetSettingLoading = false;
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
        /// Tracks which user panel is shown. The default is the login view.
        /// </summary>
        private enum UserInfoShowType { LoginWindow, DeviceList, AccountInfo }
        private UserInfoShowType _currentUserInfoShowType = UserInfoShowType.LoginWindow;

        private bool _isLoginUsernameErrorTipVisible = false;




        private string _loginAccount;



        private bool _isLoginPasswordErrorTipVisible = false;





        private string _loginPassword;




        private LetsAccount _currentAccount;




        private bool _isShowDeviceList = false;







        private bool _isUserInfoPwdVisible = false;


        private double _accountUserFontSize = 18;
        private double _accountPasswordFontSize = 18;

        #endregion







        //userInfo
        private string _userInfoDisplayPwd;


        private long _expiredDate;

        private long _edate;

        public bool IsConnectGiftWindowShowing = false;

        #region timmer
        private System.Timers.Timer timer;
        /// <summary>
        /// The unit is not stated here. The value is the interval for the timer field.
        /// </summary>
        private long timerInterval = 3;
        private int timerCounter = 0;
        #endregion

        #region vpnconnecting
        int vpnstopcheck = 0;

        private VPNConnectConfig _connectingVPNConfig;

        private VPNConnectConfig _lastSuccessVPNConfig;


        #endregion



        #region 内存优化 仅应用在登录过程
        private bool _isUpdateing;
        private bool _isCheckingOSEnvAsync;


        #endregion

        public readonly ErrorInfoService ErrorInfoService;
        public readonly IDialogDisplayService DialogDisplayService;
        public readonly IAPIHelper APIHelperService;


        private MemberShipForFreeViewModel _memberShipForFreeViewModel;




        private MemberShipFreezeViewModel _memberShipFreezeViewModel;



        private AppSettingViewModel _appSettingViewModel;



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

        private System.Collections.Concurrent.ConcurrentQueue<string> _notifierHelperMsg;



        bool mIsShowChangedErrorDialog;
        bool _haveCheckAppUpdateInfo = false;

        long _refershDeviceInfoDataTimestamp = 0;
        long _refershNodeInfoDataTimestamp = 0;
        long _refershInviteeInfoDataTimestamp = 0;
        long _refershBroadcastInfoDataTimestamp = 0;
        long _refershUserInfoDataTimestamp = 0;
        FreeTrialInfo _freeTrialCacheData;
        public InstallType CurrentInstallType = InstallType.UnknownInstall;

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


        public static System.Windows.Thickness SlogonTextMargin
        {
            //判断是否有中文，因欧美语系中不持续中文，故有中文时特殊设置间距
            get
            {
                string slogonStr = NorviLio.Properties.Resources.KEY_APP_SLOGON_TITLE;
                bool isContainCNStr = false;
                for (int i = 0; i < slogonStr.Length; i++)
                {
                    // Tests one character at a time against the CJK Unified Ideographs range
                    // U+4E00–U+9FBB. It stops at the first match.
                    bool result = Regex.IsMatch(slogonStr[i].ToString(), @"[\u4e00-\u9fbb]+");
                    if (result)
                    {
                        isContainCNStr = true;
                        break;
                    }
                }
                // The extra 5-unit side margins apply only when the UI language contains "zh" and
                // the slogan actually holds Chinese. A translated slogan under a Chinese UI gets
                // no margin.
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
