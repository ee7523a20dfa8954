using System;
using System.Collections.Generic;
using System.Linq;
using BelbeTia;
using MalwareTerminator.Entities;
using MalwareTerminator.Entities.System;
using MalwareTerminator.Scanner;
using MalwareTerminator.Utils;

namespace MalwareTerminator.Sources
{
    /// <summary>
    /// Runs the IE, Firefox, shortcut and system scanners side by side and holds what they found,
    /// per definition. List is replaced when a scan has ended; ScanCompleted tells of it.
    /// </summary>
    public class CrapSource : ViewModelBase
    {
        private static readonly CrapSource _instance = new CrapSource();

        private readonly object _lock = new object();
        private Dictionary<CrapDefinition, CrapListItem> _found = new Dictionary<CrapDefinition, CrapListItem>();
        private int _runningScanners;
        private bool _rescan;

        private CrapSource()
        {
            List = new Dictionary<CrapDefinition, CrapListItem>();
        }

        public static CrapSource Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The findings of the last finished scan.
        /// </summary>
        public Dictionary<CrapDefinition, CrapListItem> List { get; private set; }

        public bool IsScanning { get; private set; }

        public event EventHandler ScanCompleted;

        /// <summary>
        /// Starts a scan. During a scan, another one follows when it has ended.
        /// </summary>
        public void Scan()
        {
            CrapScanner[] scanners = {new IeScanner(), new FirefoxScanner(), new ShortcutScanner(), new SystemScanner()};
            lock (_lock)
            {
                if (IsScanning)
                {
                    _rescan = true;
                    return;
                }
                IsScanning = true;
                _found = new Dictionary<CrapDefinition, CrapListItem>();
                _runningScanners = scanners.Length;
            }
            InvokePropertyChanged("IsScanning");
            foreach (var scanner in scanners)
            {
                scanner.ScannerCompleted += OnScannerCompleted;
                scanner.Scan();
            }
        }

        /// <summary>
        /// Called by the scanners, from their threads, for each finding.
        /// </summary>
        public void AddUnwantedStuff(CrapDefinition def, UnwantedStuff stuff)
        {
            lock (_lock)
            {
                CrapListItem item;
                if (!_found.TryGetValue(def, out item))
                {
                    item = new CrapListItem(def);
                    _found.Add(def, item);
                }
                item.Findings.Add(stuff);
            }
        }

        /// <summary>
        /// Undoes every finding of the items whose ShouldBeRemoved is set, ending processes and
        /// services first so that their files can go, then scans again.
        /// </summary>
        public void RemoveSelected()
        {
            var findings = List.Values.Where(item => item.ShouldBeRemoved)
                .SelectMany(item => item.Findings)
                .OrderBy(stuff => stuff is UnwantedProcess || stuff is UnwantedService ? 0 : 1)
                .ToList();
            foreach (var stuff in findings)
            {
                try
                {
                    stuff.Remove();
                }
                catch (Exception e)
                {
                    G.log("Could not remove " + stuff.GetType().Name + ": " + e);
                }
            }
            Scan();
        }

        private void OnScannerCompleted(CrapScanner sender)
        {
            bool rescan;
            lock (_lock)
            {
                if (--_runningScanners > 0)
                {
                    return;
                }
                List = _found;
                IsScanning = false;
                rescan = _rescan;
                _rescan = false;
            }
            InvokePropertyChanged("List");
            InvokePropertyChanged("IsScanning");
            var handler = ScanCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            if (rescan)
            {
                Scan();
            }
        }
    }
}
