// Stand-in for the Hardcodet.NotifyIcon.Wpf package: its TaskbarIcon, handed on to the served
// H.NotifyIcon.Wpf TaskbarIcon (Initialized, TrayMouseMove and ToolTipText come from there).
namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// The app keeps its tray icon as an application resource, which is never loaded into a
        /// window; H.NotifyIcon creates such an icon only when asked, so it is asked here.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }
    }
}
