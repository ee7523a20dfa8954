using System.Windows.Controls;

namespace TTBackgroundGuard.Balloons
{
    public partial class HomepageChangedBalloon : UserControl
    {
        /// <summary>
        /// Bound through DataContext to a HomepageChangedModel set by BalloonHelper.
        /// </summary>
        public HomepageChangedBalloon()
        {
            InitializeComponent();
        }
    }
}
