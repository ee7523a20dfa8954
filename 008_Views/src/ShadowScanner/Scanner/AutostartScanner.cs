using System;
using System.Collections.Generic;
using System.IO;
using AbStartup.Interfaces;
using TTCommons.Utils;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// Lists the programs started at logon: the Run values of the current user and of the machine
    /// (both registry views), and the files in the user's and all users' Startup folders.
    /// </summary>
    public class AutostartScanner : CrapScanner
    {
        private static readonly string[] RunKeys =
            {
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run"
            };

        public AutostartScanner()
        {
            List = new List<IAutostartEntry>();
        }

        public List<IAutostartEntry> List { get; private set; }

        protected override void ScanAction()
        {
            var list = new List<IAutostartEntry>();
            foreach (var runKey in RunKeys)
            {
                using (var key = RegistryHelper.OpenRegKey(runKey, false))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    foreach (var valueName in key.GetValueNames())
                    {
                        list.Add(new AutostartEntry {Name = valueName, RegistryKeyPath = runKey});
                    }
                }
            }
            var folders = new[]
                {
                    GetStartupFolder(Environment.SpecialFolder.Startup, Environment.SpecialFolder.ApplicationData),
                    GetStartupFolder(Environment.SpecialFolder.CommonStartup, Environment.SpecialFolder.CommonApplicationData)
                };
            foreach (var folder in folders)
            {
                if (!Directory.Exists(folder))
                {
                    continue;
                }
                foreach (var file in new DirectoryInfo(folder).GetFiles())
                {
                    if (!file.Name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(new AutostartEntry {Name = file.Name, FilePath = file.FullName});
                    }
                }
            }
            List = list;
        }

        /// <summary>
        /// Where the system does not name the Startup folder (Mono), it is taken at its Windows
        /// place below the application data folder.
        /// </summary>
        private static string GetStartupFolder(Environment.SpecialFolder startup, Environment.SpecialFolder appData)
        {
            var folder = Environment.GetFolderPath(startup);
            return folder.Length > 0
                ? folder
                : Path.Combine(Environment.GetFolderPath(appData), "Microsoft", "Windows", "Start Menu", "Programs", "Startup");
        }
    }
}
