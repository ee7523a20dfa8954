using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using BelbeTia;
using AbAdminService;
using AbAdminService.AdminCommands;
using MalwareTerminator.Entities;
using MalwareTerminator.Entities.IE;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using Microsoft.Win32;
using TTCommons.Utils;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// Checks Internet Explorer's homepage, search scopes, class registrations, extensions, helper
    /// objects and toolbars against each definition.
    /// </summary>
    class IeScanner : CrapScanner
    {
        private String _url;
        /// <summary>
        /// The CLSID subkey lists are built by the first definition that needs them and then reused
        /// by every later one in the same scan.
        /// </summary>
        public static List<String[]> SubKeyNamesList;

        public static String[] CurrentUserClsidSubKeyList;
        public static String[] LocalMachineClsidSubKeyList;

        protected override void ScanAction()
        {
            _url = HomepageHelper.GetIeHomepage();
            var defs = DefinitionSource.Definitions;
            // Only logged. The HKLM CLSID list is read through AdminHelper whether or not this
            // flag is true.
            G.log(IsAnAdministrator() ? "User has administrator privileges. " : "User doesn't have administrator privileges. ");
            foreach (var def in defs)
            {
                FindSearchProvider(def);
                FindHomepageUrls(def);
                if (def.IEPluginId != null)
                {
                    FindClassRegistration(def);
                    FindSubKeys(def);
                    FindValues(def);
                }
            }
            // Clearing the lists makes the next scan read the registry again. SubKeyNamesList is
            // not cleared, but it is rebuilt at the same point.
            ResetCrapLists();
        }

        private void ResetCrapLists()
        {
            CurrentUserClsidSubKeyList = null;
            LocalMachineClsidSubKeyList = null;
        }

        private void FindHomepageUrls(CrapDefinition def)
        {
            if (def.HomepageUrls == null)
            {
                return;
            }
            foreach (var s in def.HomepageUrls)
            {
                // _url is assumed to be non-null here, and a single match records one homepage
                // finding for the definition.
                if (_url.Contains(s))
                {
                    var ieHomepage = new IEHomepage();
                    CrapSource.Instance.AddUnwantedStuff(def, ieHomepage);
                    return;
                }
            }
        }

        private static void FindClassRegistration(CrapDefinition def)
        {
            // Runs only while both lists are null. If both reads return nothing, the lists stay
            // null and the read repeats for the next definition.
            if (CurrentUserClsidSubKeyList == null && LocalMachineClsidSubKeyList == null)
            {
                string classIdKey = Registry.CurrentUser.Name + @"\Software\Classes\CLSID";
                string classIdKeyAdmin = @"Software\Classes\CLSID";
                string currentUserClsidSubKeyName;
                var currentUserClsidRootRegKey = RegistryHelper.GetRootKey(classIdKey, out currentUserClsidSubKeyName);
                var currentUserClsidRegKey = currentUserClsidRootRegKey.OpenSubKey(currentUserClsidSubKeyName);
                if (currentUserClsidRegKey != null && currentUserClsidRegKey.SubKeyCount > 0)
                {
                    try
                    {
                        CurrentUserClsidSubKeyList = currentUserClsidRegKey.GetSubKeyNames();
                    }
                    catch (Exception e)
                    {
                        G.log("Exception in line CurrentUserClsidSubKeyList = currentUserClsidRegKey.GetSubKeyNames(); " + e);
                    }
                }
                // The opened CLSID subkey and the root key are closed.
                currentUserClsidRegKey?.Close();
                currentUserClsidRootRegKey.Close();
   
                // The HKLM CLSID list is fetched through an admin command, presumably because
                // direct reads can lack rights. The result is cast, so a result that is not a
                // string array throws here.
                LocalMachineClsidSubKeyList =  (String[]) AdminHelper.ExecuteCommand(new RetrieveRegistrySubkeysCommand(classIdKeyAdmin));  
                SubKeyNamesList = new List<string[]>();
                if (CurrentUserClsidSubKeyList != null && CurrentUserClsidSubKeyList.Any())
                {
                    SubKeyNamesList.Add(CurrentUserClsidSubKeyList);
                    G.log("Number of Subkeys HKCU: " + CurrentUserClsidSubKeyList.Length.ToString());
                }
                if (LocalMachineClsidSubKeyList != null && LocalMachineClsidSubKeyList.Any())
                {
                    SubKeyNamesList.Add(LocalMachineClsidSubKeyList);
                    G.log("Number of Subkeys HKLM: " + LocalMachineClsidSubKeyList.Length.ToString());
                }
            }
            try
            {
                foreach (var subKeyNames in SubKeyNamesList)
                {
                    foreach (var subkey in subKeyNames)
                    {
                        foreach (String def1 in def.IEPluginId)
                        {
                            // The plugin IDs are compared to the CLSID names case-insensitively,
                            // so "{ABC}" matches "{abc}".
                            if (String.Equals(subkey, def1, StringComparison.OrdinalIgnoreCase))
                            {
                                G.log("Found IE Class Registration: " + def.Name);
                                var ieRegistration = new IEExtension(subkey);
                                CrapSource.Instance.AddUnwantedStuff(def, ieRegistration);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                G.log("Error while trying to execute pluginKey.GetSubKeyNames()");
            }
        }

        private static void FindSubKeys(CrapDefinition def)
        {
            // Extensions and helper objects are checked in both the 64-bit and the Wow6432Node
            // views. A key found in both views gives two findings.
            var arrKeyNames = new[]
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Extensions",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Extensions",
                    @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects"
                };

            foreach (var keyName in arrKeyNames)
            {
                string subkeyName;
                var rootKey = RegistryHelper.GetRootKey(keyName, out subkeyName);

                var pluginKey = rootKey.OpenSubKey(subkeyName);
                if (pluginKey == null)
                {
                    continue;
                }
                foreach (var subKey in pluginKey.GetSubKeyNames())
                {
                    foreach (String def1 in def.IEPluginId)
                    {
                        if (String.Equals(subKey, def1, StringComparison.OrdinalIgnoreCase))
                        {
                            G.log("Found IE Plugin: " + pluginKey.Name + "\\" + subKey);
                            var ieExtension = new IEExtension(subKey);
                            CrapSource.Instance.AddUnwantedStuff(def, ieExtension);
                        }
                    }
                }
                pluginKey.Close();
            }
        }

        private static void FindValues(CrapDefinition def)
        {
            // Toolbars are registered as value names, not subkeys, so value names are matched
            // here.
            var arrKeyNames = new[]
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Internet Explorer\Toolbar",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Toolbar"
                };

            foreach (var keyName in arrKeyNames)
            {
                string subkeyName;
                var rootKey = RegistryHelper.GetRootKey(keyName, out subkeyName);

                var pluginKey = rootKey.OpenSubKey(subkeyName);
                if (pluginKey == null)
                {
                    continue;
                }
                foreach (var value in pluginKey.GetValueNames())
                {
                    foreach (String def1 in def.IEPluginId)
                    {
                        if (String.Equals(value, def1, StringComparison.OrdinalIgnoreCase))
                        {
                            G.log("Found IE Toolbar: " + pluginKey.Name + "\\" + value);
                            var ieExtension = new IEExtension(value);
                            CrapSource.Instance.AddUnwantedStuff(def, ieExtension);
                        }
                    }
                }
                pluginKey.Close();
            }
        }

        private static void FindSearchProvider(CrapDefinition def)
        {
            if (def.SearchProviderName != null)
            {
                // HKCU and HKLM are each checked in the native view and the Wow6432Node view, and
                // every match gives its own finding.
                RegistryKey searchKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\SearchScopes\");
                FindSearchScopeInKey(def, searchKey);
                searchKey?.Close();

                RegistryKey searchKeyLm = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer\SearchScopes\");
                FindSearchScopeInKey(def, searchKeyLm);
                searchKeyLm?.Close();

                RegistryKey searchKeyWow = Registry.CurrentUser.OpenSubKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\SearchScopes\");
                FindSearchScopeInKey(def, searchKeyWow);
                searchKeyWow?.Close();

                RegistryKey searchKeyWowLm = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\SearchScopes\");
                FindSearchScopeInKey(def, searchKeyWowLm);
                searchKeyWowLm?.Close();
            }
        }

        private static void FindSearchScopeInKey(CrapDefinition def, RegistryKey searchKey)
        {
            if (searchKey == null)
            {
                return;
            }
            foreach (string s in def.SearchProviderName)
            {
                foreach (var subKey in searchKey.GetSubKeyNames())
                {
                    // Assumes each listed subkey can still be opened. If one is missing or
                    // unreadable, key is null and the next line throws.
                    var key = searchKey.OpenSubKey(subKey);
                    var dn = (string)key.GetValue("DisplayName");
                    // Matches the DisplayName text case-insensitively. A scope without a
                    // DisplayName is skipped.
                    if (dn != null && String.Equals(s, dn, StringComparison.OrdinalIgnoreCase))
                    {
                        G.log("Found IE Search Scope \"" + dn + "\"");
                        var ieSearchProvider = new IESearchProvider(key.Name);
                        CrapSource.Instance.AddUnwantedStuff(def, ieSearchProvider);
                    }
                    key.Close();
                }
            }
        }

        public static bool IsAnAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
