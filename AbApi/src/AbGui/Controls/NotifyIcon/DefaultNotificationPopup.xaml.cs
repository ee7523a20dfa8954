using System.Windows;
using System.Windows.Controls;
using AbGui.NotifyIcon;

namespace AbGui.Controls.NotifyIcon
{
    /// <summary>
    /// A plain notification balloon bound to a BalloonModel: its text, the main button, a close
    /// button and a link to ignore this kind of notification from now on.
    /// </summary>
    public partial class DefaultNotificationPopup : UserControl
    {
        public DefaultNotificationPopup()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as BalloonModel;
            if (model != null && model.CloseCommand != null)
            {
                model.CloseCommand.Execute(null);
            }
            else
            {
                NotificationScheduler.Instance.CloseBalloon();
            }
        }

        private void IgnoreClick(object sender, RoutedEventArgs e)
        {
            NotificationScheduler.Instance.Ignore((BalloonModel)DataContext);
            CloseClick(sender, e);
        }
    }
}
