using System;
using System.IO;
using BelbeTia;
using MalwareTerminator.Entities;
using MalwareTerminator.Entities.Firefox;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using TTCommons.Utils;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// Checks for the existence of malware within the Mozilla Firefox browser.
    /// </summary>
    class FirefoxScanner : CrapScanner
    {
        private String _url;
        private String _hprFf;
        private String _newTabUrl;

        /// <summary>
        /// Does nothing unless Firefox is installed. The three URLs are read once and shared by all
        /// definitions.
        /// </summary>
        protected override void ScanAction()
        {
            if (!InstallManager.IsFirefoxBrowserInstalled())
            {
                return;
            }
            _url = HomepageHelper.GetFirefoxHomepage();
            _hprFf = HomepageHelper.GetFirefoxExtenstionhpr_ff();
            _newTabUrl = HomepageHelper.GetFirefoxNewTabUrl();
            foreach (var def in DefinitionSource.Definitions)
            {
                FindHomepageUrls(def);
                // Each profile folder and the 32-bit install's browser folder are searched again
                // for every definition.
                var dir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles"));
                if (dir.Exists)
                {
                    foreach (var folder in dir.GetDirectories())
                    {
                        CheckFolder(folder, def);
                    }
                }
                var ffInstallDir = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mozilla Firefox", "browser"));
                if (ffInstallDir.Exists)
                {
                    CheckFolder(ffInstallDir, def);
                }
                FindPluginsByRegistry(def);
            }
        }

        private void FindHomepageUrls(CrapDefinition def)
        {
            if (def.HomepageUrls == null)
            {
                return;
            }
            foreach (var s in def.HomepageUrls)
            {
                // Any of the homepage, the hpr_ff value or the new tab URL containing a definition
                // URL gives a single finding, and the search stops there.
                if (_url.Contains(s) || _hprFf.Contains(s) || _newTabUrl.Contains(s))
                {
                    var ffHomepage = new FirefoxHomepage();
                    CrapSource.Instance.AddUnwantedStuff(def, ffHomepage);
                    return;
                }
            }
        }

        private static void CheckFolder(DirectoryInfo folder, CrapDefinition def)
        {
            //Search for search providers in xml format
            var di2 = folder.GetDirectories("searchplugins");
            if (di2.Length != 0)
            {
                FindSearchProvider(def, di2[0]);
            }

            //Search for extensions in xpi or folder format
            var di3 = folder.GetDirectories("extensions");
            if (di3.Length != 0)
            {
                FindPlugins(def, di3[0]);
            }
        }

        private static void FindPluginsByRegistry(CrapDefinition def)
        {
            if (def.FirefoxPluginId == null)
            {
                return;
            }
            var regPaths = new[]
                {
                    @"HKEY_CURRENT_USER\Software\Mozilla\Firefox\Extensions",
                    @"HKEY_LOCAL_MACHINE\Software\Mozilla\Firefox\Extensions",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Mozilla\Firefox\Extensions"
                };

            foreach (var regPath in regPaths)
            {
                var regKey = RegistryHelper.OpenRegKey(regPath, false);
                if (regKey == null)
                {
                    continue;
                }
                foreach (var id in def.FirefoxPluginId)
                {
                    // An extension registered in the registry shows up as a value named by its ID,
                    // so a missing value means no match.
                    if (regKey.GetValue(id) == null)
                    {
                        continue;
                    }
                    G.log("Found Reg Key: " + regKey.Name + "\\" + id);
                    var ffRegPlugin = new FirefoxRegPlugin(regKey.Name, id);
                    CrapSource.Instance.AddUnwantedStuff(def, ffRegPlugin);
                }
                regKey.Close();
            }
        }

        private static void FindPlugins(CrapDefinition def, DirectoryInfo dir)
        {
            if (def.FirefoxPluginId == null)
            {
                return;
            }
            foreach (var firefoxPluginId in def.FirefoxPluginId)
            {
                if (String.IsNullOrWhiteSpace(firefoxPluginId))
                {
                    continue;
                }
                // The ID is used as a search pattern, so any wildcard characters in it also match
                // other names.
                foreach (var file in dir.GetFiles(firefoxPluginId + ".xpi"))
                {
                    G.log("Found Firefox Plugin .xpi: " + file.FullName);
                    var ffPlugin = new FirefoxXpiPlugin(file.FullName);
                    CrapSource.Instance.AddUnwantedStuff(def, ffPlugin);
                }

                foreach (var subDir in dir.GetDirectories(firefoxPluginId))
                {
                    G.log("Found Firefox Plugin Folder: " + subDir.FullName);
                    var ffPlugin = new FirefoxPluginFolder(subDir.FullName);
                    CrapSource.Instance.AddUnwantedStuff(def, ffPlugin);
                }
            }
        }

        private static void FindSearchProvider(CrapDefinition def, DirectoryInfo dir)
        {
            if (def.SearchProviderName == null)
            {
                return;
            }
            foreach (var s in def.SearchProviderName)
            {
                foreach (var file in dir.GetFiles())
                {
                    // This is a plain text search for the ShortName element, not an XML parse, and
                    // it is exact and case-sensitive. Every file is read once for each provider
                    // name.
                    if (!File.ReadAllText(file.FullName).Contains("ShortName>" + s + "</"))
                    {
                        continue;
                    }
                    G.log("Found Firefox Search Provider \"" + s + '\"');
                    var fSp = new FirefoxSearchProvider {SearchProviderXml = file.FullName};
                    CrapSource.Instance.AddUnwantedStuff(def, fSp);
                }
            }
        }
    }
}
