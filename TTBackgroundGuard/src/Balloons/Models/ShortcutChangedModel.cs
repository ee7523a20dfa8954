/*
 * Balloon model reporting a changed shortcut, holding the shortcut's bare name and its arguments.
 * Unlike its sibling models it sets no UniqueIgnoreKey.
 */
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using MalwareTerminator;
using System.IO;
using TTCommons;
using System.Windows;

namespace TTBackgroundGuard.Balloons.Models
{
    public class ShortcutChangedModel : GenericRevertModel
    {
        #region [Constructors]

        public ShortcutChangedModel()
            : this(BrowserType.System, "File", "Test-Arguments")
        {
        }

        public ShortcutChangedModel(BrowserType browserType, string file, string arguments)
            : base(browserType)
        {
            Arguments = arguments;
            // Strips the directory and extension, so "C:\Desktop\Chrome.lnk" becomes "Chrome".
            FileName = Path.GetFileNameWithoutExtension(file);
        }

        #endregion [Constructors]

        #region [Public Properties]

        public string FileName { get; private set; }

        public string Arguments { get; private set; }

        #endregion [Public Properties]
    }
}
