using System;
using System.IO;
using IWshRuntimeLibrary;

namespace AbAdminService.AdminCommands
{
    /// <summary>
    /// Removes the arguments from a shortcut (.lnk), leaving its target as it is.
    /// </summary>
    [Serializable]
    public class SanitizeShortcut : AdminCommand
    {
        private readonly string _path;

        public SanitizeShortcut(FileInfo shortcutFile)
        {
            _path = shortcutFile.FullName;
        }

        public override object Execute()
        {
            var shortcut = (WshShortcut)new WshShell().CreateShortcut(_path);
            shortcut.Arguments = String.Empty;
            shortcut.Save();
            return null;
        }
    }
}
