/*
 * Tests HomepageHelper and VariableHelper against the temporary profile, application data and
 * registry that ScanningEnvironment prepares. Homepages are first read from a blank state, then
 * written and read back through the Internet Explorer value, Firefox prefs.js and the Chrome
 * Preferences file.
 */
using System;
using System.IO;
using MalwareTerminator.Scanner;
using MalwareTerminator.Utils;
using TTCommons.Utils;
using Xunit;

namespace Security.Tests.Scanning
{
    [Collection("Scanning")]
    public class HelperTests
    {
        private readonly ScanningEnvironment _env;

        public HelperTests(ScanningEnvironment env)
        {
            _env = env;
            _env.Fresh();
        }

        [Fact]
        public void HomepagesRoundTripThroughRegistryPrefsAndPreferences()
        {
            // Concatenation treats null as empty, so this passes as long as each getter returns
            // null or an empty string while no browser files exist.
            Assert.Equal("", HomepageHelper.GetFirefoxHomepage() + HomepageHelper.GetFirefoxExtensionHprFf() + HomepageHelper.GetFirefoxNewTabUrl() + HomepageHelper.GetChromeHomePage());

            HomepageHelper.SetIeHomepage("http://ie.example/");
            Assert.Equal("http://ie.example/", HomepageHelper.GetIeHomepage());

            var prefs = _env.WriteFile(Path.Combine(_env.AppData, "Mozilla", "Firefox", "Profiles", "a.default", "prefs.js"),
                "user_pref(\"browser.startup.homepage\", \"http://old.example/\");\n" +
                "user_pref(\"extensions.hpr_ff.homepage\", \"http://hpr.example/\");\n" +
                "user_pref(\"browser.newtab.url\", \"http://tab.example/\");\nuser_pref(\"other\", 1);\n");
            Assert.Equal("http://hpr.example/", HomepageHelper.GetFirefoxExtensionHprFf());
            Assert.Equal("http://tab.example/", HomepageHelper.GetFirefoxNewTabUrl());
            // A homepage with quotes must survive the write and the read, and the rewrite must
            // leave the unrelated pref line untouched.
            HomepageHelper.SetFirefoxHomepage("http://new.example/?q=\"a\"");
            Assert.Equal("http://new.example/?q=\"a\"", HomepageHelper.GetFirefoxHomepage());
            Assert.Contains("user_pref(\"other\", 1);", File.ReadAllText(prefs));

            // Only the top-level homepage counts, not the one nested under session.
            _env.WriteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Preferences"),
                "{\"session\": {\"homepage\": \"http://no.example/\"}, \"homepage\": \"http://chrome.example/\"}");
            Assert.Equal("http://chrome.example/", HomepageHelper.GetChromeHomePage());
        }

        [Fact]
        public void VariablesExpandAndAnAppPathIsNeededWhereUsed()
        {
            // {AppPath} yields null without an app path. An app path ending in a backslash joins
            // without a doubled separator, and {AppData} expands to the environment's AppData
            // folder.
            Assert.Null(VariableHelper.ReplaceVariables(@"{AppPath}\x.dll"));
            Assert.Equal(@"C:\Ask\x.dll", VariableHelper.ReplaceVariables(@"{AppPath}\x.dll", @"C:\Ask\"));
            Assert.Equal(_env.AppData + @"\x", VariableHelper.ReplaceVariables(@"{AppData}\x"));
            // Folders Mono lacks ({AllUserDesktop}, {UserStartmenu}) must not break the scanner's list.
            Assert.Equal(8, ShortcutScanner.FolderToScan.Length);
        }
    }
}
