using System;
using System.Diagnostics;

namespace TTCommons.Utils
{
    public static class BrowserManager
    {
        /// <summary>
        /// Asks every process of the browser to close its windows, and ends those still running
        /// after five seconds.
        /// </summary>
        public static void CloseBrowser(BrowserType browserType)
        {
            var processName = InstallManager.GetProcessName(browserType);
            if (processName == null)
            {
                return;
            }
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.CloseMainWindow();
                    if (!process.WaitForExit(5000))
                    {
                        process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process has already ended.
                }
                process.Dispose();
            }
        }
    }
}
