/*
 * Balloon model reporting a search provider newly added to a browser, keeping the provider's name.
 */
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using MalwareTerminator;
using System.Windows;
using TTCommons;

namespace TTBackgroundGuard.Balloons.Models
{
    public class SearchProviderAddedModel : GenericRevertModel
    {
        #region [Constructors]

        public SearchProviderAddedModel(BrowserType browserType, string providerName)
            : base(browserType)
        {
            SeachProviderName = providerName;
            // The key depends only on the browser type, so every provider added to the same
            // browser shares one ignore setting.
            base.UniqueIgnoreKey = "TTBG.SearchProvider." + browserType.ToString();
        }

        /// <summary>
        /// Builds the model with fixed sample values and no arguments.
        /// </summary>
        public SearchProviderAddedModel()
            : this(BrowserType.IE, "TestProvider")
        {
        }

        #endregion [Constructors]

        #region [Public Properties]

        public string SeachProviderName { get; private set; }

        #endregion [Public Properties]
    }
}
