/*
 * Code-behind for the shortcut-change balloon; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TTBackgroundGuard.Balloons
{
    public partial class ShortcutArgumentBalloon : UserControl
    {
        public ShortcutArgumentBalloon()
        {
            InitializeComponent();
        }
    }
}
