using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MalwareTerminator.Entities;
using MalwareTerminator.Scanner;
using MalwareTerminator.Sources;
using MalwareTerminator.Views.ViewModel;
using TTCommons;
using TTCommons.Utils;
using MalwareTerminator.Views.Forms;
using BelbeTia;
using AbGui;

namespace MalwareTerminator.Views
{
    /// <summary>
    /// Interaction logic for BrowserWaitControl.xaml
    /// </summary>
    public partial class BrowserWaitControl : UserControl, INotifyPropertyChanged
    {
        private readonly BrowserOpenWaitModel _browserOpenWaitModel;
        internal BrowserWaitControl Control;
        public BrowserWaitControl()
        {
            InitializeComponent();
            _browserOpenWaitModel = new BrowserOpenWaitModel();
            DataContext = _browserOpenWaitModel;

            //show or hide us if necessary
            OverviewModel.Instance.PropertyChanged += (sender, args) =>
                                                          {
                                                              // Only ShouldRemove matters: true starts the wait
                                                              // model and false stops it, so the model runs only
                                                              // while a removal is pending.
                                                              if (args.PropertyName == "ShouldRemove")
                                                              {
                                                                  if (OverviewModel.Instance.ShouldRemove)
                                                                  {
                                                                      Init();
                                                                  }
                                                                  else
                                                                  {
                                                                      Deinit();
                                                                  }
                                                              }
                                                          };
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void InvokePropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void CloseBrowserClick(object sender, RoutedEventArgs e)
        {
            // This only asks for confirmation; the browsers are closed in CloseBrowserYesClick.
            _browserOpenWaitModel.RequestConfirmation = true;
        }

        private void CancelRemovalClick(object sender, RoutedEventArgs e)
        {
            // Setting ShouldRemove to false raises the singleton's PropertyChanged, which runs
            // Deinit through the handler set up in the constructor.
            OverviewModel.Instance.ShouldRemove = false;
        }

        private void Init()
        {
            _browserOpenWaitModel.Init();
        }

        private void Deinit()
        {
            _browserOpenWaitModel.Deinit();
        }
        private void CloseBrowserYesClick(object sender, RoutedEventArgs e)
        {
            // All three browser types are closed, whichever of them is actually open.
            BrowserManager.CloseBrowser(BrowserType.IE);
            BrowserManager.CloseBrowser(BrowserType.Chrome);
            BrowserManager.CloseBrowser(BrowserType.FireFox);

            // Clearing the request dismisses the confirmation, whether or not the browsers have
            // exited yet.
            _browserOpenWaitModel.RequestConfirmation = false;
        }

        private void CloseBrowserNoClick(object sender, RoutedEventArgs e)
        {
            _browserOpenWaitModel.RequestConfirmation = false;
        }
    }
}
