using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using TTCommons.Utils;

namespace MalwareTerminator.Utils
{
    /// <summary>
    /// Reads and sets the browsers' homepages: Internet Explorer's in the registry, Firefox's in
    /// the profiles' prefs.js, Chrome's in the Default profile's Preferences. The getters give ""
    /// where nothing is set.
    /// </summary>
    public static class HomepageHelper
    {
        private const string IeMainKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main";
        private const string IeHomepageValue = "Start Page";
        private const string FirefoxHomepagePref = "browser.startup.homepage";
        private const string FirefoxNewTabPref = "browser.newtab.url";
        private const string FirefoxHprFf = "hpr_ff";
        private const string FirefoxDefaultHomepage = "about:home";

        /// <summary>
        /// A line user_pref("name", value); with the name and the value as written.
        /// </summary>
        private static readonly Regex PrefLine = new Regex(@"^\s*user_pref\(\s*""((?:[^""\\]|\\.)*)""\s*,\s*(.*)\);\s*$");

        public static string GetIeHomepage()
        {
            using (var key = RegistryHelper.OpenRegKey(IeMainKey, false))
            {
                return (key == null ? null : key.GetValue(IeHomepageValue) as string) ?? String.Empty;
            }
        }

        public static void SetIeHomepage(string url)
        {
            using (var key = RegistryHelper.CreateRegKey(IeMainKey))
            {
                key.SetValue(IeHomepageValue, url);
            }
        }

        public static string GetFirefoxHomepage()
        {
            return GetFirefoxPref(name => name == FirefoxHomepagePref);
        }

        public static void SetFirefoxHomepage(string url)
        {
            SetFirefoxPref(name => name == FirefoxHomepagePref, FirefoxHomepagePref, url);
        }

        /// <summary>
        /// The value of the first pref of the hpr_ff extension.
        /// </summary>
        public static string GetFirefoxExtenstionhpr_ff()
        {
            return GetFirefoxPref(name => name.Contains(FirefoxHprFf));
        }

        public static string GetFirefoxNewTabUrl()
        {
            return GetFirefoxPref(name => name == FirefoxNewTabPref);
        }

        /// <summary>
        /// Sets the homepage back to Firefox's own and drops the hpr_ff and new tab prefs.
        /// </summary>
        public static void ResetFirefoxHomepage()
        {
            SetFirefoxHomepage(FirefoxDefaultHomepage);
            SetFirefoxPref(name => name.Contains(FirefoxHprFf) || name == FirefoxNewTabPref, null, null);
        }

        public static string GetChromeHomePage()
        {
            var preferences = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Google", "Chrome", "User Data", "Default", "Preferences");
            if (!File.Exists(preferences))
            {
                return String.Empty;
            }
            var json = new JavaScriptSerializer {MaxJsonLength = Int32.MaxValue}.DeserializeObject(File.ReadAllText(preferences)) as Dictionary<string, object>;
            object homepage;
            return json != null && json.TryGetValue("homepage", out homepage) ? homepage as string ?? String.Empty : String.Empty;
        }

        private static IEnumerable<string> GetFirefoxPrefsFiles()
        {
            var profiles = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles"));
            if (!profiles.Exists)
            {
                return new string[0];
            }
            return profiles.GetDirectories().Select(d => Path.Combine(d.FullName, "prefs.js")).Where(File.Exists);
        }

        /// <summary>
        /// The value of the first pref whose name matches, from the first profile that has one;
        /// a string value without its quotes.
        /// </summary>
        private static string GetFirefoxPref(Func<string, bool> nameMatches)
        {
            foreach (var prefsFile in GetFirefoxPrefsFiles())
            {
                foreach (var line in File.ReadAllLines(prefsFile))
                {
                    var match = PrefLine.Match(line);
                    if (match.Success && nameMatches(match.Groups[1].Value))
                    {
                        var value = match.Groups[2].Value.Trim();
                        return value.StartsWith("\"") && value.EndsWith("\"") && value.Length > 1
                            ? Regex.Unescape(value.Substring(1, value.Length - 2))
                            : value;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// In every profile, replaces the prefs whose names match by name = value (a string);
        /// where there is none, adds it. A null value removes the matching prefs.
        /// </summary>
        private static void SetFirefoxPref(Func<string, bool> nameMatches, string name, string value)
        {
            var newLine = value == null ? null : "user_pref(\"" + name + "\", \"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");";
            foreach (var prefsFile in GetFirefoxPrefsFiles().ToList())
            {
                var lines = new List<string>();
                var replaced = false;
                foreach (var line in File.ReadAllLines(prefsFile))
                {
                    var match = PrefLine.Match(line);
                    if (!match.Success || !nameMatches(match.Groups[1].Value))
                    {
                        lines.Add(line);
                    }
                    else if (newLine != null && !replaced)
                    {
                        lines.Add(newLine);
                        replaced = true;
                    }
                }
                if (newLine != null && !replaced)
                {
                    lines.Add(newLine);
                }
                File.WriteAllLines(prefsFile, lines);
            }
        }
    }
}
