/*
 * Exercises SettingsHub and LanguageFactory against a settings store and language files that all
 * live in a fresh temp folder. The constructor redirects XDG_DATA_HOME there, writes an English
 * and a German file, points SettingsHub.AbFlexTrans at the folder and clears the cached keeper and
 * language, so every test begins as a first start. Dispose puts each static SettingsHub value, the
 * variable and both thread cultures back. Strings supplies per-property German and default texts
 * that the fill, lookup and rebuild tests compare with the file entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using AbFlexTrans;
using AlbeLix.Enums;
using BelbeTia;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using Flex = AbFlexTrans.AbFlexTrans;

namespace LanguageClasses
{
    /// <summary>
    /// A language class as the parts write them (LocalizeVMFields wants a namespace without dots): [German] and [DefaultValue] texts per property.
    /// </summary>
    public class Strings
    {
        /// <summary>
        /// FillInstance is given this prefix. de.lang stores Farewell as Prefix plus the property
        /// name, while en.lang uses the bare name, and both forms are expected to be found.
        /// </summary>
        public const string Prefix = "AbCore.Test.";

        /// <summary>
        /// Greeting has no entry in either file, so it shows the attribute texts: Hallo under
        /// German and Hello under English. The French rebuild test shows that DefaultValue also
        /// serves other languages.
        /// </summary>
        [German("Hallo")]
        [DefaultValue("Hello")]
        public string Greeting { get; set; }

        [German("Tschüss")]
        [DefaultValue("Bye")]
        public string Farewell { get; set; }

        /// <summary>
        /// Lets the rebuild test see both outcomes: a full rebuild writes Fest from the attribute,
        /// while the preserving rebuild keeps a translation already in the file.
        /// </summary>
        [German("Fest")]
        [DefaultValue("Fixed")]
        public string TitleImmutable { get; set; }
    }

    public class ViewModel : INotifyPropertyChanged
    {
        public string Caption { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

}

namespace Security.Tests.BelbeTia
{
    using LanguageClasses;

    /// <summary>
    /// Runs SettingsHub over a settings store and languages of its own in a temp folder.
    /// </summary>
    public class SettingsHubTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test its own folder.
        /// The trailing slash lets file names be appended by plain concatenation.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SettingsHubTests-" + Guid.NewGuid()) + "/";
        private readonly string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly LanguageInfo en, de;

        public SettingsHubTests()
        {
            Directory.CreateDirectory(dir + "data");
            // On Unix, .NET resolves the local application data folder from XDG_DATA_HOME, so
            // anything resolved through that folder lands under the temp folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir + "data");
            en = Write("en.lang", "English [en]", "Farewell", "Goodbye");
            de = Write("de.lang", "German [de]", "AbCore.Test.Farewell", "Auf Wiedersehen");
            // GetLanguage later finds en.lang and de.lang here by their LanguageName.
            SettingsHub.AbFlexTrans = new Flex(dir);
            // Assigning null drops the cached store. The first test shows that the next read of
            // Keeper builds a new one, which here counts as a first start.
            SettingsHub.Keeper = null;
            SetLanguage(null);
        }

        /// <summary>
        /// SettingsHub keeps its state in statics, so everything a test may change is reset before
        /// the folder is deleted. _affiliate is cleared by reflection because Affiliate keeps its
        /// first computed value.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            SettingsHub.Keeper = null;
            SettingsHub.AbFlexTrans = null;
            SetLanguage(null);
            SettingsHub.LicenseType = LicenseTypeEnum.LITE;
            typeof(SettingsHub).GetField("_affiliate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a one-entry language file and returns it loaded back, so the test works with what
        /// a reader of the file actually gets.
        /// </summary>
        private LanguageInfo Write(string file, string name, string key, string value)
        {
            var li = new LanguageInfo { LanguageName = name, Version = 1, Program = "Security", TranslatedForProgramVersion = "1.0" };
            li.Entries[key] = value;
            Flex.WriteToFile(li, dir + file);
            return Flex.LoadFromFile(dir + file);
        }

        /// <summary>
        /// Sets the private static field directly, so the Language setter never runs: no event
        /// fires and nothing is stored.
        /// </summary>
        private static void SetLanguage(LanguageInfo language)
        {
            typeof(SettingsHub).GetField("s_language", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, language);
        }

        [Fact]
        public void FirstStartWritesVersionLicenceAndInstallDateAndChangesRaiseTheirEventOnce()
        {
            var versionEvents = new List<SettingsHub.StringChangeEventArgs>();
            var licenceEvents = new List<SettingsHub.StringChangeEventArgs>();
            EventHandler onVersion = (s, e) => versionEvents.Add((SettingsHub.StringChangeEventArgs)e);
            EventHandler onLicence = (s, e) => licenceEvents.Add((SettingsHub.StringChangeEventArgs)e);
            SettingsHub.OnNewerVersionNumberInstalledWhenInitializing += onVersion;
            SettingsHub.OnDifferentLicenseTypeInstalledWhenInitializing += onLicence;
            try
            {
                // The first read of Keeper writes version 1.0 and licence LITE and, being a first
                // start, raises neither event.
                var keeper = SettingsHub.Keeper;
                Assert.Equal("1.0", keeper.GetValue("SettingKey_latestInitializedVersion", ""));
                Assert.Equal("LITE", keeper.GetValue("SettingKey_latestInitializedLicense", ""));
                var installed = SettingsHub.FirstInstallDateTime;
                Assert.Equal(installed.ToString(CultureInfo.InvariantCulture), SettingsHub.FirstInstallDateTime.ToString(CultureInfo.InvariantCulture));
                Assert.Empty(versionEvents);
                Assert.Empty(licenceEvents);

                // Simulates an older install with stored version 0.9 and a licence type that now
                // differs from the stored LITE; the next keeper that is built sees both
                // differences.
                keeper.SetEntry("SettingKey_latestInitializedVersion", "0.9");
                SettingsHub.LicenseType = LicenseTypeEnum.PRO;
                SettingsHub.Keeper = null;
                Assert.NotSame(keeper, SettingsHub.Keeper);
                // A second rebuild finds the store already updated, so the Single assertions show
                // that each event fired only once: 0.9 to 1.0 and LITE to PRO.
                SettingsHub.Keeper = null;
                Assert.NotNull(SettingsHub.Keeper);

                Assert.Equal("0.9", Assert.Single(versionEvents).Before);
                Assert.Equal("1.0", versionEvents[0].After);
                Assert.Equal("LITE", Assert.Single(licenceEvents).Before);
                Assert.Equal("PRO", licenceEvents[0].After);
            }
            finally
            {
                SettingsHub.OnNewerVersionNumberInstalledWhenInitializing -= onVersion;
                SettingsHub.OnDifferentLicenseTypeInstalledWhenInitializing -= onLicence;
            }
        }

        [Fact]
        public void LogWritesTheLogFileAndKeepsTheLastFifty()
        {
            // Sixty-one messages are logged, the bare marker and then marker0 to marker59. The
            // history is expected to hold fifty, ending with marker59 at index 49, while the file
            // still has the first message.
            var marker = Guid.NewGuid().ToString();
            G.log(marker);
            for (int i = 0; i < 60; i++)
                G.log(marker + i);
            Assert.Equal(50, SettingsHub.LogHistory.Count);
            Assert.EndsWith(marker + 59, SettingsHub.LogHistory.ToArray()[49]);
            // FileShare.ReadWrite lets the read open the log even while it is held open for
            // writing.
            using (var reader = new StreamReader(new FileStream(G.GetLogFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(marker, reader.ReadToEnd());
        }

        [Fact]
        public void AffiliateAndVersions()
        {
            // Affiliate starts as the app name under LITE. Once its cached value is cleared and
            // the licence switched to PRO, it is recomputed with the PRO suffix.
            Assert.Equal("Security", G.S.AppName);
            Assert.Equal("Security", SettingsHub.Affiliate);
            typeof(SettingsHub).GetField("_affiliate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            SettingsHub.LicenseType = LicenseTypeEnum.PRO;
            Assert.Equal("SecurityPRO", SettingsHub.Affiliate);
            Assert.Equal(1.0f, SettingsHub.VersionFloat);
            Assert.Equal("1.0", SettingsHub.VersionInfo);
        }

        [Fact]
        public void LanguageComesFromTheStoreIsSavedByNameAndAnnounced()
        {
            // The stored Language entry is matched against the LanguageName of the files in the
            // temp folder.
            SettingsHub.Keeper.SetEntry("Language", "German [de]");
            Assert.Equal("German [de]", SettingsHub.Language.LanguageName);

            object sender = null;
            EventHandler handler = (s, e) => sender = s;
            G.CurrentLanguageChanged += handler;
            try
            {
                var english = SettingsHub.GetLanguage("English [en]");
                // Setting Language raises CurrentLanguageChanged with the language as sender,
                // stores its name and switches the UI culture to en.
                SettingsHub.Language = english;
                Assert.Same(english, sender);
                Assert.Equal("English [en]", SettingsHub.Keeper.GetValue("Language", ""));
                Assert.Equal("en", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                G.CurrentLanguageChanged -= handler;
            }
        }

        [Fact]
        public void FillInstanceTakesFileEntriesThenAttributesOfTheLanguage()
        {
            var strings = new Strings();
            // English has no Greeting entry, so Hello comes from DefaultValue, and Farewell comes
            // from the bare key. Under German, Greeting takes the German attribute and Farewell
            // the prefixed entry.
            SetLanguage(en);
            LanguageFactory.FillInstance(typeof(Strings), strings, Strings.Prefix);
            Assert.Equal("Hello", strings.Greeting);
            Assert.Equal("Goodbye", strings.Farewell);

            SetLanguage(de);
            LanguageFactory.FillInstance(typeof(Strings), strings, Strings.Prefix);
            Assert.Equal("Hallo", strings.Greeting);
            Assert.Equal("Auf Wiedersehen", strings.Farewell);

            // Without a prefix the German file's prefixed entry is still found. With Other. the
            // key is absent, so the German attribute answers. A name with no property gives null.
            Assert.Equal("Auf Wiedersehen", LanguageFactory.GetLocalization(typeof(Strings), "Farewell"));
            Assert.Equal("Tschüss", LanguageFactory.GetLocalization(typeof(Strings), "Farewell", "Other."));
            Assert.Null(LanguageFactory.GetLocalization(typeof(Strings), "Missing"));
        }

        [Fact]
        public void LocalizedViewModelFieldFollowsLanguageChanges()
        {
            // The stored language is English, so the first fill gives Hello. Changing Language
            // later must refill Caption with Hallo.
            SettingsHub.Keeper.SetEntry("Language", "English [en]");
            var model = new ViewModel();
            LanguageFactory.LocalizeVMFields(model, typeof(Strings), new Dictionary<string, string> { { "Caption", "Greeting" } });
            Assert.Equal("Hello", model.Caption);
            SettingsHub.Language = SettingsHub.GetLanguage("German [de]");
            Assert.Equal("Hallo", model.Caption);
        }

        [Fact]
        public void LanguageFileIsRebuiltFromTheAttributes()
        {
            // Adds an entry that no property matches and a translated TitleImmutable, so the two
            // rebuild modes can be told apart.
            var file = dir + "de.lang";
            var withExtras = Flex.LoadFromFile(file);
            withExtras.Entries["Other"] = "kept";
            withExtras.Entries["TitleImmutable"] = "Übersetzt";
            Flex.WriteToFile(withExtras, file);

            // Rebuilding into a new file raises Version from 1 to 2, takes values from the German
            // attributes and drops entries without a property.
            LanguageFactory.OverWriteLanguageFile(typeof(Strings), file, dir + "new.lang");
            var rebuilt = Flex.LoadFromFile(dir + "new.lang");
            Assert.Equal(2, rebuilt.Version);
            Assert.Equal("Tschüss", rebuilt.GetEntry("Farewell"));
            Assert.Equal("Fest", rebuilt.GetEntry("TitleImmutable"));
            Assert.Null(rebuilt.GetEntry("Other"));

            // With a null target and true, the source file itself is rewritten. Greeting is added
            // from the attribute, while Other and the translated TitleImmutable are kept.
            LanguageFactory.OverWriteLanguageFile(typeof(Strings), file, null, true);
            var preserved = Flex.LoadFromFile(file);
            Assert.Equal("Hallo", preserved.GetEntry("Greeting"));
            Assert.Equal("kept", preserved.GetEntry("Other"));
            Assert.Equal("Übersetzt", preserved.GetEntry("TitleImmutable"));
        }

        [Fact]
        public void FrenchLanguageFileIsRebuiltFromTheEnglishDefaults()
        {
            // French has no attribute of its own, so the rebuild writes the DefaultValue text in
            // place of the file's Farewell.
            Write("fr.lang", "French [fr]", "Farewell", "Au revoir");
            LanguageFactory.OverWriteLanguageFile(typeof(Strings), dir + "fr.lang", dir + "new.lang");
            Assert.Equal("Bye", Flex.LoadFromFile(dir + "new.lang").GetEntry("Farewell"));
        }
    }
}
