using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TTCommons.Utils
{
    public delegate void BrowserChangesEventHandler(List<BrowserChange> browserProcessChanges, List<BrowserType> activeBrowser, List<BrowserType> ignoredBrowser);

    /// <summary>
    /// Looks once a second which of the watched browsers run, and raises BrowserChanges when that
    /// differs from the last look. The first look after Start always raises it, on the
    /// SynchronizationContext of the thread that called Start when it has one.
    /// </summary>
    public class ProcessTimer
    {
        private readonly List<BrowserType> _browsersToWatch;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private List<BrowserType> _lastActive;
        private SynchronizationContext _context;

        /// <summary>
        /// The changes, the watched browsers that run, and the watched browsers that are not
        /// installed.
        /// </summary>
        public event BrowserChangesEventHandler BrowserChanges;

        public ProcessTimer(List<BrowserType> browsersToWatch)
        {
            _browsersToWatch = browsersToWatch;
            _timer = new Timer(Tick);
        }

        public void Start()
        {
            lock (_lock)
            {
                _lastActive = null;
                _context = SynchronizationContext.Current;
            }
            _timer.Change(0, 1000);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void Tick(object state)
        {
            List<BrowserChange> changes;
            List<BrowserType> active;
            lock (_lock)
            {
                active = _browsersToWatch.Where(InstallManager.IsBrowserActive).ToList();
                changes = _browsersToWatch
                    .Where(b => _lastActive == null || _lastActive.Contains(b) != active.Contains(b))
                    .Select(b => new BrowserChange(b, active.Contains(b)))
                    .ToList();
                _lastActive = active;
            }
            var handler = BrowserChanges;
            if (changes.Count > 0 && handler != null)
            {
                var ignored = _browsersToWatch.Where(b => !InstallManager.IsBrowserInstalled(b)).ToList();
                if (_context == null)
                    handler(changes, active, ignored);
                else
                    _context.Post(o => handler(changes, active, ignored), null);
            }
        }
    }
}
