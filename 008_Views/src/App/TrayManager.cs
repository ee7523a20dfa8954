using System.Windows;
using System.Windows.Controls.Primitives;
using AbGui.NotifyIcon;

namespace MalwareTerminator
{
    /// <summary>
    /// The program's tray: shows and closes the balloons, through the one NotificationScheduler.
    /// </summary>
    public class TrayManager
    {
        private static readonly TrayManager _singleton = new TrayManager();

        public static TrayManager Singleton
        {
            get { return _singleton; }
        }

        public void Balloon(UIElement balloon, int timeout, PopupAnimation animation, bool force)
        {
            NotificationScheduler.Instance.Balloon(balloon, timeout, animation, force);
        }

        public void CloseBalloon()
        {
            NotificationScheduler.Instance.CloseBalloon();
        }
    }
}
