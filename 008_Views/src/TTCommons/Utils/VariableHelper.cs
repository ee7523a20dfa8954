using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace TTCommons.Utils
{
    /// <summary>
    /// Expands the variables definitions use in paths: common folders such as {AppData} and the
    /// install folder {AppPath} of the unwanted program.
    /// </summary>
    public static class VariableHelper
    {
        public const string AppPathVariable = "{AppPath}";

        private static readonly Dictionary<string, Environment.SpecialFolder> Folders =
            new Dictionary<string, Environment.SpecialFolder>
            {
                {"{AllUserDesktop}", Environment.SpecialFolder.CommonDesktopDirectory},
                {"{UserDesktop}", Environment.SpecialFolder.DesktopDirectory},
                {"{AppData}", Environment.SpecialFolder.ApplicationData},
                {"{LocalAppData}", Environment.SpecialFolder.LocalApplicationData},
                {"{CommonAppData}", Environment.SpecialFolder.CommonApplicationData},
                {"{AllUserStartmenu}", Environment.SpecialFolder.CommonStartMenu},
                {"{UserStartmenu}", Environment.SpecialFolder.StartMenu},
                {"{ProgramFiles}", Environment.SpecialFolder.ProgramFiles},
                {"{ProgramFilesX86}", Environment.SpecialFolder.ProgramFilesX86}
            };

        /// <summary>
        /// Null for null text, and for text that needs {AppPath} when no appPath is given. A
        /// folder this system does not have (Mono has no common desktop or start menu) leaves its
        /// variable in place, so the text names nothing that exists.
        /// </summary>
        public static string ReplaceVariables(string text, string appPath = null)
        {
            if (text == null)
            {
                return null;
            }
            if (text.Contains(AppPathVariable))
            {
                if (String.IsNullOrWhiteSpace(appPath))
                {
                    return null;
                }
                text = text.Replace(AppPathVariable, appPath.TrimEnd('\\'));
            }
            foreach (var folder in Folders)
            {
                if (!text.Contains(folder.Key))
                {
                    continue;
                }
                var path = Environment.GetFolderPath(folder.Value);
                if (path.Length > 0)
                {
                    text = text.Replace(folder.Key, path);
                }
            }
            return text;
        }

        /// <summary>
        /// The current user's SID. Mono has none (WindowsIdentity.User throws there): the user
        /// name stands in, which names no key under HKEY_USERS.
        /// </summary>
        public static string UserSid
        {
            get
            {
                try
                {
                    return WindowsIdentity.GetCurrent().User.Value;
                }
                catch (NotImplementedException)
                {
                    return Environment.UserName;
                }
            }
        }
    }
}
