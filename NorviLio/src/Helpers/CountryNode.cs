/*
 * Observable picker entry for one country code, which adds itself to
 * MainViewModel.Instance.AffectedCountryNodes when constructed. Selecting a node always notifies
 * the change delegate, but the flag is stored only when the level is not Expired, so an Expired
 * user's click notifies yet leaves the node unselected. A Standard user finds every node but "00"
 * locked.
 */
using NorviLio.Enums;
using NorviLio.ViewModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NorviLio.Helpers
{
    public class CountryNode : ObservableObject
    {
        private readonly OnCountryNodeChangeDelegate onCountryNodeChangeDelegate;
        private readonly UserLevelType _levelType;

        private bool _isSelect;

        public CountryNode(string countryCode, bool isSelect, OnCountryNodeChangeDelegate onCountryNodeChangeDelegate, UserLevelType levelType)
        {
            CountryCode = countryCode;
            _isSelect = isSelect;
            this.onCountryNodeChangeDelegate = onCountryNodeChangeDelegate;
            _levelType = levelType;

            MainViewModel.Instance.AffectedCountryNodes.Add(this);
        }

        public string CountryCode { get; private set; }
        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                if (value)
                {
                    // Runs before the flag is stored, and only when selecting; deselecting never
                    // notifies.
                    onCountryNodeChangeDelegate?.Invoke(CountryCode);
                }

                if (_levelType != UserLevelType.Expired)
                {
                    SetProperty(ref _isSelect, value);
                }
            }
        }

        public void RaiseIsNodeLockedChanged()
        {
            // Only the changing variant is raised, since it also depends on MainViewModel state
            // this node cannot observe.
            OnPropertyChanged("IsNodeLockedByChanging");
        }

        public bool IsNodeLocked
        {
            get
            {
                return _levelType == UserLevelType.Standard && CountryCode != "00";
            }
        }

        public bool IsNodeLockedByChanging
        {
            get
            {
                // While the view model reports a change in progress, every node is locked, "00"
                // included.
                if (MainViewModel.Instance.IsOnRoutingTypeOrSelectNodeChanging)
                {
                    return true;
                }

                return _levelType == UserLevelType.Standard && CountryCode != "00";
            }
        }
    }
}
