using BelbeTia.Properties;

namespace BelbeTia
{
    /// <summary>
    /// The short name the other parts use for SettingsHub.
    /// </summary>
    public class G : SettingsHub
    {
        public static Settings S
        {
            get { return AppSettings; }
        }
    }
}
