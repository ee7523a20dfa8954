/*
 * Balloon model reporting a changed homepage for one browser, keeping the new address for display.
 */
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using MalwareTerminator;
using System.Windows;
using TTCommons;

namespace TTBackgroundGuard.Balloons.Models
{
    public class HomepageChangedModel : GenericRevertModel
    {
        #region [Constructors]

        public HomepageChangedModel(BrowserType browserType, string homepage)
            : base(browserType)
        {
            Homepage = homepage;
            // One key per browser type, so ignoring the IE warning (key "TTBG.HomepageChanged.IE")
            // does not silence Firefox.
            base.UniqueIgnoreKey = "TTBG.HomepageChanged." + browserType.ToString();
        }

        /// <summary>
        /// Supplies fixed sample values so the model can be built without arguments.
        /// </summary>
        public HomepageChangedModel()
            : this(BrowserType.IE,"http://www.test.net")
        {
        }

        #endregion [Constructors]

        #region [Public Properties]

        public string Homepage { get; private set; }

        #endregion [Public Properties]
    }
}
