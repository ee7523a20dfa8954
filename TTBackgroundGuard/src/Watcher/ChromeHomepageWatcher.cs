/*
 * Watches the default Chrome profile folder for writes to preferences files and shows a balloon
 * when the homepage read back differs from the last one seen. The reported homepage is not reset:
 * the balloon's action only opens a tutorial window, and requireBrowserClose is false.
 * LastHomepage is read at Start and updated on each detected change, so each new homepage is
 * reported once.
 */
using System;
using System.IO;
using BelbeTia;
using MalwareTerminator.Utils;
using TTBackgroundGuard.Utils;
using TTBackgroundGuard.View;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Watcher
{
    class ChromeHomepageWatcher: IGenericWatcher
    {
        private const string WatcherName = "Chrome Hompage Watcher";

        private FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();

        private string LastHomepage { get; set; }

        public void Start()
        {
            if (!InstallManager.IsBrowserInstalled(BrowserType.Chrome))
                return;

            var profileFolder = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default");

            // The baseline is read before the folder check, so it is set even when no watcher ends
            // up running.
            LastHomepage = HomepageHelper.GetChromeHomePage();

            if (!Directory.Exists(profileFolder))
                return;

            fileSystemWatcher.Path = profileFolder;
            // The wildcard matches any file whose name contains "Preferences", not one fixed file.
            fileSystemWatcher.Filter = "*Preferences*";
            fileSystemWatcher.IncludeSubdirectories = false;
            // Created and Changed, so a preferences file rewritten in place is noticed too.
            fileSystemWatcher.Created += FileSystemWatcherOnChanged;
            fileSystemWatcher.Changed += FileSystemWatcherOnChanged;
            fileSystemWatcher.EnableRaisingEvents = true;
            G.log($"{WatcherName} started!");
        }
        
        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            var currentHomepage = HomepageHelper.GetChromeHomePage();
            // An empty read is ignored and LastHomepage is kept, so the next event still compares
            // against the old value.
            if (string.IsNullOrWhiteSpace(currentHomepage))
                return;

            // The comparison ignores case, so a change only in letter case is not reported.
            if (String.Equals(LastHomepage, currentHomepage, StringComparison.OrdinalIgnoreCase))
                return;

            LastHomepage = currentHomepage;
            G.log($"{WatcherName}: Homepage changed!!!");           

            BalloonHelper.NotifyHomepageChanged(BrowserType.Chrome, currentHomepage, false, () =>
            {
                var chromeHomepageTutorialWindow = new ChromeHomepageTutorialWindow();
                chromeHomepageTutorialWindow.Show();
            });
        }       

        public void Stop()
        {
            // Nothing is done when Start returned early or when Stop has already run.
            if (!(fileSystemWatcher.EnableRaisingEvents))
                return;

            fileSystemWatcher.EnableRaisingEvents = false;
            G.log($"{WatcherName} stopped!");
        }
    }
}
