using System.Windows;

namespace MalwareTerminator.Views.Forms
{
    /// <summary>
    /// Shown while findings are removed.
    /// </summary>
    public partial class RemovingWindow : Window
    {
        public RemovingWindow()
        {
            InitializeComponent();
        }
    }
}
