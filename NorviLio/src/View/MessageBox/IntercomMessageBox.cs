using System.Threading.Tasks;
using NorviLio.Properties;
using NorviLio.ViewModel;

namespace NorviLio.View.MessageBox
{
    /// <summary>
    /// The online-support choice of the error dialogs.
    /// </summary>
    public static class IntercomMessageBox
    {
        /// <summary>
        /// Opens the support page in the browser.
        /// </summary>
        public static Task OpenCustomerUrlAsync()
        {
            return Task.Run(() => MainViewModel.Instance.TryOpenCustomerUrl(Resources.KEY_URL_HELPER_INTERCOM_COMMON));
        }
    }
}
