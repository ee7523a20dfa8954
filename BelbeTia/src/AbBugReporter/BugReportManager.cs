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
        private readonly string _appName;
        private readonly float _version;
        private readonly LicenseTypeEnum _licenseType;
        private readonly LanguageInfo _language;
        private readonly SettingsKeeper _keeper;
        private readonly bool _sendAutomatically;
        private readonly bool _showDialog;

        public BugReportManager(string appName, float version, LicenseTypeEnum licenseType, LanguageInfo language, SettingsKeeper keeper, bool sendAutomatically, bool showDialog)
        {
            _appName = appName;
            _version = version;
            _licenseType = licenseType;
            _language = language;
            _keeper = keeper;
            _sendAutomatically = sendAutomatically;
            _showDialog = showDialog;
        }
    }
}
