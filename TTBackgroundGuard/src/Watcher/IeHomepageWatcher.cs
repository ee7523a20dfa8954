/*
 * Monitors the Internet Explorer Main registry key for value changes. When the homepage read
 * through HomepageHelper differs from the last one seen, it offers to set back the previous
 * homepage. The revert runs directly because requireBrowserClose is false. LastHomepage is taken
 * at Start and updated on each reported change.
 */
using System;
using BelbeTia;
using MalwareTerminator.Utils;
using Microsoft.Win32;
using RegistryUtils;
using TTBackgroundGuard.Utils;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Watcher
{
    class IeHomepageWatcher : IGenericWatcher
    {
        private RegistryMonitor _registryWatcher;

        private const string WatcherName = "Internet Explorer Hompage Watcher";

        private string LastHomepage { get; set; }

        public void Start()
        {
            if (!InstallManager.IsBrowserInstalled(BrowserType.InternetExplorer))
                return;

            // The baseline is read before the key is opened, so it is set even if monitoring never
            // starts.
            LastHomepage = HomepageHelper.GetIeHomepage();

            var regKey = RegistryHelper.OpenRegKey(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main", false);
            if (regKey == null)
                return;

            _registryWatcher = new RegistryMonitor(regKey)
            {
                RegChangeNotifyFilter = RegChangeNotifyFilter.Value
            };
            _registryWatcher.RegChanged += KeyValueChanged;
            _registryWatcher.Start();
            G.log($"{WatcherName} started!");
        }

        private void KeyValueChanged(object sender, EventArgs eventArgs)
        {
            var currentHomepage = HomepageHelper.GetIeHomepage();
            if (string.IsNullOrWhiteSpace(currentHomepage))
                return;

            if (String.Equals(LastHomepage, currentHomepage, StringComparison.OrdinalIgnoreCase))
                return;

            // The previous value is captured per event. For example, A then B then C gives two
            // balloons, and reverting the second one restores B.
            var resetHomepage = LastHomepage;
            LastHomepage = currentHomepage;
            G.log($"{WatcherName}: Homepage changed!!!");                

            BalloonHelper.NotifyHomepageChanged(BrowserType.InternetExplorer, currentHomepage, false, () =>
            {
                G.log("Reverted!");
                // LastHomepage is updated before the registry write, so a monitor event raised by
                // the write compares equal and shows no balloon.
                LastHomepage = resetHomepage;
                HomepageHelper.SetIeHomepage(resetHomepage);
            });
        }

        public void Stop()
        {
            // _registryWatcher is null when Internet Explorer is not installed or the Main key
            // could not be opened.
            if (_registryWatcher == null)
                return;

            _registryWatcher.Stop();
            G.log($"{WatcherName} stopped!");
        }
    }
}
