/*
 * Covers the AlbeLix helpers: encryption, social share links, region and language parsing,
 * registry search, XML serialisation, exception rules, update-info checks, application paths and
 * command-line parsing. Tests that touch shared state (the thread culture, registry keys, a
 * private static address) save it first and restore it in finally or Dispose. Local servers return
 * fixed bodies, so the network code runs without outside access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using AlbeLix;
using AlbeLix.BugReports;
using AlbeLix.Collections;
using AlbeLix.Encryption;
using AlbeLix.Helper;
using AlbeLix.Language;
using AlbeLix.Serialization;
using AlbeLix.Social;
using AlbeLix.Tests;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.AlbeLix
{
    public class EncryptionTests
    {
        [Fact]
        public void Base64AndRijndaelRoundTrip()
        {
            // Non-ASCII text survives the round trip, so the encoding keeps characters beyond
            // ASCII.
            Assert.Equal("Grüße 1", BasicEncryption.DecryptStringBase64(BasicEncryption.EncryptStringBase64("Grüße 1")));
            // Decrypting with the same two 16-character arguments must return the input, and the
            // encrypted form must differ from it.
            var encrypted = SimpleCrypter.EncryptIt("secret password", "0123456789abcdef", "fedcba9876543210");
            Assert.NotEqual("secret password", encrypted);
            Assert.Equal("secret password", SimpleCrypter.DecryptIt(encrypted, "0123456789abcdef", "fedcba9876543210"));
        }

        [Fact]
        public void BcryptHashOfKnownPasswordAndSalt()
        {
            // A fixed cost and salt make the hash deterministic, so an exact value can be
            // compared; the cost 6 shows as 06 in the prefix.
            Assert.Equal("$2a$06$DCq7YPn5Rq63x1Lad4cll.TV4S6ytwfsfvkgY8jIucDrjc8deX1s.", SimpleCrypter.SimpleBcryptHash("", 6, "DCq7YPn5Rq63x1Lad4cll."));
            // Given only a password, the hash uses cost 04 and a fixed salt, so its prefix is
            // predictable.
            Assert.StartsWith("$2a$04$SaltPlaceholder000000", SimpleCrypter.SimpleBcryptHash("abc"));
        }
    }

#pragma warning disable CS0618
    public class SocialTests
    {
        /// <summary>
        /// Walks up the base classes because GetField does not return private fields declared in a
        /// base type. If no class declares the field, field stays null and GetValue throws.
        /// </summary>
        private static string Field(object o, string name)
        {
            var type = o.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (string)field.GetValue(o);
        }

        [Fact]
        public void ServicesComposeTheirShareUrls()
        {
            // Text and url are form-encoded: a space becomes +, & becomes %26, # becomes %23, and
            // : and / are escaped.
            Assert.Equal("https://twitter.com/intent/tweet?text=Hi+%26+bye+%231&url=http%3A%2F%2Fa.example", Field(new Twitter("http://a.example", "Hi & bye #1"), "_shareUrl"));
            Assert.Equal("https://plus.google.com/share?url=http%3A%2F%2Fa.example", Field(new GooglePlus("http://a.example", "d"), "_shareUrl"));
            // Tumblr gets the link without its scheme.
            Assert.Equal("http://www.tumblr.com/share/link?url=a.example&name=T&description=D", Field(new Tumblr("https://a.example", "T", "D"), "_shareUrl"));
            var facebook = new Facebook("l?a=1&b=2", "i", "t", "d", "m");
            // The summary comes from the fifth argument, not the fourth. The link's ?, = and & are
            // encoded.
            Assert.Equal("https://www.facebook.com/sharer/sharer.php?s=100&p[url]=l%3Fa%3D1%26b%3D2&p[images][0]=i&p[title]=t&p[summary]=m", Field(facebook, "_shareUrl"));
            // Setting Message rebuilds the stored URL.
            facebook.Message = "new & more";
            Assert.EndsWith("p[summary]=new+%26+more", Field(facebook, "_shareUrl"));
        }

        [Fact]
        public void ShareWithoutDescriptionStillOpensAndReports()
        {
            // The value stays null until the event fires, so Assert.False also fails if Shared is
            // never raised.
            bool? copied = null;
            var googlePlus = new GooglePlus("http://a.example", "");
            googlePlus.Shared += (s, e) => copied = e.CopiedDescriptionToClipboard;
            googlePlus.Share();
            Assert.False(copied);
        }

        [Fact]
        public void ShareManagerComposesOnceAndRejectsUnknownNetworks()
        {
            var manager = new SocialShareManager("T&C", "http://a.example", "i", "S #1");
            // The second ComposeUrl changes nothing: the URLs keep the constructor's values, so
            // they are built only once.
            manager.ComposeUrl("X", "http://b.example", "j", "Y");
            // Twitter's text is the fourth constructor argument, and no url parameter is added.
            Assert.Equal("https://twitter.com/intent/tweet?text=S+%231", Field(manager, "_twitterUrl"));
            Assert.Equal("http://www.tumblr.com/share/link?url=a.example&name=T%26C&description=S+%231", Field(manager, "_tumblrUrl"));
            // An undefined enum value throws instead of being ignored.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.Share((SocialNetwork)99));
        }
    }
#pragma warning restore CS0618

    public class RegionAndLanguageTests
    {
        [Fact]
        public void RegionFollowsTheCurrentCulture()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");
                // Clearing cached data makes the region be read afresh for the culture just set.
                CultureInfo.CurrentCulture.ClearCachedData();
                // de-AT counts as an EU member. es-AR counts as South America but not Central
                // America.
                Assert.True(RegionHelper.IsMemberofEuropeanUnion());
                Assert.False(RegionHelper.IsSouthAmerica());
                Thread.CurrentThread.CurrentCulture = new CultureInfo("es-AR");
                CultureInfo.CurrentCulture.ClearCachedData();
                Assert.True(RegionHelper.IsSouthAmerica());
                Assert.False(RegionHelper.IsCentralAmerica());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                CultureInfo.CurrentCulture.ClearCachedData();
            }
        }

        [Fact]
        public void LanguageSelectionParsesListEntriesAndCultures()
        {
            // Culture and subculture are split from the bracketed code.
            var austria = new LanguageSelection("German - Austria [de-AT]");
            Assert.Equal("de", austria.Culture);
            Assert.Equal("AT", austria.Subculture);
            // Only the part before the first dash is the culture, also for three-part and
            // three-letter codes and for a bare code without brackets. Null gives en.
            Assert.Equal("az", LanguageSelection.ExtractCulture("Azeri (Latin) - Azerbaijan [az-AZ-Latn]"));
            Assert.Equal("zh", LanguageSelection.ExtractCulture("Chinese (Simplified) [zh-CHS]"));
            Assert.Equal("fr", LanguageSelection.ExtractCulture("fr-CA"));
            Assert.Equal("kok", LanguageSelection.ExtractCulture("kok-IN"));
            Assert.Equal("kok", new LanguageSelection("Konkani [kok]").Culture);
            // The subculture is the second part, even when a script part follows it.
            Assert.Equal("SP", new LanguageSelection("Serbian (Latin) - Serbia [sr-SP-Latn]").Subculture);
            Assert.Equal("en", LanguageSelection.ExtractCulture(null));
            // Building from codes finds the list entry. An unknown subculture falls back to the
            // culture alone, and an unknown culture gives null.
            Assert.Equal("German - Austria [de-AT]", new LanguageSelection("de", "AT").Language);
            Assert.Equal("English [en]", new LanguageSelection("en", "XX").Language);
            Assert.Null(new LanguageSelection("xx", "").ToString());
        }
    }

    public class RegistryHelperTests : IDisposable
    {
        /// <summary>
        /// A unique key per test instance under HKCU; Dispose removes its whole subtree, and false
        /// tolerates a key that was never created.
        /// </summary>
        private readonly string _keyPath = @"Software\SecurityTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(_keyPath, false);
        }

        [Fact]
        public void EntrySearchFollowsWildcardsAndValueConditions()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_keyPath))
            {
                key.CreateSubKey("AppOne").SetValue("Version", "2.1");
                key.CreateSubKey("AppTwo").SetValue("Version", "3.0");
                key.CreateSubKey("Other").SetValue("Version", "2.5");
            }
            // app* matches AppOne and AppTwo regardless of case but not Other, and the condition *
            // accepts every value.
            var all = RegistryHelper.GetRegistryEntry(@"HKCU\" + _keyPath + @"\app*\Version", "*");
            Assert.Equal(2, all.Count);
            // The condition works as a pattern: ^3 keeps only 3.0. With no match, or with an
            // unknown hive such as HKXX, the result is null.
            Assert.Equal("3.0", RegistryHelper.GetSingleRegistryEntry(@"HKCU\" + _keyPath + @"\app*\Version", "^3"));
            Assert.Null(RegistryHelper.GetSingleRegistryEntry(@"HKCU\" + _keyPath + @"\*\Version", "^9"));
            Assert.Null(RegistryHelper.GetRegistryEntry(@"HKXX\" + _keyPath, "*"));
            Assert.Null(RegistryHelper.GetSingleRegistryEntry(@"HKXX\" + _keyPath, "*"));
            using (var key = Registry.CurrentUser.OpenSubKey(_keyPath))
                Assert.Equal("2.5", RegistryHelper.GetRegistryValue(key, "Version", "2.5"));
        }

        [Fact]
        public void InstalledNetVersionsComeFromTheNdpKeys()
        {
            const string ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
            // The NDP tree is deleted afterwards only if this test created it, so a real
            // installation's keys stay.
            var existed = Registry.LocalMachine.OpenSubKey(ndp) != null;
            try
            {
                Registry.LocalMachine.CreateSubKey(ndp + @"\v2.0.50727");
                Registry.LocalMachine.CreateSubKey(ndp + @"\v4\Full").SetValue("version", "4.8.03761");
                Registry.LocalMachine.CreateSubKey(ndp + @"\CDF");
                var versions = RegistryHelper.GetInstalledNetVersions();
                // v2.0.50727 gives 2, the version value under v4\Full gives 4.8 and the v4 key
                // itself gives 4; CDF, which doesn't start with v, is skipped.
                Assert.Contains("2", versions);
                Assert.Contains("4.8", versions);
                Assert.Contains("4", versions);
                Assert.DoesNotContain("CDF", versions);
            }
            finally
            {
                if (!existed)
                    Registry.LocalMachine.DeleteSubKeyTree(ndp, false);
            }
        }
    }

    public class SerializationAndExceptionTests
    {
        /// <summary>
        /// Public settable properties, so the serialiser can write the object and read it back.
        /// </summary>
        public class Sample
        {
            public string Name { get; set; }
            public List<int> Numbers { get; set; }
        }

        [Fact]
        public void SerializationRoundTripAndMissingFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                SerializationHelper.Serialize(new Sample { Name = "n", Numbers = new List<int> { 1, 2 } }, file);
                var back = (Sample)SerializationHelper.Deserialize(typeof(Sample), file);
                Assert.Equal("n", back.Name);
                Assert.Equal(new[] { 1, 2 }, back.Numbers);
            }
            finally
            {
                File.Delete(file);
            }
            // Once the file has been deleted, Deserialize returns null instead of throwing.
            Assert.Null(SerializationHelper.Deserialize(typeof(Sample), file));
        }

        [Fact]
        public void FontErrorsAreRecognisedByTypeAndFontName()
        {
            string font = null;
            // An ArgumentException naming a quoted font yields true and hands back the font name,
            // lowercased, through the ref argument.
            Assert.True(ExceptionTools.IsFontError(new ExceptionInfo { Type = "ArgumentException", Message = "Font 'Segoe UI' does not support style" }, ref font));
            Assert.Equal("segoe ui", font);
            // Another exception type, or a message that only names a font, is not a font error.
            Assert.False(ExceptionTools.IsFontError(new ExceptionInfo { Type = "IOException", Message = "Arial" }, ref font));
            Assert.False(ExceptionTools.IsFontError(new ExceptionInfo { Type = "ArgumentException", Message = "Courier" }, ref font));
        }

        [Fact]
        public void FailedFontSetupDownloadOrStartCleansUpAndReports()
        {
            // The setup address is a private static field; it is pointed at a local server here
            // and restored in finally.
            var field = typeof(ExceptionTools).GetField("_fontSetupUrl", BindingFlags.Static | BindingFlags.NonPublic);
            var saved = field.GetValue(null);
            var finished = new ManualResetEvent(false);
            EventHandler handler = (s, e) => finished.Set();
            // null: the download fails; a text body: the downloaded "setup" can't be started
            foreach (var body in new[] { null, "not a setup" })
            using (var server = new LocalServer(body))
            {
                finished.Reset();
                field.SetValue(null, server.Url);
                ExceptionTools.FinishedDownloadingAndExecutingFont += handler;
                try
                {
                    Assert.True(ExceptionTools.HandleFontError(new WebClient()));
                    Assert.True(finished.WaitOne(10000));
                }
                finally
                {
                    ExceptionTools.FinishedDownloadingAndExecutingFont -= handler;
                    field.SetValue(null, saved);
                }
            }
        }

        [Fact]
        public void IgnoreRulesAndRepeats()
        {
            // These type and stack-trace combinations are ignored at once.
            Assert.True(GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(new ExceptionInfo { Type = "NullReferenceException", StackTrace = "at XDMessaging.Listener" }));
            Assert.True(GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(new ExceptionInfo { Type = "InvalidOperationException", StackTrace = "at WpfSingleInstance.waitOrTimerCallback" }));
            // An unlisted exception is reported the first time it is seen and ignored when the
            // same one repeats.
            Assert.False(GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(new ExceptionInfo { Type = "ArgumentException", StackTrace = "at Program.Main" }));
            Assert.True(GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(new ExceptionInfo { Type = "ArgumentException", StackTrace = "at Program.Main" }));
            // An exception with other details counts as new, so it is not ignored.
            Assert.False(GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(new ArgumentException("plain")));
        }
    }

    public class UpdateXmlAndPathTests
    {
        /// <summary>
        /// Serves the body from a local server and collects the problems reported against the
        /// expected version 1.5.
        /// </summary>
        private static Dictionary<string, string> Problems(string body)
        {
            var problems = new Dictionary<string, string>();
            using (var server = new LocalServer(body))
                UnitTestHelperBase.ReportUpdateXmlProblems(ref problems, 1.5f, server.Url);
            return problems;
        }

        [Fact]
        public void UpdateInfoXmlIsChecked()
        {
            // 1.50 equals 1.5, so no problem is reported; 1.4 is flagged as the wrong version.
            Assert.Empty(Problems("<?xml version=\"1.0\"?><UpdateInfo><LatestApplicationVersion>1.50</LatestApplicationVersion></UpdateInfo>"));
            Assert.Contains("UpdateInfo.xml Version wrong", Problems("<?xml version=\"1.0\"?><UpdateInfo><LatestApplicationVersion>1.4</LatestApplicationVersion></UpdateInfo>").Keys);
            Assert.Contains("No tag 'LatestApplicationVersion' found", Problems("<?xml version=\"1.0\"?><UpdateInfo/>").Keys);
            // A page without UpdateInfo is reported as missing, while XML that cannot be parsed is
            // reported as an exception.
            Assert.Contains("No UpdateInfo.xml found", Problems("<html></html>").Keys);
            Assert.Contains("Exception while reading UpdateInfo.xml", Problems("<?xml version=\"1.0\"?><broken>").Keys);
        }

        [Fact]
        public void AppDataPaths()
        {
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Assert.StartsWith(local, ApplicationTools.GetLocalAppDataPath("App"));
            Assert.EndsWith(@"\App\lang\", ApplicationTools.GetLocalAppDataLangPath("App"));
            Assert.EndsWith(@"\App\logfile.log", ApplicationTools.GetLogFilePath("App"));
            // An empty application name throws.
            Assert.ThrowsAny<Exception>(() => ApplicationTools.GetAppDataPath(""));

            Assert.False(ApplicationTools.IsPortable);
        }

        [Fact]
        public void UninstallSwitchNeedsNoValue()
        {
            // Only the listed switch stands without a value. -lang takes the next argument, de,
            // and the trailing -quiet also gets an empty value because nothing follows it.
            var result = DictionaryHelper.CommandLineArgsToDictionary(new[] { "-uninstall", "-lang", "de", "-quiet" }, new List<string> { "-uninstall" });
            Assert.Equal("", result["-uninstall"]);
            Assert.Equal("de", result["-lang"]);
            Assert.Equal("", result["-quiet"]);
        }
    }
}
