using System;
using System.Management;

namespace BelbeTia.Tools
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// The user this process runs as, with or without its domain.
        /// </summary>
        public static string GetUserName(bool withDomain)
        {
            return withDomain ? Environment.UserDomainName + @"\" + Environment.UserName : Environment.UserName;
        }

        /// <summary>
        /// The user logged in at the console, who differs from GetUserName when the program runs elevated as
        /// another user; GetUserName where the system does not tell.
        /// </summary>
        public static string GetLoggedInUserName(bool withDomain)
        {
            try
            {
                foreach (ManagementBaseObject system in new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem").Get())
                {
                    var name = system["UserName"] as string;
                    if (!string.IsNullOrEmpty(name))
                        return withDomain ? name : name.Substring(name.IndexOf('\\') + 1);
                }
            }
            catch (Exception)
            {
            }
            return GetUserName(withDomain);
        }
    }
}
