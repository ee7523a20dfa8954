using System;
using System.Collections.Generic;
using System.Windows;
using AbApi;
using BelbeTia;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using TTBackgroundGuard.Watcher;

namespace MalwareTerminator
{
    /// <summary>
    /// The program's start: command line commands, the main window, the first scan and the background guard.
    /// </summary>
    public partial class App : Application
    {
        private readonly List<IGenericWatcher> _watchers = new List<IGenericWatcher>
        {
            new IeHomepageWatcher(), new IeSearchProviderWatcher(), new FirefoxHomepageWatcher(),
            new FirefoxSearchProviderWatcher(), new ChromeHomepageWatcher(), new ShortcutWatcher()
        };

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            var error = CommandLineApi.ExecuteCommandLineCommandsAndShutdownIfNecessary(e.Args);
            if (error != null)
                G.log(error);
            // "-uninstall" has already shut the program down
            if (Array.IndexOf(e.Args, "-uninstall") >= 0)
                return;

            MainWindow = new MainWindow();
            MainWindow.Show();
            CrapSource.Instance.Scan();
            foreach (var watcher in _watchers)
                watcher.Start();
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            foreach (var watcher in _watchers)
                watcher.Stop();
        }

        /// <summary>
        /// Tells the user whether the update address names a newer version; silent tells only of a newer one.
        /// </summary>
        public static void CheckForUpdates(bool silent)
        {
            var newer = UpdateInfo.IsNewerVersionAvailable(G.S.UpdateUrl, G.VersionFloat);
            if (newer == true)
                MessageBox.Show("A newer version of " + G.S.AppName + " is available.", G.S.AppName);
            else if (silent)
                return;
            else if (newer == false)
                MessageBox.Show("You have the latest version (" + G.S.AppVersion + ").", G.S.AppName);
            else
                MessageBox.Show("The update information could not be reached (" + G.S.UpdateUrl + ").", G.S.AppName);
        }
    }
}
