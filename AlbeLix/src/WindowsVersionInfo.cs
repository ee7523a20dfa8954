/*
 * Gathers Windows version details once, in the static constructor, before any of the public fields
 * are read. It queries WMI's Win32_OperatingSystem for the caption, version, OS type and extra
 * descriptions. The version string is parsed into major and minor numbers, and these pick a
 * WindowsVersion value. VersionString is then built from the caption plus bitness and optional
 * suffixes. Any failure on the way resets all three fields to their unknown values. Bitness is
 * probed separately through a kernel32 call that succeeds only where a WOW64 system directory
 * exists.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace AlbeLix
{
    public static class WindowsVersionInfo
    {
        /// <summary>
        /// Starts empty and is replaced by the WMI caption, then extended with the suffixes
        /// appended further down.
        /// </summary>
        public static string VersionString = "";
        public static WindowsVersion Version = WindowsVersion.unknownVersion;
        /// <summary>
        /// Formatted as "major.minor", for example "6.1"; it is set to the empty string when
        /// detection fails.
        /// </summary>
        public static string MajorMinorVersion;

        static WindowsVersionInfo()
        {

            string otherTypeDescription = string.Empty;
            string myVersion = string.Empty;
            string csdversion = null;
            ushort osType = 0;

            try
            {
                using (ManagementObjectSearcher os = new ManagementObjectSearcher("SELECT Caption, CSDVersion, OSType, OtherTypeDescription, Version FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection results = os.Get())
                foreach (ManagementBaseObject wmi in results)
                {
                    otherTypeDescription = wmi["OtherTypeDescription"] != null ? wmi["OtherTypeDescription"].ToString() : null;
                    myVersion = wmi["Version"].ToString();
                    csdversion = wmi["CSDVersion"] != null ? wmi["CSDVersion"].ToString() : null;
                    osType = ushort.Parse(wmi["OSType"].ToString());
                    VersionString = wmi["Caption"].ToString();
                }
                // For a version such as "6.1.7601" this gives major 6 and minor 1, so
                // MajorMinorVersion becomes "6.1" and the switch below selects Win7. A string with
                // fewer than three dot-separated parts throws, which falls into the catch.
                string[] myVersionArray = myVersion.Split('.');
                int majorVersion = int.Parse(myVersionArray[0]);
                int minorVersion = int.Parse(myVersionArray[1]);
                int bugFixVersion = int.Parse(myVersionArray[2]);

                MajorMinorVersion = majorVersion.ToString() + "." + minorVersion.ToString();
                // Only OSType values 17 and 18 are mapped. Within those, a major/minor pair that
                // has no case leaves Version at unknownVersion but keeps the caption text.
                switch (osType)
                {
                    case 17:
                        switch (minorVersion)
                        {
                            case 10:
                                Version = WindowsVersion.Win98;
                                break;
                            case 90:
                                Version = WindowsVersion.WinME;
                                break;
                        }
                        break;
                    case 18:
                        switch (majorVersion)
                        {
                            case 4:
                                Version = WindowsVersion.WinNT;
                                break;
                            case 5:
                                switch (minorVersion)
                                {
                                    case 0:
                                        Version = WindowsVersion.Win2000;
                                        break;
                                    case 1:
                                        Version = WindowsVersion.WinXP;
                                        break;
                                    case 2:
                                        Version = WindowsVersion.WinServer2003;
                                        break;
                                }
                                break;
                            case 6:
                                switch (minorVersion)
                                {
                                    case 0:
                                        Version = WindowsVersion.WinVista;
                                        break;
                                    case 1:
                                        Version = WindowsVersion.Win7;
                                        break;
                                    case 2:
                                        Version = WindowsVersion.Win8;
                                        break;
                                    case 3:
                                        Version = WindowsVersion.Win81;
                                        break;

                                }
                                break;
                            case 10:
                                if (minorVersion == 0)
                                    Version = WindowsVersion.Win10;

                                break;
                        }
                        break;
                    default:
                        // This replaces the caption, yet the bitness and any revision or CSD
                        // suffixes are still appended afterwards.
                        VersionString = "Unknown Windows-Version";
                        break;
                }

                // For example "Microsoft Windows 7 Professional" becomes "Microsoft Windows 7
                // Professional, x64bit", followed by ", Service Pack 1" when CSDVersion holds that
                // text.
                VersionString = VersionString + ", " + Bitness().ToString();

                if (!String.IsNullOrEmpty(otherTypeDescription))
                {
                    VersionString = VersionString + ", Revision " + otherTypeDescription;
                }

                if (!String.IsNullOrEmpty(csdversion))
                {
                    VersionString = VersionString + ", " + csdversion;
                }

                if (VersionString == "")
                {
                    VersionString = "Unknown Windows-Version";
                }
            }
            catch (Exception)
            {
                // Any exception, such as a WMI failure, a null Caption or Version, or a parse
                // error, lands here and overwrites whatever was partly set.
                Version = WindowsVersion.unknownVersion;
                MajorMinorVersion = "";
                VersionString = "Unknown Windows-Version";
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemWow64Directory(StringBuilder lpBuffer, uint uSize);

        /// <summary>
        /// GetSystemWow64Directory returns the length of the path it wrote, or zero on failure. A
        /// nonzero result therefore means a WOW64 directory exists, which is taken as a 64-bit OS.
        /// The 260-character buffer is only there to receive the path.
        /// </summary>
        internal static WindowsVersionBitness Bitness()
        {
            if (GetSystemWow64Directory(new StringBuilder(260), 260) > 0)
                return WindowsVersionBitness.x64bit;
            return WindowsVersionBitness.x32bit;
        }

        /// <summary>
        /// Uses the same WOW64-directory test as Bitness, returning it as a bool.
        /// </summary>
        public static bool is64bit()
        {
            if (GetSystemWow64Directory(new StringBuilder(260), 260) > 0)
                return true;
            return false;
        }
    }
}
