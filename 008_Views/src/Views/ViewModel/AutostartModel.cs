using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using BelbeTia;
using AbStartup.Interfaces;
using MalwareTerminator.Scanner;
using MalwareTerminator.Utils;

namespace MalwareTerminator.Views.ViewModel
{
    /// <summary>
    /// Singleton view model for startup entries, shared by every view that binds to Instance.
    /// </summary>
    internal class AutostartModel : ViewModelBase
    {
		#region Singleton

		private static readonly AutostartModel _instance = new AutostartModel();
		public static AutostartModel Instance
		{
			get { return _instance; }
		}

		private AutostartModel()
		{
		}

		#endregion

		private bool _removing;
        public bool IsRemoving
        {
            get { return _removing; }
            private set
            {
                _removing = value;
                InvokePropertyChanged("IsRemoving");
            }
        }

        private bool _scanning;
        public bool IsScanning
        {
            get { return _scanning; }
            private set
            {
                _scanning = value;
                InvokePropertyChanged("IsScanning");
            }
        }

        #region AutoStartList

        private AutostartScanner _scanner;
        private List<CheckableItem<IAutostartEntry>> _autostartEntries;
        public List<CheckableItem<IAutostartEntry>> AutoStartList
        {
            get { return _autostartEntries; }
            private set
            {
                _autostartEntries = value;
                InvokePropertyChanged("AutoStartList");
            }
        }

        public void Scan()
        {
            IsScanning = true;
            _scanner = new AutostartScanner();
            // Each call creates a new scanner; only the latest one's result is taken, so an older
            // scan that finishes later neither ends IsScanning early nor brings back its list.
            _scanner.ScannerCompleted += FinishedScanner;
            _scanner.Scan();
        }

        private void FinishedScanner(CrapScanner sender)
        {
            if (sender != _scanner)
            {
                return;
            }
            var typedSender = sender as AutostartScanner;
            if (typedSender != null)
            {
                // Every entry is wrapped unchecked, so a rescan clears all previous selections.
                var list = typedSender.List.Select(entry => new CheckableItem<IAutostartEntry>(entry)).ToList();
                AutoStartList = list;
            }
            else
            {
                // An empty list rather than null keeps bindings and RemoveSelected's loop working.
                AutoStartList = new List<CheckableItem<IAutostartEntry>>();
            }
            IsScanning = false;
        }

        #endregion

        public void RemoveSelected()
        {
            IsRemoving = true;
            // This runs on a thread-pool thread, so property change notifications are raised off
            // the UI thread.
            ThreadPool.QueueUserWorkItem(e =>{
                bool rescan = false;
                foreach (var item in _autostartEntries)
                {
                    if (item.Checked)
                    {
                        rescan = true;
                        G.log("Removing Autostart for \"" + item.Item.Name + "\"");
                        AutostartHelper.Remove(item.Item);
                    }
                }
                // Scan sets IsScanning to true before IsRemoving turns false, so both flags are
                // never false while a rescan is still pending.
                if (rescan) Scan();
				IsRemoving = false;
			});
        }
    }

    /// <summary>
    /// Wraps an item with a Checked flag that starts false. Both properties raise change
    /// notifications.
    /// </summary>
    class CheckableItem<T> : ViewModelBase
    {
        public CheckableItem(T item)
        {
            Item = item;
        }

        private bool _checked;
        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                InvokePropertyChanged("Checked");
            }
        }

        private T _item;
        public T Item
        {
            get { return _item; }
            set
            {
                _item = value;
                InvokePropertyChanged("Item");
            }
        }
    }
}
