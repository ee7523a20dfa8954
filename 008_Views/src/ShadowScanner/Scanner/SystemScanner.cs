using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using BelbeTia;
using MalwareTerminator.Entities;
using MalwareTerminator.Entities.System;
using MalwareTerminator.Sources;
using Microsoft.Win32;
using TTCommons.Utils;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// Runs every definition through each system check, and each check that matches records one
    /// finding that lists the definition's whole entry set.
    /// </summary>
    class SystemScanner : CrapScanner
    {
        protected override void ScanAction()
        {
            foreach (var def in DefinitionSource.Definitions)
            {
                // This order matters: SetAppPath fills AppPath and AppPathList before
                // AddAppPathToFiles copies them into FileList, and the DLL, key and file checks
                // then expand variables against AppPath.
                SetAppPath(def);
                // FileList is changed on the shared definition, so a later scan adds the same
                // paths again and the list can hold duplicates.
                AddAppPathToFiles(def);
                if (MatchService(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedService(def.ServicesToKill));
                }
                if (MatchProcesses(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedProcess(def.ProcessesToKill));
                }
                if (MatchDlls(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedDll(def.DllToUnregister, def.AppPath));
                }
                if (MatchRegKeys(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedRegKeys(def.RegKeyList, def.AppPath));
                }
                if (MatchRegValues(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedRegValues(def.RegValueList));
                }
                if (MatchRunRunOnce(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedRunRunOnce(def.RunRunOnceKeys));
                }
                if (MatchUninstallerAppName(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedUninstallerRegKey(def.UninstallerAppName));
                }
                if (MatchFiles(def))
                {
                    CrapSource.Instance.AddUnwantedStuff(def, new UnwantedFiles(def.FileList, def.AppPath));
                }
            }
        }

        /// <summary>
        /// Collects the install paths of every uninstaller entry matching the definition. AppPath
        /// takes the first of them only when no AppPath is already set.
        /// </summary>
        private static void SetAppPath(CrapDefinition def)
        {
            if (def.UninstallerAppName != null)
            {
                foreach (var s in def.UninstallerAppName)
                {
                    foreach (var appInstallerRegKey in RegistryHelper.GetAppInstallerRegKeys(s))
                    {
                        if (def.AppPathList == null)
                        {
                            def.AppPathList = new List<string>();
                        }
                        def.AppPathList.Add(RegistryHelper.GetAppPath(appInstallerRegKey));
                    }
                }
            }
            if (String.IsNullOrWhiteSpace(def.AppPath) && def.AppPathList != null && def.AppPathList.Count > 0)
            {
                def.AppPath = def.AppPathList.First();
            }
        }

        /// <summary>
        /// Adds the install folders to FileList so that an existing install directory by itself
        /// counts as a file match.
        /// </summary>
        private void AddAppPathToFiles(CrapDefinition def)
        {
            if (!String.IsNullOrWhiteSpace(def.AppPath))
            {
                if (def.FileList == null)
                {
                    def.FileList = new List<string>();
                }
                def.FileList.Add(def.AppPath);
            }
            if (def.AppPathList == null)
            {
                return;
            }
            if (def.FileList == null)
            {
                def.FileList = new List<string>();
            }
            def.FileList.AddRange(def.AppPathList);
        }

        private static bool MatchDlls(CrapDefinition def)
        {
            if (def.DllToUnregister == null)
            {
                return false;
            }
            foreach (var dll in def.DllToUnregister)
            {
                // The "AppCertDlls" key is reopened for each DLL name, and a value matches when
                // its text ends with the expanded name, so a full path matches a bare file name.
                var dllName = VariableHelper.ReplaceVariables(dll, def.AppPath);
                if (dllName == null)
                {
                    continue;
                }
                var rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\AppCertDlls");
                if (rk == null)
                {
                    continue;
                }
                foreach (var vs in rk.GetValueNames())
                {
                    RegistryValueKind kind = rk.GetValueKind(vs);
                    // Only string and expandable string values can hold a path, so values of other
                    // kinds are skipped.
                    if (kind != RegistryValueKind.String && kind != RegistryValueKind.ExpandString)
                    {
                        continue;
                    }
                    var val = rk.GetValue(vs) as String;
                    if (val == null || !val.EndsWith(dllName))
                    {
                        continue;
                    }
                    G.log("Found unwanted AppCertDll entry for " + def.Name);
                    rk.Close();
                    return true;
                }
                rk.Close();
            }
            return false;
        }

        private static bool MatchRunRunOnce(CrapDefinition def)
        {
            if (def.RunRunOnceKeys == null)
            {
                return false;
            }
            foreach (var key in def.RunRunOnceKeys)
            {
                // Six Run and RunOnce locations are checked: HKLM, the HKLM 32-bit view and HKCU.
                // The first value found ends the search.
                if (RegistryHelper.ExistRegValue(Registry.LocalMachine.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
                if (RegistryHelper.ExistRegValue(Registry.LocalMachine.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
                if (RegistryHelper.ExistRegValue(Registry.LocalMachine.Name + @"\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
                if (RegistryHelper.ExistRegValue(Registry.LocalMachine.Name + @"\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
                if (RegistryHelper.ExistRegValue(Registry.CurrentUser.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
                if (RegistryHelper.ExistRegValue(Registry.CurrentUser.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", key))
                {
                    G.log("Found unwanted Run/RunOnce key for " + def.Name);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An entry matches whether it resolves to a directory or to a file, and the first existing
        /// path ends the search.
        /// </summary>
        private static bool MatchFiles(CrapDefinition def)
        {
            if (def.FileList == null)
            {
                return false;
            }
            foreach (var file in def.FileList)
            {
                var name = VariableHelper.ReplaceVariables(file, def.AppPath);
                if (name == null)
                {
                    continue;
                }
                if (Directory.Exists(name) || File.Exists(name))
                {
                    G.log("Found unwanted file/directory for " + def.Name + ": " + name);
                    return true;
                }
            }
            return false;
        }

        private static bool MatchRegKeys(CrapDefinition def)
        {
            if (def.RegKeyList == null)
            {
                return false;
            }
            foreach (var regKey in def.RegKeyList)
            {
                var keyName = VariableHelper.ReplaceVariables(regKey);
                if (keyName == null)
                {
                    continue;
                }
                if (RegistryHelper.ExistRegKey(keyName))
                {
                    G.log("Found unwanted RegKey for " + def.Name + ": " + keyName);
                    return true;
                }
            }
            return false;
        }

        private static bool MatchRegValues(CrapDefinition def)
        {
            if (def.RegValueList == null)
            {
                return false;
            }
            foreach (var regVal in def.RegValueList)
            {
                var valName = VariableHelper.ReplaceVariables(regVal);
                if (valName == null)
                {
                    continue;
                }
                // Splits "key\value" at the last backslash, as in "HKEY_CURRENT_USER\Soft\X" giving
                // "X". An entry with no backslash gives -1 here, and Substring then throws.
                var key = valName.Substring(valName.LastIndexOf(@"\", valName.Length - 1, StringComparison.Ordinal) + 1);
                valName = valName.Substring(0, valName.LastIndexOf(@"\", StringComparison.Ordinal));
                if (RegistryHelper.ExistRegValue(valName, key))
                {
                    G.log("Found unwanted RegValue for " + def.Name + ": " + valName + @"\" + key);
                    return true;
                }
            }
            return false;
        }

        private static bool MatchService(CrapDefinition def)
        {
            if (def.ServicesToKill == null)
            {
                return false;
            }
            foreach (var service in def.ServicesToKill)
            {
                if (IsServiceInstalled(service))
                {
                    G.log("Found unwanted service for " + def.Name + ": " + service);
                    return true;
                }
            }
            return false;
        }

        private static bool MatchProcesses(CrapDefinition def)
        {
            if (def.ProcessesToKill == null)
            {
                return false;
            }
            // Process names come without ".exe" and are compared exactly, so the definitions have
            // to list names in that form.
            foreach (var process in Process.GetProcesses())
            {
                if (def.ProcessesToKill.Contains(process.ProcessName))
                {
                    G.log("Found unwanted process for " + def.Name + ": " + process);
                    return true;
                }
            }
            return false;
        }

        private static bool MatchUninstallerAppName(CrapDefinition def)
        {
            if (def.UninstallerAppName != null)
            {
                foreach (var appName in def.UninstallerAppName)
                {
                    if (RegistryHelper.GetAppInstallerRegKeys(appName).Count > 0)
                    {
                        G.log("Found unwanted uninstaller for " + def.Name);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive against the service's short name, not its
        /// display name.
        /// </summary>
        public static bool IsServiceInstalled(String serviceName)
        {
            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch (Exception e)
            {
                // Mono has no service control manager (NotImplementedException).
                G.log("Exception in line ServiceController.GetServices(); " + e.Message);
                return false;
            }
            foreach (ServiceController sc in services)
            {
                if (sc.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
