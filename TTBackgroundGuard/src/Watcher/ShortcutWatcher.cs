/*
 * Watches the folders listed by ShortcutScanner for writes to .lnk files. It reacts only to
 * shortcuts whose file name is in ShortcutScanner.IncludeLnkNames, and reads each one's arguments
 * through WshShell. A shortcut with non-blank arguments that do not contain "Obrotia" raises a
 * balloon, deduplicated by path in BalloonHelper. The balloon's revert sends a SanitizeShortcut
 * command through AdminHelper. The handler is static, so the only instance state is the watcher
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbAdminService;
using AbAdminService.AdminCommands;
using BelbeTia;
using IWshRuntimeLibrary;
using MalwareTerminator.Scanner;
using TTBackgroundGuard.Utils;
using TTCommons;

namespace TTBackgroundGuard.Watcher
{
    class ShortcutWatcher : IGenericWatcher
    {
        private const string WatcherName = "Shortcut Watcher";

        private List<FileSystemWatcher> _watcherList = new List<FileSystemWatcher>();

        public void Start()
        {
            foreach (var folder in ShortcutScanner.FolderToScan)
            {
                // Folders that do not exist are skipped and are not picked up later without a new
                // Start.
                if (folder.Exists)
                {
                    var currentFolderWatcher = new FileSystemWatcher(folder.FullName)
                    {
                        NotifyFilter = NotifyFilters.LastWrite,
                        IncludeSubdirectories = false,
                        Filter = "*.lnk",
                    };

                    // Subscribed to Changed with a LastWrite filter, so rewrites of existing
                    // shortcuts trigger it.
                    currentFolderWatcher.Changed += WatcherOnChanged;
                    currentFolderWatcher.EnableRaisingEvents = true;

                    _watcherList.Add(currentFolderWatcher);
                }
            }
            G.log($"{WatcherName} started");
        }

        private static void WatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            var file = new FileInfo(fileSystemEventArgs.FullPath);
            // Matching uses the bare file name, not the full path.
            if (ShortcutScanner.IncludeLnkNames.Contains(file.Name))
            {
                var arguments = GetArguments(file);
                // A null result covers both a failed read and blank arguments, and neither raises
                // a balloon.
                if (arguments != null && !arguments.Contains("Obrotia"))
                {
                    G.log($"{fileSystemEventArgs.FullPath} was modified");
                    BalloonHelper.NotifyShortcutChanged(BrowserType.Shortcut, file.FullName, arguments, () => SanitizeFile(file.FullName));
                }
            }
        }

        private static string GetArguments(FileInfo file)
        {
            string arguments;
            try
            {
                WshShell shell = new WshShell();
                // CreateShortcut on an existing path loads that shortcut; nothing is saved here.
                arguments = ((IWshShortcut)shell.CreateShortcut(file.FullName)).Arguments;
            }
            catch (Exception ex)
            {
                // A shortcut still being written or already gone counts as no arguments; a later
                // change event reads it again.
                G.log(ex);
                return null;
            }

            // Whitespace-only arguments count as none.
            return !string.IsNullOrWhiteSpace(arguments) ? arguments : null;
        }

        private static void SanitizeFile(string path)
        {
            // The shortcut is not rewritten in this process; a SanitizeShortcut command for the
            // path is handed to AdminHelper.
            AdminHelper.ExecuteCommand(new SanitizeShortcut(new FileInfo(path)));
        }

        public void Stop()
        {
            // Each watcher is disabled before it is disposed, so no further events reach the
            // static handler.
            foreach (var watcher in _watcherList)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            // Start creates new watchers.
            _watcherList.Clear();
            G.log($"{WatcherName} stopped");
        }
    }
}
