using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace TTCommons.Utils
{
    /// <summary>
    /// Registry access by full key paths such as @"HKEY_LOCAL_MACHINE\SOFTWARE\...", the form
    /// RegistryKey.Name has.
    /// </summary>
    public static class RegistryHelper
    {
        private static readonly string[] UninstallKeys =
            {
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall"
            };

        /// <summary>
        /// Returns the hive the path starts with, null for an unknown one, and gives the rest of
        /// the path in subKeyPath. Doubled and trailing backslashes are dropped, as .NET does (Mono
        /// keeps them in the names of keys opened by such a path).
        /// </summary>
        public static RegistryKey GetRootKey(string fullKeyPath, out string subKeyPath)
        {
            fullKeyPath = fullKeyPath.Replace(@"\\", @"\").TrimEnd('\\');
            var index = fullKeyPath.IndexOf('\\');
            var rootName = index < 0 ? fullKeyPath : fullKeyPath.Substring(0, index);
            subKeyPath = index < 0 ? String.Empty : fullKeyPath.Substring(index + 1);
            switch (rootName.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                case "HKEY_USERS":
                    return Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Registry.CurrentConfig;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null when the key does not exist.
        /// </summary>
        public static RegistryKey OpenRegKey(string fullKeyPath, bool writable)
        {
            string subKeyPath;
            var root = GetRootKey(fullKeyPath, out subKeyPath);
            if (root == null)
            {
                return null;
            }
            return subKeyPath.Length == 0 ? root : root.OpenSubKey(subKeyPath, writable);
        }

        /// <summary>
        /// Creates the key where it does not exist yet.
        /// </summary>
        public static RegistryKey CreateRegKey(string fullKeyPath)
        {
            string subKeyPath;
            return GetRootKey(fullKeyPath, out subKeyPath).CreateSubKey(subKeyPath);
        }

        public static bool ExistRegKey(string fullKeyPath)
        {
            using (var key = OpenRegKey(fullKeyPath, false))
            {
                return key != null;
            }
        }

        public static bool ExistRegValue(string fullKeyPath, string valueName)
        {
            using (var key = OpenRegKey(fullKeyPath, false))
            {
                return key != null && key.GetValue(valueName) != null;
            }
        }

        /// <summary>
        /// Deletes the key with all its subkeys; a missing key is no error.
        /// </summary>
        public static void DeleteRegKey(string fullKeyPath)
        {
            string subKeyPath;
            var root = GetRootKey(fullKeyPath, out subKeyPath);
            if (root != null && subKeyPath.Length > 0)
            {
                root.DeleteSubKeyTree(subKeyPath, false);
            }
        }

        /// <summary>
        /// A missing key or value is no error.
        /// </summary>
        public static void DeleteRegValue(string fullKeyPath, string valueName)
        {
            using (var key = OpenRegKey(fullKeyPath, true))
            {
                if (key != null)
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        /// <summary>
        /// The uninstaller keys (HKLM, its 32-bit view, and HKCU) whose DisplayName is appName,
        /// ignoring case. The caller closes them.
        /// </summary>
        public static List<RegistryKey> GetAppInstallerRegKeys(string appName)
        {
            var result = new List<RegistryKey>();
            foreach (var uninstallKey in UninstallKeys)
            {
                using (var parent = OpenRegKey(uninstallKey, false))
                {
                    if (parent == null)
                    {
                        continue;
                    }
                    foreach (var name in parent.GetSubKeyNames())
                    {
                        var key = parent.OpenSubKey(name);
                        if (key == null)
                        {
                            continue;
                        }
                        if (String.Equals(key.GetValue("DisplayName") as string, appName, StringComparison.OrdinalIgnoreCase))
                        {
                            result.Add(key);
                        }
                        else
                        {
                            key.Close();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The InstallLocation of an uninstaller key, without a trailing backslash; null when it
        /// has none.
        /// </summary>
        public static string GetAppPath(RegistryKey uninstallerKey)
        {
            var location = uninstallerKey.GetValue("InstallLocation") as string;
            return String.IsNullOrWhiteSpace(location) ? null : location.TrimEnd('\\');
        }
    }
}
