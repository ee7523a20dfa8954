/*
 * Works out where an application keeps its files. If a marker file sits in the application
 * directory outside both Program Files folders, everything goes next to the executable (portable
 * mode); otherwise it goes to a fixed folder in the user's local or roaming application data,
 * keyed by the app name. Every path getter calls CheckPortable afresh, so creating or deleting the
 * marker changes later results without a restart. Directory results end with a backslash so file
 * names can be appended directly.
 */
namespace AlbeLix.Tools.Application
{
    using System;
    using System.IO;
    using System.Reflection;

    using AlbeLix.Helper;

    /// <summary>
    /// different tools to work with an application (like Local Data and Save Paths)
    /// </summary>
    public class ApplicationTools
    {
        /// <summary>
        /// Gets value indicating the existens of a correct named portable file (garderix.txt)
        /// </summary>
        public static bool IsPortable
        {
            // Not cached: each read checks the file system again.
            get { return CheckPortable(); }
        }

        /// <summary>
        /// Check for the portable file and if it is not located in program files
        /// </summary>
        /// <returns>
        /// a bool indicating the portable usage
        /// </returns>
        private static bool CheckPortable()
        {
            // The Program Files tests are substring checks on the marker's full path, so an
            // install anywhere under either folder, such as C:\Program Files\App\, never counts as
            // portable even when the marker is present.
            var portableFilePath = Path.Combine(GetAppDirectory(), "garderix.txt");
            if (File.Exists(portableFilePath) && 
                !portableFilePath.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) &&
                !portableFilePath.Contains(ProgramFilesx86()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// determines the x86 path
        /// </summary>
        /// <returns>the path to program files x86</returns>
        private static string ProgramFilesx86()
        {
            // An 8-byte IntPtr means a 64-bit process, and a set PROCESSOR_ARCHITEW6432 means a
            // 32-bit process on 64-bit Windows; in both cases the x86 folder is in
            // ProgramFiles(x86). On 32-bit Windows the plain ProgramFiles folder is the only one.
            if ((8 == IntPtr.Size) || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// determine the local appdata path
        /// </summary>
        /// <param name="appName">the app name</param>
        /// <returns>the local appdata path</returns>
        /// <exception cref="Exception">
        /// may throw an exception if the app name is not set
        /// </exception>
        public static string GetLocalAppDataPath(string appName)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            // A missing appName throws only outside the designer; in design mode the path is built
            // with an empty name and ends in a doubled backslash.
            if (!ProcessHelper.IsInDesignMode && string.IsNullOrEmpty(appName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }
            #pragma warning restore CS0618 // Type or member is obsolete

            // Portable storage ignores appName, so applications sharing one directory also share
            // this folder.
            if (CheckPortable())
            {
                // {0} = Path to Portable EXE
                return string.Format(@"{0}\BelbeTia\", GetAppDirectory());
            }

            // Example: appName "Foo" gives the local application data folder, then the fixed
            // folder, then "Foo\".
            return string.Format(
                @"{0}\Abelssoft\{1}\", 
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                appName);
        }

        /// <summary>
        /// determine the appdata roaming path
        /// </summary>
        /// <param name="appName">the app name</param>
        /// <returns>the appdata path</returns>
        /// <exception cref="Exception">
        /// may throw an exception if the app name is not set
        /// </exception>
        public static string GetAppDataPath(string appName)
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            if (!ProcessHelper.IsInDesignMode && string.IsNullOrEmpty(appName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }
            #pragma warning restore CS0618 // Type or member is obsolete

            // Portable roaming data goes to an AppData folder beside the executable, separate from
            // the folder used for local data in portable mode.
            if (CheckPortable())
            {
                // {0} = Path to Portable EXE
                return string.Format(@"{0}\AppData\", GetAppDirectory());
            }

            return string.Format(
                @"{0}\Abelssoft\{1}\", 
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                appName);
        }

        /// <summary>
        /// determine the local appdata lang path
        /// </summary>
        /// <param name="appName">the app name</param>
        /// <returns>the local appdata lang path</returns>
        public static string GetLocalAppDataLangPath(string appName)
        {
            // Relies on the trailing backslash from GetLocalAppDataPath, so for "Foo" the result
            // ends in "Foo\lang\".
            return GetLocalAppDataPath(appName) + @"lang\";
        }

        /// <summary>
        /// determine the log file path
        /// </summary>
        /// <param name="appName">the app name</param>
        /// <returns>the log file path</returns>
        public static string GetLogFilePath(string appName)
        {
            // Unlike the other getters, this one never throws for an empty appName; in both modes
            // the log file sits in the folder that GetAppDataPath returns.
            if (CheckPortable())
            {
                // {0} = Path to Portable EXE
                return string.Format(@"{0}\AppData\logfile.log", GetAppDirectory());
            }

            return
                string.Format(
                    @"{0}\Abelssoft\{1}\logfile.log", 
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    appName);
        }

        /// <summary>
        /// determine the application directory 
        /// </summary>
        /// <returns>the currently running application directory</returns>
        public static string GetAppDirectory()
        {
            var assembly = Assembly.GetEntryAssembly();
            // With no entry assembly, for example when the code is loaded by a host that is not a
            // managed executable, the AppDomain's base directory is used instead.
            if (assembly == null)
            {
                // unittest?!
                return AppDomain.CurrentDomain.BaseDirectory;
            }

            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
