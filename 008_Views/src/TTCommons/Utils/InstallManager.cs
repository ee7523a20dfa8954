using System.Diagnostics;

namespace TTCommons.Utils
{
    /// <summary>
    /// Tells whether a browser is installed (it has its App Paths registry entry) and whether it
    /// runs (a process of it exists).
    /// </summary>
    public static class InstallManager
    {
        private static readonly string[] AppPathsKeys =
            {
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\",
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\"
            };

        public static bool IsFirefoxBrowserInstalled()
        {
            return IsBrowserInstalled(BrowserType.Firefox);
        }

        /// <summary>
        /// System and Shortcut are always there.
        /// </summary>
        public static bool IsBrowserInstalled(BrowserType browserType)
        {
            var processName = GetProcessName(browserType);
            if (processName == null)
            {
                return true;
            }
            foreach (var key in AppPathsKeys)
            {
                if (RegistryHelper.ExistRegKey(key + processName + ".exe"))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsBrowserActive(BrowserType browserType)
        {
            var processName = GetProcessName(browserType);
            if (processName == null)
            {
                return false;
            }
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        /// <summary>
        /// The browser's process name without ".exe"; null for System and Shortcut.
        /// </summary>
        public static string GetProcessName(BrowserType browserType)
        {
            switch (browserType)
            {
                case BrowserType.IE:
                    return "iexplore";
                case BrowserType.Firefox:
                    return "firefox";
                case BrowserType.Chrome:
                    return "chrome";
                default:
                    return null;
            }
        }
    }
}
