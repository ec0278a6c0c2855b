/*
 * Runs the membership freeze screen: entering it finds a redirect URL, first from a ten-minute
 * database cache and otherwise from the API, then opens that URL or shows a dialog when none is
 * found. The enter flow holds a single-permit lock and raises the shared cover-loading flag on the
 * main view model for its whole run. Embedded web view callbacks set IsLoading, IsShowWebView and
 * IsShowFallback so that only one panel is shown at a time. On failure, a reason is mapped to one
 * of three fallback messages.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

using CommunityToolkit.Mvvm.Input;
using NorviLio.DB;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using NorviLio.View.Converters;
using Microsoft.Win32;
using Newtonsoft.Json;
using Utils;

namespace NorviLio.ViewModel
{
    public class MemberShipFreezeViewModel : ObservableObject
    {
        /// <summary>
        /// Cache lifetime in minutes, checked by IsCacheValid with a strict comparison: an entry
        /// cached 9 minutes ago is reused, but one cached exactly 10 minutes ago is fetched again.
        /// </summary>
        private const int CacheValidMinutes = 10;
        private bool _isLoading;
        private bool _isShowWebView;
        private bool _isShowFallback;
        private string _fallbackTitle = Properties.Resources.KEY_MEMBERSHIP_FREEZE;
        private string _fallbackDescription;
        private string _pageTitle = Properties.Resources.KEY_MEMBERSHIP_FREEZE;
        private string _currentRedirectUrl;
        /// <summary>
        /// Holds one permit, so only one OnEnterAsync body runs at a time. A second caller waits
        /// for the first to finish instead of running alongside it.
        /// </summary>
        private readonly SemaphoreSlim _enterLock = new SemaphoreSlim(1, 1);
        public MemberShipFreezeViewModel()
        {
            // Retry runs the whole enter flow again, including the cache check, so a still-valid
            // cached URL is reused and the API is not called.
            RetryCommand = new AsyncRelayCommand(OnEnterAsync);

            // Cancel leaves the screen by switching the main window to the Settings tab.
            CancelCommand = new RelayCommand(() =>
            {
                MainViewModel.Instance.MainWindowTabSelectedIndex =
                    (int)SideMenuConverter.SideMenuButtonType.Settings;
            });
        }
        public event EventHandler<FreezeEmbeddedNavigationRequest> EmbeddedNavigationRequested;
        public IAsyncRelayCommand RetryCommand { get; }
        public RelayCommand CancelCommand { get; }
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsShowWebView
        {
            get => _isShowWebView;
            set => SetProperty(ref _isShowWebView, value);
        }

        public bool IsShowFallback
        {
            get => _isShowFallback;
            set => SetProperty(ref _isShowFallback, value);
        }

        public string FallbackTitle
        {
            get => _fallbackTitle;
            set => SetProperty(ref _fallbackTitle, value);
        }

        public string FallbackDescription
        {
            get => _fallbackDescription;
            set => SetProperty(ref _fallbackDescription, value);
        }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }
        /// <summary>
        /// Gets a URL from EnsureRedirectUrlAsync and opens it. A null or blank result, which
        /// covers API errors and exceptions, shows the empty-URL dialog instead.
        /// </summary>
        public async Task OnEnterAsync()
        {
            // Returns early without tracing or opening anything while the cover overlay is up.
            // This method raises that overlay itself for as long as it runs.
            if (MainViewModel.Instance.IsShowCoverLoading)
                return;

            await _enterLock.WaitAsync();
            try
            {
                GA4Service.TraceScreenEvent("membership-freeze");
                MainViewModel.Instance.IsShowCoverLoading = true;

                var currentUrl = await EnsureRedirectUrlAsync();
                if (!string.IsNullOrWhiteSpace(currentUrl))
                {
                    await MainViewModel.Instance.OpenURL(currentUrl, false);
                }
                else
                {
                    var dialogInfo = new AppDialogInfo
                    {
                        Title = Properties.Resources.KEY_VPN_STATUS_FROZEN_EMPTY_URL_DIALOG_TITLE,
                        Message = Properties.Resources.KEY_VPN_STATUS_FROZEN_EMPTY_URL_DIALOG_CONTENT,
                        RightButton = Properties.Resources.KEY_APIDIALOG_DEFAULTBTN_OK,
                        MessageType = MessageType.None
                    };
                    MainViewModel.Instance.DialogDisplayService.EnqueueAppDialogAndWaitResult(dialogInfo);
                }
            }
            finally
            {
                // Runs in finally so the overlay is cleared and the lock released even when
                // opening the URL throws. Otherwise the screen would stay covered and later
                // entries would wait forever.
                MainViewModel.Instance.IsShowCoverLoading = false;
                _enterLock.Release();
            }
        }

        #region Embedded Freeze WebView Events

        public async Task HandleEmbeddedUnavailableAsync(FreezeFallbackReason reason)
        {
            if (!string.IsNullOrWhiteSpace(_currentRedirectUrl))
            {
                await MainViewModel.Instance.OpenURL(_currentRedirectUrl, false);
            }

            ShowFallback(reason);
        }

        public void HandleEmbeddedNavigationFailed()
        {
            ShowFallback(FreezeFallbackReason.NavigationFailed);
        }

        /// <summary>
        /// Waits 200 ms, then hides loading and fallback and shows the web view. Setting all three
        /// flags keeps only one panel visible.
        /// </summary>
        public async Task HandleEmbeddedReadyAsync()
        {
            await Task.Delay(200);
            IsLoading = false;
            IsShowFallback = false;
            IsShowWebView = true;
        }

        #endregion

        #region Private Methods


        private void ResetForLoading()
        {
            PageTitle = Properties.Resources.KEY_MEMBERSHIP_FREEZE;
            FallbackTitle = Properties.Resources.KEY_MEMBERSHIP_FREEZE;
            FallbackDescription = string.Empty;
            IsLoading = true;
            IsShowFallback = false;
            IsShowWebView = false;
        }

        /// <summary>
        /// Tries the cache first, then the API. Any exception is logged and swallowed, and every
        /// path that does not find a usable URL returns null.
        /// </summary>
        private async Task<string> EnsureRedirectUrlAsync()
        {
            try
            {
                var cache = await LetsDatabase.Database.GetFreezeRedirectCacheAsync();
                // Reuses the cached URL only if the row exists, is younger than CacheValidMinutes
                // and has a non-blank URL. Failing any of these falls through to the API.
                if (cache != null && IsCacheValid(cache) && !string.IsNullOrWhiteSpace(cache.RedirectUrl))
                {
                    return cache.RedirectUrl;
                }

                var response = await MainViewModel.Instance.APIHelperService.GetRequestOfFreezeRedirectionInfo();
                if (response?.data != null)
                {
                    // A dialog attached to the response is queued whether or not the request
                    // succeeded.
                    if (response.data.Data?.dialog != null)
                    {
                        MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(response.data.Data.dialog, false, false);
                    }
                    if (APIBaseExtention.IsSuccess(response.data) && !string.IsNullOrWhiteSpace(response.data.RedirectUrl))
                    {
                        // Uses a fixed Id of 1, so each successful fetch upserts the same key and
                        // replaces the earlier URL and timestamp.
                        var latest = new FreezeRedirectCache
                        {
                            Id = 1,
                            GID = response.data.FreezeGID,
                            RID = response.data.FreezeRID,
                            RedirectUrl = response.data.RedirectUrl,
                            CachedAtUtc = DateTime.UtcNow
                        };
                        await LetsDatabase.Database.UpsertFreezeRedirectCacheAsync(latest);
                        return response.data.RedirectUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, $"{nameof(MemberShipFreezeViewModel)} {nameof(EnsureRedirectUrlAsync)}", ex);
            }

            return null;
        }

        private static bool IsCacheValid(FreezeRedirectCache cache)
        {
            // A zero or negative tick count, such as a default timestamp, counts as expired, so
            // the API is asked again.
            if (cache.CachedAtUtcTicks <= 0) return false;
            // For example, an entry cached 4 minutes ago gives 4 < 10 and is valid.
            return (DateTime.UtcNow - cache.CachedAtUtc) < TimeSpan.FromMinutes(CacheValidMinutes);
        }

        private static string BuildInitContextJson()
        {
            var payload = new
            {
                gid = MainViewModel.Instance.GID ?? string.Empty,
                lang = SystemEnvHelper.GetCurrentUILang().ToLowerInvariant(),
                version = AppEnvHelper.GetAppEnv().MarketingVersion
            };
            return JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// Switches to the fallback panel and hides loading and the web view. The title is reset
        /// and the description is chosen from the reason.
        /// </summary>
        private void ShowFallback(FreezeFallbackReason reason)
        {
            IsLoading = false;
            IsShowWebView = false;
            IsShowFallback = true;
            FallbackTitle = Properties.Resources.KEY_MEMBERSHIP_FREEZE;

            switch (reason)
            {
                // These reasons mean the embedded web view could not start, and they share the
                // first message.
                case FreezeFallbackReason.UnsupportedOs:
                case FreezeFallbackReason.RuntimeUnavailable:
                case FreezeFallbackReason.WebViewInitFailed:
                    FallbackDescription = Properties.Resources.KEY_VPN_STATUS_FROZEN_FALLBACKMESSAGE1;
                    break;
                // Reasons about getting a usable redirect URL share the second message.
                case FreezeFallbackReason.ApiFailed:
                case FreezeFallbackReason.InvalidRedirectUrl:
                    FallbackDescription = Properties.Resources.KEY_VPN_STATUS_FROZEN_FALLBACKMESSAGE2;
                    break;
                // Navigation failures and any reason not listed above fall to the third message.
                case FreezeFallbackReason.NavigationFailed:
                default:
                    FallbackDescription = Properties.Resources.KEY_VPN_STATUS_FROZEN_FALLBACKMESSAGE3;
                    break;
            }
        }


        #endregion
    }
}
