/*
 * Drives the free-trial panel. It shows how many people received a trial today and the hours given
 * so far, plus a button that asks for a trial and then stays locked for an hour. The counts are
 * worked out by FreeTrialService from the cached FreeTrialInfo, which this view model changes in
 * place and hands to DLLCacheData before each save. A one-second timer writes the countdown into
 * the button and re-enables it when the hour is up; a click while locked offers invite and
 * purchase links instead.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Properties;
using NorviLio.Service;
using NorviLio.View;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Utils;

namespace NorviLio.ViewModel
{
    public class MemberShipForFreeViewModel : ObservableObject
    {
        /// <summary>
        /// Cached trial data, changed in place by the update methods and the trial request, and
        /// assigned to DLLCacheData.Instance.FreeTrialInfoData whenever it is saved.
        /// </summary>
        private readonly FreeTrialInfo _freeTrialCacheData;
        private readonly FreeTrialService _freeTrialService = new FreeTrialService();
        /// <summary>
        /// Each UpdateFreeTrialCDTime call makes a new timer and stores it here; the tick handler
        /// stops whichever timer this field holds at that moment.
        /// </summary>
        private System.Timers.Timer _dispatcherTimer;
        private string _title;
        private string _description;
        private string _summary;
        private string _buttonContent;
        private bool _isShowLoadingSpinner;
        /// <summary>
        /// Starts enabled, so the constructor's ResetUIContent writes the try text until the first
        /// timer tick finds a cooldown still running.
        /// </summary>
        private bool _isButtonIsEnable = true;
        private bool _isTempPage;
        private int _accumulativeGiveHours;
        private int _todayReceivePersonCount;
        /// <summary>
        /// How much today's count grew past the cached value; UpdateReceivePerson sets it and
        /// UpdateAccumulativeGiveHours reads it.
        /// </summary>
        private int _increaseReceivePerson;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        public string Summary
        {
            get => _summary;
            set => SetProperty(ref _summary, value);
        }
        public string ButtonContent
        {
            get => _buttonContent;
            set => SetProperty(ref _buttonContent, value);
        }

        public string ButtonContent_Delivering => Resources.KEY_DELIVERING;

        public bool IsShowLoadingSpinner
        {
            get => _isShowLoadingSpinner;
            set => SetProperty(ref _isShowLoadingSpinner, value);
        }

        public bool IsButtonIsEnable
        {
            get => _isButtonIsEnable;
            set => SetProperty(ref _isButtonIsEnable, value);
        }

        public bool IsTempPage
        {
            get => _isTempPage;
            set => SetProperty(ref _isTempPage, value);
        }

        public string AccumulativeGiveHoursTitle => Resources.KEY_ACCUMULATIVE_FREE_TRIAL_HOURS;

        /// <summary>
        /// For example, 12 hours gives "12" followed directly by the hours unit; the people text
        /// below puts a space after the number.
        /// </summary>
        public string AccumulativeGiveHoursDescription => $"{AccumulativeGiveHours}{Resources.KEY_TIME_UNIT_HOURS}";

        public int AccumulativeGiveHours
        {
            get => _accumulativeGiveHours;
            set
            {
                SetProperty(ref _accumulativeGiveHours, value);
                // The description is computed from the hours, so its change has to be raised by
                // hand.
                OnPropertyChanged(nameof(AccumulativeGiveHoursDescription));
            }
        }

        public string TodayReceivePersonTitle => Resources.KEY_TODAY_RECEIVE_FREE_TRIAL_PEOPLE;

        public string TodayReceivePersonDescription => $"{TodayReceivePersonCount} {Resources.KEY_INVITE_MEMBER_SUCCESS_COUNTER_CONTENT}";

        public int TodayReceivePersonCount
        {
            get => _todayReceivePersonCount;
            set
            {
                SetProperty(ref _todayReceivePersonCount, value);
                OnPropertyChanged(nameof(TodayReceivePersonDescription));
            }
        }

        public RelayCommand TryItEnableCommand { get; set; }

        public RelayCommand TryItDisableCommand { get; set; }

        public MemberShipForFreeViewModel(FreeTrialInfo freeTrialCacheData)
        {
            _freeTrialCacheData = freeTrialCacheData;

            // The timer starts first so a cooldown left from an earlier try resumes.
            // UpdateReceiveInfo is started but not awaited, so the counts may arrive after the
            // constructor returns.
            UpdateFreeTrialCDTime();
            UpdateReceiveInfo();
            ResetUIContent();

            TryItEnableCommand = new RelayCommand(TryItEnableAction);
            TryItDisableCommand = new RelayCommand(TryItDisableAction);
        }


        public async Task UpdateReceiveInfo()
        {
            // Counting runs on a pool thread, and the cache is saved only when today's count
            // moved.
            await Task.Run(() =>
            {
                LogHelper.WriteLog(LogLevel.INFO, $"MemberShipForFreeViewModel UpdateReceiveInfo");

                // Order matters here: the increase, and any reset of the hours, must be settled
                // before the hours are recomputed.
                var isChacheChanged = UpdateReceivePerson();
                UpdateAccumulativeGiveHours();

                if (isChacheChanged)
                {
                    LogHelper.WriteLog(LogLevel.INFO, $"MemberShipForFreeViewModel UpdateFreeTrialInfoAsync");

                    DLLCacheData.Instance.FreeTrialInfoData = _freeTrialCacheData;
                    MainViewModel.Instance.SaveCacheData();
                }
            });
        }


        /// <summary>
        /// 返回是否有改变
        /// </summary>
        private Boolean UpdateReceivePerson()
        {
            LogHelper.WriteLog(LogLevel.INFO, $"MemberShipForFreeViewModel UpdateReceivePerson");

            var isChacheChanged = false;
            var currentDateTime = DateTime.Now;
            var chacheDateTime = _freeTrialCacheData.LastestOpenAppTime;
            var cacheReceviePerson = _freeTrialCacheData.TodayReceivePersonCount;
            // The service derives today's count from the cached count and the time it was cached.
            var currentReceviePerson = _freeTrialService.GetTodayReceiveCount(chacheDateTime, currentDateTime, cacheReceviePerson);
            _increaseReceivePerson = currentReceviePerson - _freeTrialCacheData.TodayReceivePersonCount;

            LogHelper.WriteLog(LogLevel.INFO, $"MemberShipForFreeViewModel UpdateReceivePerson CacheReceviePerson={cacheReceviePerson}");
            LogHelper.WriteLog(LogLevel.INFO, $"MemberShipForFreeViewModel UpdateReceivePerson currentReceviePerson={currentReceviePerson}");

            // A count below the cached one starts the tally over. For example, 40 after 120 zeroes
            // the hours and counts all 40 as new, so the hours step then takes its initial path.
            if (_increaseReceivePerson < 0)
            {
                _freeTrialCacheData.AccumulativeGiveHours = 0;
                _increaseReceivePerson = currentReceviePerson;
            }

            // The open time moves only together with the count, so the next call measures from
            // when the count last changed.
            if (_freeTrialCacheData.TodayReceivePersonCount != currentReceviePerson)
            {
                isChacheChanged = true;
                _freeTrialCacheData.TodayReceivePersonCount = currentReceviePerson;
                _freeTrialCacheData.LastestOpenAppTime = currentDateTime;
            }
            TodayReceivePersonCount = currentReceviePerson;
            return isChacheChanged;
        }

        private void UpdateAccumulativeGiveHours()
        {
            var todayReceive = _freeTrialCacheData.TodayReceivePersonCount;
            var accumulativeGiveHours = 0;

            // Zero stored hours means a fresh start, so hours come from today's whole count;
            // otherwise the service adds only the increase to the stored hours.
            if (_freeTrialCacheData.AccumulativeGiveHours == 0)
            {
                accumulativeGiveHours = _freeTrialService.GetInitialReceiveHours(todayReceive);
            }
            else
            {
                accumulativeGiveHours = _freeTrialService.GetAccumulativeReceiveHours(_increaseReceivePerson, _freeTrialCacheData.AccumulativeGiveHours);
            }
            _freeTrialCacheData.AccumulativeGiveHours = accumulativeGiveHours;
            AccumulativeGiveHours = accumulativeGiveHours;
        }

        private void UpdateFreeTrialCDTime()
        {
            _dispatcherTimer = new System.Timers.Timer
            {
                Enabled = true,
                Interval = 1000
            };

            _dispatcherTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                TimeSpan cd = new TimeSpan(1, 0, 0);
                // The remaining cooldown is one hour minus the time since the last try; a try made
                // 20 minutes ago leaves 40:00 on the button.
                TimeSpan diffTime = cd - (DateTime.Now - _freeTrialCacheData.LastestTryFreeTrialTime);

                // System.Timers.Timer raises Elapsed on a pool thread, so the bound properties are
                // set through the UI dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (diffTime > TimeSpan.Zero)
                    {
                        ButtonContent = $"{Resources.KEY_COUNTDOWN_TO_NEXT_TIME}: {diffTime:mm\\:ss}";
                        IsButtonIsEnable = false;
                    }
                    else
                    {
                        ButtonContent = Resources.KEY_TRY_YOUR_LUCK;
                        IsButtonIsEnable = true;
                        // Once the hour is up the timer stops, and only a later successful try
                        // starts a new one.
                        _dispatcherTimer.Stop();
                    }

                });
            };

            _dispatcherTimer.Start();
        }

        private void TryItEnableAction()
        {
            _ = StartButtonCounter();
        }
        private void TryItDisableAction()
        {
            // While a request is in flight, clicking the locked button does nothing.
            if (IsShowLoadingSpinner)
                return;

            // MainViewModel.ConsumeUrlSchemeAsync handles the award and purchase links by opening
            // the invite tab and the official pay page; the close button carries an empty link.
            var appDialogInfo = new AppDialogInfo()
            {
                Title = Resources.KEY_FREE_TRIAL_WAIT_TITLE,
                Message = Resources.KEY_FREE_TRIAL_WAIT_DESCRIPTION,
                Buttons = new System.Collections.Generic.List<StandardButton>
                {
                    new StandardButton()
                    {
                        name = "main",
                        text = Resources.KEY_RECOMMEND_FRIEND_TAKE_FREE_MEMBER,
                        url = "norvilio2://award"
                    },
                    new StandardButton()
                    {
                        name = "second",
                        text = Resources.KEY_BUY_NOW,
                        url = "norvilio2://purchase"
                    },
                    new StandardButton()
                    {
                        name = "close",
                        text = Resources.KEY_TRY_IT_LATER,
                        url = ""
                    }
                },
                AppDialogType = AppDialogType.ApiStyle,
                GroupName = "free-trial-again-wait",
            };

            MainViewModel.Instance.DialogDisplayService.ClearAppDialogGroupNameList();
            MainViewModel.Instance.DialogDisplayService.EnqueAppDialogForApiStyleAsync(appDialogInfo);
        }

        public void ResetUIContent()
        {

            Title = Resources.KEY_MEMBERSHIP_FOR_FREE;
            Summary = Resources.KEY_MEMBERSHIP_FOR_FREE;
            Description = Resources.KEY_MEMBERSHIP_FOR_FREE_EVERYDAY;

            // The countdown owns the button text while the button is locked, so the text is
            // replaced only when the button is enabled.
            if (IsButtonIsEnable)
                ButtonContent = Resources.KEY_TRY_YOUR_LUCK;
        }


        public void SetIsLoading(bool isLoading)
        {
            // Spinner and button state flip together on the UI thread, so the button cannot be
            // clicked while loading.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsShowLoadingSpinner = isLoading;
                IsButtonIsEnable = !isLoading;
            });
        }

        public async Task StartButtonCounter()
        {
            MainViewModel.Instance.DialogDisplayService.ClearApiDialogNameList();

            SetIsLoading(true);
            ButtonContent = Resources.KEY_DELIVERING;

            //判断用户的试用身份
            var dialog = await MainViewModel.Instance.EnsureTrial();

            // This re-enables the button, which lets ResetUIContent restore the idle text when no
            // dialog came back.
            SetIsLoading(false);

            // A returned dialog counts as a granted try. Its time is stored and saved before the
            // timer restarts, so the first tick already shows about 60:00.
            if (dialog != null)
            {
                var currentDateTime = DateTime.Now;
                _freeTrialCacheData.LastestTryFreeTrialTime = currentDateTime;

                DLLCacheData.Instance.FreeTrialInfoData = _freeTrialCacheData;
                MainViewModel.Instance.SaveCacheData();
                UpdateFreeTrialCDTime();

                MainViewModel.Instance.DialogDisplayService.EnqueApiDialog(dialog, false, false);
                // Locks the button at once instead of waiting up to a second for the first tick.
                IsButtonIsEnable = false;
            }
            else
            {
                // With no dialog, the panel goes back to its idle texts.
                ResetUIContent();
            }
        }
    }
}
