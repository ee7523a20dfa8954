using System.Collections.Generic;
using System.Threading;
using System.Windows;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using MalwareTerminator.Views.Forms;
using TTCommons;
using TTCommons.Utils;

namespace MalwareTerminator.Views.ViewModel
{
    /// <summary>
    /// Waits until no browser runs, then removes the selected items while RemovingWindow is shown.
    /// </summary>
    public class BrowserOpenWaitModel : ViewModelBase
    {
        private readonly ProcessTimer _processTimer = new ProcessTimer(new List<BrowserType> { BrowserType.IE, BrowserType.Firefox, BrowserType.Chrome });
        private bool _requestConfirmation;
        private bool _removing;

        public BrowserOpenWaitModel()
        {
            _processTimer.BrowserChanges += (changes, activeBrowser, ignoredBrowser) =>
            {
                if (activeBrowser.Count == 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(RemoveStuff));
                }
            };
        }

        /// <summary>
        /// True while the user is asked whether the browsers may be closed.
        /// </summary>
        public bool RequestConfirmation
        {
            get { return _requestConfirmation; }
            set
            {
                _requestConfirmation = value;
                InvokePropertyChanged("RequestConfirmation");
            }
        }

        public void Init()
        {
            _processTimer.Start();
        }

        public void Deinit()
        {
            _processTimer.Stop();
            RequestConfirmation = false;
        }

        private void RemoveStuff()
        {
            if (_removing || !OverviewModel.Instance.ShouldRemove)
                return;
            _removing = true;
            _processTimer.Stop();
            var removingWindow = new RemovingWindow();
            removingWindow.Show();
            ThreadPool.QueueUserWorkItem(o =>
            {
                CrapSource.Instance.RemoveSelected();
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    removingWindow.Close();
                    _removing = false;
                    OverviewModel.Instance.ShouldRemove = false;
                }));
            });
        }
    }
}
