using System.Threading;
using System.Windows;
using MalwareTerminator.Sources;
using MalwareTerminator.Views.ViewModel;

namespace MalwareTerminator
{
    /// <summary>
    /// Shows the scanning view while a scan runs, the overview after it, the wait for the browsers during a
    /// removal, the autostart entries and the settings.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Autostart.DataContext = AutostartModel.Instance;
            AutostartModel.Instance.Scan();
            CrapSource.Instance.PropertyChanged += (sender, args) => Dispatcher.BeginInvoke(new ThreadStart(ShowState));
            OverviewModel.Instance.PropertyChanged += (sender, args) => Dispatcher.BeginInvoke(new ThreadStart(ShowState));
            ShowState();
        }

        private void ShowState()
        {
            bool removing = OverviewModel.Instance.ShouldRemove, scanning = CrapSource.Instance.IsScanning;
            BrowserWaitView.Visibility = removing ? Visibility.Visible : Visibility.Collapsed;
            ScanningView.Visibility = !removing && scanning ? Visibility.Visible : Visibility.Collapsed;
            OverviewView.Visibility = !removing && !scanning ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AutostartScanClick(object sender, RoutedEventArgs e)
        {
            AutostartModel.Instance.Scan();
        }

        private void AutostartRemoveClick(object sender, RoutedEventArgs e)
        {
            AutostartModel.Instance.RemoveSelected();
        }
    }
}
