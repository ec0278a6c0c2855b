namespace NorviLio.View.Controls
{
    /// <summary>
    /// One entry of the main menu button's context menu (MainMenuButton builds a MenuItem from it).
    /// </summary>
    public interface IMenuItem
    {
        string Caption { get; }

        string IconText { get; }

        bool IsEnable { get; }

        bool IsVisible { get; }

        /// <summary>
        /// A separator is drawn before an entry that begins a group.
        /// </summary>
        bool IsBeginGroup { get; }

        /// <summary>
        /// Runs the entry; OperObj is the clicked MenuItem.
        /// </summary>
        void ExcuteItem(object OperObj);
    }
}
