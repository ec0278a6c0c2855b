namespace NorviLio.ViewModel
{
    /// <summary>
    /// The software-settings tab. Its DNS options are read from the SDK, so ResetValues, which the main
    /// window calls on its first load, reads them afresh.
    /// </summary>
    public class AppSettingViewModel : NotifyObject
    {
        private DNSSettingViewModel _dnsSettingViewModel;

        public DNSSettingViewModel DNSSettingViewModel
        {
            get => _dnsSettingViewModel;
            private set
            {
                _dnsSettingViewModel = value;
                RaisePropertyChanged(nameof(DNSSettingViewModel));
            }
        }

        public void ResetValues()
        {
            DNSSettingViewModel = new DNSSettingViewModel();
        }
    }
}
