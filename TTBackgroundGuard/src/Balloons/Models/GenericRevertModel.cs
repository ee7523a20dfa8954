/*
 * Base view model for tray balloons that offer to revert a changed browser or system setting. The
 * constructor wires CloseCommand to close the balloon through the tray manager singleton and turns
 * the browser type into a display name. Subclasses add the changed value and their own ignore key.
 * RevertCommand starts unset and must be assigned by whoever shows the balloon.
 */
using System;
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using MalwareTerminator;

namespace TTBackgroundGuard.Balloons.Models
{
    public abstract class GenericRevertModel : BalloonModel
    {
        #region [Constructor]

        protected GenericRevertModel(TTCommons.BrowserType browserType)
        {
            CloseCommand = new DelegateCommand((o) => TrayManager.Singleton.CloseBalloon());
            BrowserName = GetBrowserName(browserType);
        }

        #endregion [Constructor]

        #region [Public Properties]

        public string BrowserName { get; private set; }

        public Delegate RevertCommand { get; set; }

        #endregion [Public Properties]

        #region [Private Methods]
        private string GetBrowserName(TTCommons.BrowserType browserType)
        {
            switch (browserType)
            {
                case TTCommons.BrowserType.IE:
                    return "Internet Explorer";
                case TTCommons.BrowserType.Firefox:
                    return "Firefox";
                case TTCommons.BrowserType.Chrome:
                    return "Chrome";
                case TTCommons.BrowserType.System:
                    return "System";
                // Unlisted browser types fall through here, which leaves BrowserName null.
                default:
                    return null;
            }
        }

        #endregion [Private Methods]
    }
}
