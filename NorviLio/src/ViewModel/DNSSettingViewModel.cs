/*
 * Presents a native DNS policy number as two mutually exclusive booleans for data binding. The
 * constructor reads the current policy, and setting either property to true writes its number back
 * through the same helper. Both properties derive from one shared field.
 */
using System.ComponentModel;

namespace NorviLio.ViewModel
{
    public class DNSSettingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the policy number. The getters test only for 0 and 1, so any other value shows
        /// both options as false.
        /// </summary>
        private int _DNSSettingValue = 0;

        public bool DNSSettingOne 
        { 
            get
            {
                return _DNSSettingValue == 0;
            }

            set
            {
                // Only a check selects policy 0; the uncheck that choosing the other option causes
                // changes nothing.
                if (!value)
                {
                    return;
                }
                NorviLio.Helpers.DLLInterface.SetDNSPolicy(0);
                _DNSSettingValue = 0;

                // Both names are raised because a single change to the field flips both getters.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DNSSettingOne"));
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DNSSettingTwo"));
            } 
        }

        public bool DNSSettingTwo
        {
            get
            {
                return _DNSSettingValue == 1;
            }

            set
            {
                if (!value)
                {
                    return;
                }
                NorviLio.Helpers.DLLInterface.SetDNSPolicy(1);
                _DNSSettingValue = 1;

                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DNSSettingOne"));
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("DNSSettingTwo"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DNSSettingViewModel()
        {
            // No change notification is raised here, since binding reads the initial values after
            // construction.
            _DNSSettingValue = NorviLio.Helpers.DLLInterface.GetDNSPolicy();
        }

    }
}
