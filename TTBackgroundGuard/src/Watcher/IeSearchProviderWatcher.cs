/*
 * Watches three SearchScopes registry keys (the current user by SID, the machine, and the
 * machine's Wow6432Node view) for new subkeys, each of which is a search provider. Start takes a
 * snapshot of each key's subkey names into _searchProvider, keyed by the path string used to open
 * that key. A change event reopens the key named in the event arguments and compares its current
 * names with the snapshot. It then shows one balloon per new name, with a revert that deletes that
 * provider's key. Keys that cannot be opened get neither a snapshot nor a monitor.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeTia;
using MalwareTerminator.Utils;
using Microsoft.Win32;
using RegistryUtils;
using TTBackgroundGuard.Utils;
using TTCommons;
using TTCommons.Utils;

namespace TTBackgroundGuard.Watcher
{
    class IeSearchProviderWatcher : IGenericWatcher
    {
        private const string WatcherName = "Internet Explorer Search Provider Watcher";

        private readonly List<RegistryMonitor> _watcherList = new List<RegistryMonitor>();

        private readonly Dictionary<string, List<string>> _searchProvider = new Dictionary<string, List<string>>();

        private readonly string[] _regKeys =     {
            $@"HKEY_USERS\{VariableHelper.UserSid}\Software\Microsoft\Internet Explorer\SearchScopes",
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\SearchScopes",
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\SearchScopes",
        };

        public void Start()
        {
            if (!InstallManager.IsBrowserInstalled(BrowserType.InternetExplorer))
                return;

            // The dictionary is cleared so that a repeated Start can add the same keys again,
            // since Dictionary.Add throws on a duplicate key.
            _searchProvider.Clear();

            foreach (var regKey in _regKeys)
            {
                var searchProviderKey = RegistryHelper.OpenRegKey(regKey, false);
                if (searchProviderKey != null)
                {
                    var searchProvider = readSearchProvider(searchProviderKey);
                    _searchProvider.Add(regKey, searchProvider);

                    var registryWatcher = new RegistryMonitor(searchProviderKey)
                    {
                        RegChangeNotifyFilter = RegChangeNotifyFilter.Key
                    };
                    registryWatcher.RegChanged += KeyValueChanged;
                    registryWatcher.Error += MonitorOnError;
                    registryWatcher.Start();
                    _watcherList.Add(registryWatcher);
                }
            }

            G.log($"{WatcherName} started!");
        }

        private List<string> readSearchProvider(RegistryKey regNode)
        {
            // Only subkey names are collected; the values inside the keys are ignored.
            return regNode.GetSubKeyNames().ToList();
        }

        private void MonitorOnError(object sender, System.IO.ErrorEventArgs errorEventArgs)
        {
            G.log(errorEventArgs.GetException());
        }

        private void KeyValueChanged(object sender, RegistryMonitor.RegChangedEventArgs eventArgs)
        {
            IEnumerable<string> providerDifference;
            using (var searchProviderKey = RegistryHelper.OpenRegKey(eventArgs.RegKey, false))
            {
                // The lookup needs eventArgs.RegKey to equal one of the _regKeys strings exactly.
                // Except yields names present now but absent from the snapshot, so removed
                // providers produce nothing. For example, snapshot {A, B} and current {A, B, C}
                // gives C.
                providerDifference = readSearchProvider(searchProviderKey).Except(_searchProvider[eventArgs.RegKey]);
            }
            // Enumerating after the key is disposed works, because readSearchProvider has already
            // copied the names into a list.
            foreach (var providerName in providerDifference.ToList())
            {
                var providerKey = eventArgs.RegKey + "\\" + providerName;
                // Reads DisplayName for the balloon; it is null when the key or value is missing or
                // not a string.
                var providerDisplayName = readProviderName(providerKey);

                G.log($"{WatcherName}: Search Provider \"{providerDisplayName}\" added!!!");

                BalloonHelper.NotifySearchProviderAdded(BrowserType.InternetExplorer, providerDisplayName, false, () =>
                {
                    // The revert removes the provider's whole key by its full path.
                    RegistryHelper.DeleteRegKey(providerKey);
                    G.log("Reverted!");
                });                
            }
        }

        private string readProviderName(string providerKey)
        {
            using (var key = RegistryHelper.OpenRegKey(providerKey, false))
            {
                // The using statement accepts a null key, so a missing key simply yields null.
                return key?.GetValue("DisplayName") as string;
            }
        }

        public void Stop()
        {
            foreach (var registryMonitor in _watcherList)
            {
                registryMonitor.Stop();
            }
            G.log($"{WatcherName} stopped!");
        }
    }
}
