namespace NorviLio.View.Converters
{
    /// <summary>
    /// The side menu of the main window.
    /// </summary>
    public class SideMenuConverter
    {
        /// <summary>
        /// The main window's tabs, by index (MainViewModel.MainWindowTabSelectedIndex; the menu selects
        /// the same indices).
        /// </summary>
        public enum SideMenuButtonType
        {
            Account = 0,
            Main = 2,
            NetworkSetting = 3,
            Referral = 4,
            FreeTrial = 5,
            Message = 6,
            Settings = 7,
        }
    }
}
