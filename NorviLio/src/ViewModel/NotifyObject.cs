using System.ComponentModel;

namespace NorviLio.ViewModel
{
    /// <summary>
    /// Base of the view models and models that tell bindings about their changes.
    /// </summary>
    public class NotifyObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
