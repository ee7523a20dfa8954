using System;
using Microsoft.Win32;
using System.IO;

namespace WelraLor
{
    /// <summary>
    /// Turns start at logon on or off for one application. The application name is used both as the
    /// registry value name under the Run key and as the scheduled task name, so both paths look up
    /// the same entry.
    /// </summary>
    public class AutostartManager
    {
        private const string RUN_REGKEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// appName must not end with ".exe"
        /// </summary>
        private readonly string _applicationName;
        private readonly string _executionPath;
        private readonly string _parameter;
        private readonly bool ownParameter;

        /// <summary>
        /// appName must not end with ".exe"
        /// </summary>
        public AutostartManager(string appName, string executionPath, string parameter)
        {
            // Marks that the stored path and parameter are written as given, without building
            // "<name>.exe -m" from them.
            ownParameter = true;
            if (appName.EndsWith(".exe"))
            {
                throw new ArgumentException("appName must not end with \".exe\".");
            }
            this._applicationName = appName;
            this._parameter = parameter;
            this._executionPath = executionPath;
        }

        /// <summary>
        /// appName  must not end with ".exe"
        /// </summary>
        public AutostartManager(string appName, string executionPath)
        {
            if (appName.EndsWith(".exe"))
            {
                throw new ArgumentException("appName must not end with \".exe\".");
            }
            this._applicationName = appName;
            // Only the directory is kept. SyncAutostart and SetStartupXP later rebuild the
            // executable as directory + appName + ".exe", so appName must match the executable's
            // file name. For example, "C:\App\Foo.exe" with appName "Foo" becomes "C:\App\Foo.exe"
            // -m.
            this._executionPath = Path.GetDirectoryName(executionPath);
        }

        public bool AutostartEnabled
        {
            get
            {
                // Windows XP uses the machine-wide Run key. Every other version uses a scheduled
                // logon task with the same name.
                if (AlbeLix.WindowsVersionInfo.Version == AlbeLix.WindowsVersion.Windows_XP)
                {
                    return this.AutoStartEnabledXP(this._applicationName);
                }
                else
                {
                    return ScheduleTask.StaticJobIsScheduled(this._applicationName);
                }
            }
        }

        /// <summary>
        /// Brings the system setting in line with the requested state. An existing task is left as
        /// it is and never rewritten, even if its path or parameter differ from the current ones.
        /// </summary>
        public void SyncAutostart(bool autostart)
        {
            try
            {
                if (AlbeLix.WindowsVersionInfo.Version == AlbeLix.WindowsVersion.Windows_XP)
                {
                    this.SetStartupXP(this._applicationName, autostart);
                }
                else
                {
                    // StaticJobIsScheduled returns false on any failure, including missing rights.
                    // In that case a task creation is attempted here.
                    var isScheduled = ScheduleTask.StaticJobIsScheduled(this._applicationName);
                    if (!autostart && isScheduled)
                    {
                        ScheduleTask.RemoveJobFromScheduler(this._applicationName);
                    }
                    if (autostart && !isScheduled)
                    {
                        ScheduleTask autostartTask;
                        if (this.ownParameter)
                        {
                            autostartTask = new ScheduleTask(this._executionPath, this._applicationName, this._parameter);
                        }
                        else
                        {
                            var executable = Path.Combine(this._executionPath, _applicationName + ".exe");
                            autostartTask = new ScheduleTask(executable, this._applicationName, "-m");
                        }
                        // A failed creation throws; only a SecurityException is ignored below.
                        autostartTask.CreateLogonTask();
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                //ignore Application has no permission to change autostart setting
            }

        }

        /// <summary>
        /// enables or disables autostart (only for Windows XP)
        /// </summary>
        /// <param name="AppName">Name of the application</param>
        private void SetStartupXP(string AppName, bool enable)
        {
            // The key is first opened read-only, and only reopened for writing when the value is
            // missing. An existing entry is therefore never overwritten.
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey(RUN_REGKEY);

            //Enable Autostart
            if (enable)
            {
                if (runKey != null && runKey.GetValue(AppName) == null)
                {
                    runKey.Close();

                    runKey = Registry.LocalMachine.OpenSubKey(RUN_REGKEY, true);
                    if (runKey != null)
                    {
                        //set '"[executable path]" -m' as registry entry
                        if (this.ownParameter)
                        {
                            // Here the path is stored as given, quoted, and joined with the parameter
                            // by a single space.
                            runKey.SetValue(AppName, "\"" + this._executionPath + "\" " + this._parameter);
                            runKey.Close();
                        }
                        else
                        {
                            var executable = Path.Combine(this._executionPath, _applicationName + ".exe");
                            runKey.SetValue(AppName, "\"" + executable + "\" -m");
                            runKey.Close();
                        }
                    }
                }
                else
                {
                    runKey?.Close();
                }
            }
            //Disable Autostart
            else
            {
                runKey?.Close();
                runKey = Registry.LocalMachine.OpenSubKey(RUN_REGKEY, true);

                if (runKey != null)
                {
                    // Passing false means a missing value is not an error, so disabling an already
                    // disabled autostart does nothing.
                    runKey.DeleteValue(AppName, false);
                    runKey.Close();
                }
            }
        }

        /// <summary>
        /// checks if autostart is enabled (only for Windows XP)
        /// </summary>
        /// <param name="AppName">Name of the application</param>
        private bool AutoStartEnabledXP(string AppName)
        {
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey(RUN_REGKEY);

            // Only the presence of the value is checked, not whether it points to the current
            // executable.
            var enabled = runKey != null && runKey.GetValue(AppName) != null;
            runKey?.Close();
            return enabled;
        }
    }
}
