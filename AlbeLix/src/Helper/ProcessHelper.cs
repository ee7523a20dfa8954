/*
 * Starts a process after a pause by handing a chained command to a hidden cmd.exe. It also
 * identifies the host process by its name, which is lowercased and cached in a static field on
 * first read, to tell the designer and test runners apart from a normal run.
 */
namespace AlbeLix.Helper
{
    using System.Diagnostics;
    using System.Reflection;

    /// <summary>
    /// supports a programmer by process related features (restart etc.)
    /// </summary>
    internal class ProcessHelper
    {
        private static string _processName;

        /// <summary>
        /// start an process with cmd (short pause before start)
        /// </summary>
        /// <param name="path">path to the exe. default is your App.Location</param>
        /// <param name="parameters">start parameters (note that needs to be setup from your restart or start code)</param>
        /// <param name="inSeconds">pause in seconds</param>
        public static void Start(string path = null, string parameters = null, int inSeconds = 2)
        {
            if (path == null)
            {
                // Defaults to the entry assembly's file, so a call with no arguments launches the
                // current application again.
                path = Assembly.GetEntryAssembly().Location;
            }

            if (parameters == null)
            {
                parameters = string.Empty;
            }

            var startInfo = new ProcessStartInfo
            {
                Arguments = "/C ping 127.0.0.1 -n " + inSeconds + " && \"" + path + "\" " + parameters,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };
            // Process.Start does not wait, so the caller can exit while cmd is still pausing; this
            // is what allows the current instance to close before the new one starts.
            Process.Start(startInfo);
        }

        public static string CurrentProcessName
        {
            get
            {
                // Computed once and reused for the life of the process. The name is lowercased and
                // trimmed so the literal comparisons below match, and the Process object is
                // disposed at once because only its name is kept.
                if (_processName == null)
                {
                    var currentProcess = Process.GetCurrentProcess();
                    _processName = currentProcess.ProcessName.ToLower().Trim();
                    currentProcess.Dispose();
                }

                return _processName;
            }
        }

        /// <summary>
        /// check if process is in Visual Studio Designer Mode (to see your Controls)
        /// </summary>
        /// <returns>true or false</returns>
        public static bool IsInDesignMode => CurrentProcessName == "devenv" || CurrentProcessName == "xdesproc";

        /// <summary>
        /// check if process is in Unit Test Mode (Dev should not start App while testing..)
        /// Useful if the Dev wants to test stuff without App management (Large User-Settings or Appointment Rules (~minutes) etc.)
        /// Add Code in App_Startup(...):
        /// if (ProcessHelper.IsInUnitTestMode)
        ///	{
        ///		// unit test mode, don't do anything
        ///		Current.Shutdown();
        ///	}
        /// </summary>
        /// <returns></returns>
        public static bool IsInUnitTestMode
            =>
                CurrentProcessName.Contains("nunit-agent") ||
                CurrentProcessName == "jetbrains.resharper.taskrunner.clr4.msil";
    }
}
