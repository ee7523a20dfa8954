/*
 * Watches each Firefox profile's searchplugins folder for new .xml files and offers to remove each
 * added search engine. The handler is static and keeps no state, so every created file raises its
 * own balloon, labelled with the file name. The revert deletes the xml file and the profile's
 * search.json; it logs a failed deletion instead of throwing. requireBrowserClose is true, so the
 * revert waits for Firefox to close when it is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelbeTia;
using MalwareTerminator.Utils;
using TTBackgroundGuard.Utils;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Watcher
{
    class FirefoxSearchProviderWatcher : IGenericWatcher
    {
        private const string WatcherName = "Firefox Search Provider Watcher";

        private readonly List<FileSystemWatcher> _watcherList = new List<FileSystemWatcher>();

        public void Start()
        {
            if (!InstallManager.IsBrowserInstalled(BrowserType.Firefox))
                return;

            var profileFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles"));
            foreach (var subDir in profileFolder.GetDirectories())
            {
                // Profiles without a searchplugins folder are skipped. Such a folder created later
                // is not watched until Start runs again.
                var searchProviderFolder = subDir.GetDirectories("searchplugins");
                if (searchProviderFolder.Any())
                {
                    var watcher = new FileSystemWatcher
                    {
                        Path = searchProviderFolder[0].FullName,
                        Filter = "*.xml",
                        IncludeSubdirectories = false
                    };
                    watcher.Created += FileSystemWatcherOnCreated;
                    watcher.EnableRaisingEvents = true;
                    _watcherList.Add(watcher);
                }
            }

            G.log($"{WatcherName} started!");
        }

        private static void FileSystemWatcherOnCreated(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            var xmlPath = fileSystemEventArgs.FullPath;
            // The file may already be gone by the time the event is handled, and then nothing is
            // reported.
            if (!File.Exists(xmlPath))
                return;

            var searchProviderName = GetSearchProviderName(xmlPath);

            G.log($"Firefox Search Provider Watcher: Search Provider ({searchProviderName}) created!!!");

            BalloonHelper.NotifySearchProviderAdded(BrowserType.Firefox, searchProviderName, true, () =>
            {
                // On the file path, the parent is searchplugins and the grandparent is the profile
                // folder. For example, Profiles\abc.default\searchplugins\x.xml gives
                // Profiles\abc.default.
                var dirInfo = new DirectoryInfo(xmlPath);
                var profileFolder = dirInfo.Parent.Parent.FullName;
                var searchJson = $"{profileFolder}{Path.DirectorySeparatorChar}search.json";

                try
                {
                    // Both deletions share one try block, so if deleting the xml throws,
                    // search.json is left in place.
                    File.Delete(xmlPath);
                    File.Delete(searchJson);
                }
                catch (Exception ex)
                {
                    G.log($"Could not delete Firefox Search Provider {xmlPath}");
                    G.log(ex);
                }
            });
        }

        private static string GetSearchProviderName(string xmlFilePath)
        {
            // Only the file name is used; the XML content is never read. For example,
            // searchplugins\foo.xml gives foo.
            return Path.GetFileNameWithoutExtension(xmlFilePath);
        }

        public void Stop()
        {
            foreach (var fileSystemWatcher in _watcherList)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
            }
            G.log($"{WatcherName} stopped!");
        }
    }
}
