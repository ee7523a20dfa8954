namespace BelbeTia.Properties
{
    /// <summary>
    /// The program's application settings; their values stand in the configuration file (App.config).
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Security")]
        public string AppName
        {
            get { return ((string)(this["AppName"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public string AppVersion
        {
            get { return ((string)(this["AppVersion"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HudsonBuildID
        {
            get { return ((string)(this["HudsonBuildID"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HudsonBuildNumber
        {
            get { return ((string)(this["HudsonBuildNumber"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HudsonSVNRevision
        {
            get { return ((string)(this["HudsonSVNRevision"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OverrideAffiliate
        {
            get { return ((string)(this["OverrideAffiliate"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8089/api")]
        public string ApiUrl
        {
            get { return ((string)(this["ApiUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8089/UpdateInfo.xml")]
        public string UpdateUrl
        {
            get { return ((string)(this["UpdateUrl"])); }
        }
    }
}
