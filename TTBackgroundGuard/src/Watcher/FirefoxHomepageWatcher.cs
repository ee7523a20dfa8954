/*
 * Watches prefs.js in every Firefox profile folder and, when the homepage read back changes,
 * offers to restore the previous value. All watchers share one handler and one LastHomepage, so a
 * write in any profile is compared against a single stored value. The revert passes
 * requireBrowserClose as true, so it waits for Firefox to close when Firefox is running. Stop
 * disposes and forgets the watchers, so Start can build a fresh set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelbeTia;
using MalwareTerminator.Utils;
using TTBackgroundGuard.Utils;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Watcher
{
    class FirefoxHomepageWatcher : IGenericWatcher
    {
        private const string WatcherName = "Firefox Hompage Watcher";

        private readonly List<FileSystemWatcher> _watcherList = new List<FileSystemWatcher>();

        private string LastHomepage { get; set; }

        public void Start()
        {
            if (InstallManager.IsBrowserInstalled(BrowserType.Firefox))
            {
                var profilesFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles"));
                // The Profiles folder is assumed to exist, because DirectoryInfo.GetDirectories
                // throws DirectoryNotFoundException when it does not; only installation is checked
                // above.
                foreach (var subDir in profilesFolder.GetDirectories())
                {
                    var watcher = new FileSystemWatcher(subDir.FullName)
                    {
                        NotifyFilter = NotifyFilters.LastWrite,
                        Filter = "prefs.js",
                        IncludeSubdirectories = false,
                    };
                    watcher.Changed += FileSystemWatcherOnChanged;
                    watcher.EnableRaisingEvents = true;

                    _watcherList.Add(watcher);
                }

                // This is the baseline for the first comparison in the change handler.
                LastHomepage = HomepageHelper.GetFirefoxHomepage();
                G.log($"{WatcherName} started!");
            }
        }

        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            var currentHomepage = HomepageHelper.GetFirefoxHomepage();
            if (string.IsNullOrWhiteSpace(currentHomepage))
                return;

            if (String.Equals(LastHomepage, currentHomepage, StringComparison.OrdinalIgnoreCase))
                return;

            // The previous value is captured per event, so each balloon restores the value that
            // was current just before its own change. For example, A then B then C gives two
            // balloons, and reverting the second one restores B.
            var resetHomepage = LastHomepage;
            LastHomepage = currentHomepage;
            G.log($"{WatcherName}: Homepage changed!!!");

            BalloonHelper.NotifyHomepageChanged(BrowserType.Firefox, currentHomepage, true, () =>
            {
                // LastHomepage is set before the write, so a change event raised by the write
                // compares equal and shows no new balloon.
                LastHomepage = resetHomepage;
                HomepageHelper.SetFirefoxHomepage(resetHomepage);
                G.log($"Firefox Homepage reverted from {currentHomepage} to {resetHomepage}");
            });
        }

        public void Stop()
        {
            foreach (var fileSystemWatcher in _watcherList)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Dispose();
            }
            // Start creates new watchers.
            _watcherList.Clear();
            G.log($"{WatcherName} stopped!");
        }
    }
}
