using System.Collections.Generic;
using System.Xml.Serialization;

namespace MalwareTerminator.Entities
{
    /// <summary>
    /// One unwanted program as the definitions file describes it: the traces by which the scanners
    /// find it. A list the file does not give is null.
    /// </summary>
    [XmlType("Definition")]
    public class CrapDefinition
    {
        public string Name { get; set; }

        /// <summary>
        /// Parts of the homepage, new tab or shortcut argument URLs it sets.
        /// </summary>
        public List<string> HomepageUrls { get; set; }

        /// <summary>
        /// Firefox extension IDs (the .xpi or folder names in the profiles' extensions folders).
        /// </summary>
        public List<string> FirefoxPluginId { get; set; }

        /// <summary>
        /// Display names of its IE search scopes and Firefox search plugins.
        /// </summary>
        public List<string> SearchProviderName { get; set; }

        /// <summary>
        /// CLSIDs of its IE extensions, helper objects and toolbars.
        /// </summary>
        public List<string> IEPluginId { get; set; }

        public List<string> ServicesToKill { get; set; }

        /// <summary>
        /// Process names without ".exe".
        /// </summary>
        public List<string> ProcessesToKill { get; set; }

        /// <summary>
        /// DLL names or paths listed under AppCertDlls.
        /// </summary>
        public List<string> DllToUnregister { get; set; }

        /// <summary>
        /// Full key paths.
        /// </summary>
        public List<string> RegKeyList { get; set; }

        /// <summary>
        /// Full key paths followed by a backslash and the value name.
        /// </summary>
        public List<string> RegValueList { get; set; }

        /// <summary>
        /// Value names in the Run and RunOnce keys.
        /// </summary>
        public List<string> RunRunOnceKeys { get; set; }

        /// <summary>
        /// Display names of its uninstaller entries; their install folders become AppPath.
        /// </summary>
        public List<string> UninstallerAppName { get; set; }

        /// <summary>
        /// Files and folders, with variables such as {AppData} or {AppPath}.
        /// </summary>
        public List<string> FileList { get; set; }

        public List<string> AppPathList { get; set; }

        public string AppPath { get; set; }
    }
}
