using System.Windows.Controls;

namespace TTBackgroundGuard.Balloons
{
    public partial class SearchProviderAddedBalloon : UserControl
    {
        /// <summary>
        /// Bound through DataContext to a SearchProviderAddedModel set by BalloonHelper.
        /// </summary>
        public SearchProviderAddedBalloon()
        {
            InitializeComponent();
        }
    }
}
