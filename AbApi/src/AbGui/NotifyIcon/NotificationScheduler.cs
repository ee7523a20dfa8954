using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AbGui.Controls.NotifyIcon;
using BelbeTia;

namespace AbGui.NotifyIcon
{
    /// <summary>
    /// Shows one notification balloon at a time in a popup at the bottom right of the screen, above
    /// the tray. A balloon whose kind (BalloonModel.UniqueIgnoreKey) the user chose to ignore is not
    /// shown; that choice is kept in the settings store.
    /// </summary>
    public class NotificationScheduler
    {
        static readonly NotificationScheduler _instance = new NotificationScheduler();

        Popup _popup;
        DispatcherTimer _timer;

        public static NotificationScheduler Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Shows the balloon instead of the one shown now. A timeout above 0 closes it after that
        /// many milliseconds, 0 leaves it open. force shows it even if its kind is ignored.
        /// Call on the UI thread.
        /// </summary>
        public void Balloon(UIElement balloon, int timeout, PopupAnimation animation, bool force)
        {
            var model = balloon is FrameworkElement ? ((FrameworkElement)balloon).DataContext as BalloonModel : null;
            if (!force && IsIgnored(model))
            {
                G.log("Notification ignored by the user: " + model.UniqueIgnoreKey);
                return;
            }

            CloseBalloon();
            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect area = SystemParameters.WorkArea;
            _popup = new Popup
            {
                Child = balloon,
                Placement = PlacementMode.Absolute,
                HorizontalOffset = area.Right - balloon.DesiredSize.Width,
                VerticalOffset = area.Bottom - balloon.DesiredSize.Height,
                AllowsTransparency = true,
                PopupAnimation = animation,
                StaysOpen = true
            };
            _popup.IsOpen = true;

            if (timeout > 0)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout) };
                _timer.Tick += (o, e) => CloseBalloon();
                _timer.Start();
            }
        }

        /// <summary>
        /// Closes the balloon shown now, if any. Call on the UI thread.
        /// </summary>
        public void CloseBalloon()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup.Child = null;
                _popup = null;
            }
        }

        /// <summary>
        /// Keeps the user's choice not to see this kind of notification again.
        /// </summary>
        public void Ignore(BalloonModel model)
        {
            G.Store.Set<bool>(model.UniqueIgnoreKey, true);
        }

        static bool IsIgnored(BalloonModel model)
        {
            return model != null && !string.IsNullOrEmpty(model.UniqueIgnoreKey) && G.Store.Get<bool>(model.UniqueIgnoreKey, false);
        }
    }
}
