using MalwareTerminator.Utils;

namespace MalwareTerminator.Entities.Firefox
{
    /// <summary>
    /// A Firefox homepage, hpr_ff value or new tab URL of the definition.
    /// </summary>
    public class FirefoxHomepage : UnwantedStuff
    {
        /// <summary>
        /// Sets the homepage back to Firefox's own and drops the hpr_ff and new tab settings.
        /// </summary>
        public override void Remove()
        {
            HomepageHelper.ResetFirefoxHomepage();
        }
    }
}
