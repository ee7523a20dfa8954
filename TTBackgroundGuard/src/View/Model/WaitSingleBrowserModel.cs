/*
 * View model behind the wait window, which holds back a revert until one browser has quit. The
 * main constructor starts a ProcessTimer for that browser. On each reported change it asks
 * InstallManager whether the browser still runs. Once it does not, the model stops the timer,
 * shows a RemovingWindow, starts the revert asynchronously through the delegate's BeginInvoke, and
 * closes the wait window. When the revert returns, the callback closes the RemovingWindow back on
 * the UI thread. CancelRemoval stops polling and closes the window without reverting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelbeTia;
using MalwareTerminator.Utils;
using MalwareTerminator.Views.Forms;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.View.Model
{
    public class WaitSingleBrowserModel : ViewModelBase
    {
        private readonly BrowserType _browserType;
        private readonly ProcessTimer _processTimer;
        private readonly Action _revertCommand;
        private bool _requestConfirmation;
        private RemovingWindow _removingWindow;
        private readonly WaitSingleBrowserWindow _waitWindow;

        public WaitSingleBrowserModel(WaitSingleBrowserWindow window, BrowserType browserType, System.Action revertCommand)
        {            
            _waitWindow = window;
            _browserType = browserType;
            _revertCommand = revertCommand;
            _processTimer = new ProcessTimer(new List<BrowserType> { browserType });
            _processTimer.BrowserChanges += ProcessTimerOnBrowserChanges;
            _processTimer.Start();
        }

        /// <summary>
        /// No timer is started here, and the window and revert fields stay unset.
        /// </summary>
        public WaitSingleBrowserModel()
        {
        }

        private void ProcessTimerOnBrowserChanges(List<BrowserChange> browserProcessChanges, List<BrowserType> activeBrowser, List<BrowserType> ignoredBrowser)
        {
            // The change lists are ignored; each timer event triggers a fresh check of whether
            // this one browser is still active.
            if (!InstallManager.IsBrowserActive(_browserType))
            {
                RemoveStuff();
            }
        }

        public bool RequestConfirmation
        {
            get { return _requestConfirmation; }
            set
            {
                _requestConfirmation = value;
                InvokePropertyChanged("RequestConfirmation");
            }
        }

        /// <summary>
        /// These three flags are true for one browser type each; for any other browser type all of
        /// them are false.
        /// </summary>
        public bool WaitForIe => _browserType == BrowserType.InternetExplorer;

        public bool WaitForFirefox => _browserType == BrowserType.Firefox;

        public bool WaitForChrome => _browserType == BrowserType.Chrome;

        private void RemoveStuff()
        {
            // The timer is stopped first so that no further timer event starts the revert again.
            _processTimer.Stop();

            _removingWindow = new RemovingWindow();
            _removingWindow.Show();

            // CloseRemoveWindow is the completion callback. It runs on the thread that executed
            // the revert, once _revertCommand returns.
            _revertCommand.BeginInvoke(CloseRemoveWindow, null);
            _waitWindow.Close();
        }

        public void CloseRemoveWindow(IAsyncResult ar)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                // The window may only be touched from its own UI thread, so the close is sent
                // through the dispatcher.
                _removingWindow.Close();
            }));
        }

        public void CancelRemoval()
        {
            _processTimer.Stop();
            _waitWindow.Close();
        }

    }
}
