/*
 * Dialog that asks the user to close a browser before a revert. Its model watches the browser
 * process and runs the revert once the browser is gone. The buttons toggle a confirmation step,
 * close the browser through BrowserManager, or cancel.
 */
using System.Windows;
using TTBackgroundGuard.View.Model;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.View
{
    public partial class WaitSingleBrowserWindow : Window
    {
        private readonly BrowserType _browserType;
        private readonly WaitSingleBrowserModel _waitSingleBrowserModel;

        public WaitSingleBrowserWindow(BrowserType browserType, System.Action revertCommand)
        {
            InitializeComponent();

            _browserType = browserType;
            _waitSingleBrowserModel = new WaitSingleBrowserModel(this, browserType, revertCommand);
            DataContext = _waitSingleBrowserModel;
            Activate();
        }

        private void CloseBrowserClick(object sender, RoutedEventArgs e)
        {
            // This only shows the confirmation step; nothing is closed until the Yes button is
            // pressed.
            _waitSingleBrowserModel.RequestConfirmation = true;
        }

        private void CancelRemovalClick(object sender, RoutedEventArgs e)
        {
            _waitSingleBrowserModel.CancelRemoval();
        }

        private void CloseBrowserYesClick(object sender, RoutedEventArgs e)
        {
            // The revert is not run here. The model's timer notices that the browser has gone and
            // reverts then.
            BrowserManager.CloseBrowser(_browserType);
        }

        private void CloseBrowserNoClick(object sender, RoutedEventArgs e)
        {
            _waitSingleBrowserModel.RequestConfirmation = false;
        }


    }
}
