using AbFlexTrans;
using AlbeLix.Enums;
using ZenviRio;

namespace AbBugReporter
{
    /// <summary>
    /// Keeps what a bug report is sent with: the program, its version and licence, the language and the settings.
    /// </summary>
    public class BugReportManager
    {
        public BugReportManager(string appName, float version, LicenseTypeEnum licenseType, LanguageInfo language, SettingsKeeper keeper, bool sendAutomatically, bool showDialog)
        {
            AppName = appName;
            Version = version;
            LicenseType = licenseType;
            Language = language;
            Keeper = keeper;
            SendAutomatically = sendAutomatically;
            ShowDialog = showDialog;
        }

        public string AppName { get; private set; }
        public float Version { get; private set; }
        public LicenseTypeEnum LicenseType { get; private set; }
        public LanguageInfo Language { get; private set; }
        public SettingsKeeper Keeper { get; private set; }
        public bool SendAutomatically { get; private set; }
        public bool ShowDialog { get; private set; }
    }
}
