using System.Windows;
using System.Windows.Controls;
using MalwareTerminator.Entities;
using MalwareTerminator.Sources;
using MalwareTerminator.Views.ViewModel;
using MalwareTerminator.Views.Forms;

namespace MalwareTerminator.Views
{
    /// <summary>
    /// Interaction logic for ScanningControl.xaml
    /// </summary>
    public partial class ScanningControl : UserControl
    {
        public ScanningControl()
        {
            InitializeComponent();
        }

        void ToolbarCantBeFound(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the form is closed, so this handler returns only after the
            // user dismisses it.
            new MissingToolbarForm().ShowDialog();
        }

        private void Rescann(object sender, RoutedEventArgs e)
        {
            // Rescans through the shared source, the same call the Overview rescan button makes.
            CrapSource.Instance.Scan();
        }
    }
}
