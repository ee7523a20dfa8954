using System;
using Microsoft.Win32;

namespace AbAdminService.AdminCommands
{
    /// <summary>
    /// Reads the subkey names of a key below HKEY_LOCAL_MACHINE.
    /// </summary>
    [Serializable]
    public class RetrieveRegistrySubkeysCommand : AdminCommand
    {
        private readonly string _keyPath;

        /// <param name="keyPath">Relative to HKEY_LOCAL_MACHINE, e.g. @"Software\Classes\CLSID".</param>
        public RetrieveRegistrySubkeysCommand(string keyPath)
        {
            _keyPath = keyPath;
        }

        /// <summary>
        /// A string[] of the subkey names; null when the key does not exist.
        /// </summary>
        public override object Execute()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(_keyPath))
            {
                return key == null ? null : key.GetSubKeyNames();
            }
        }
    }
}
