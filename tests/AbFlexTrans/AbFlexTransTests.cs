/*
 * Tests the translation files of AbFlexTrans: writing and loading them, choosing and merging
 * languages from a folder, the LanguageManager and the editor form. Each test gets a fresh temp
 * folder whose path ends with a slash, so file names can simply be appended. Dispose restores the
 * thread's UI culture, which several tests change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AbFlexTrans;
using AbFlexTransEditor;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using Flex = AbFlexTrans.AbFlexTrans;

namespace Security.Tests.AbFlexTrans
{
    public class AbFlexTransTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "AbFlexTransTests-" + Guid.NewGuid()) + "/";
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

        public AbFlexTransTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The trailing arguments come in pairs of key then value, so "Hello", "Hallo" becomes one
        /// entry. An odd count would index past the end of the array.
        /// </summary>
        private static string Write(string file, string name, int version, params string[] keysAndValues)
        {
            var li = new LanguageInfo { LanguageName = name, Version = version, Program = "Security", TranslatedForProgramVersion = "1.0" };
            for (int i = 0; i < keysAndValues.Length; i += 2)
                li.Entries[keysAndValues[i]] = keysAndValues[i + 1];
            Flex.WriteToFile(li, file);
            return file;
        }

        [Fact]
        public void LoadsVersionsMergesCoreAndGuessesTheUiLanguage()
        {
            // There are two German versions and an English file, plus AbCore_ files for German and
            // British English.
            Write(dir + "en.lang", "English [en]", 1, "Hello", "Hello", "Bye", "Bye");
            Write(dir + "de1.lang", "German [de]", 1, "Hello", "Hallo alt");
            Write(dir + "de2.lang", "German [de]", 2, "Hello", "Hallo", "Gone", "");
            Write(dir + "AbCore_de.lang", "German [de]", 1, "Hello", "Core", "Extra", "Extra");
            Write(dir + "AbCore_engb.lang", "English - United Kingdom [en-GB]", 1, "Hello", "Core GB", "Extra", "Extra GB");

            var aft = new Flex(dir);
            // Only two languages result: the German versions collapse into one, and the AbCore_
            // files merge into a language rather than counting as one.
            Assert.Equal(2, aft.AllLanguages.Count);
            // German resolves to its highest version, 2.
            LanguageInfo de = aft.GetLanguage("de", null, true), en = aft.GetStandardLanguage();
            Assert.Equal(2, de.Version);
            // The core file's entry wins over the language's own, so Hello reads Core, not Hallo.
            Assert.Equal("Core", de.GetEntry("Hello"));
            Assert.Equal("Extra", de.GetEntry("Extra"));
            Assert.Equal("Hello", en.GetEntry("Hello"));
            // The en-GB core file was merged into English, so Extra reads Extra GB.
            Assert.Equal("Extra GB", en.GetEntry("Extra"));
            // Bye is missing from German and falls back to the English text; a key missing from
            // both gives null.
            Assert.Equal("Bye", de.GetEntry("Bye"));
            Assert.Null(de.GetEntry("Missing"));

            // de-AT resolves to plain German through its neutral culture. Below, fr-FR, which has
            // no file, falls back to English.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
            Assert.Same(de, aft.GetBestLanguageAutoGuess());
            Assert.False(aft.HasLocalLanguage());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Same(en, aft.GetBestLanguageAutoGuess());

            var keeper = new SettingsKeeper(ManagerType.FileManager, "App", dir);
            // Nothing saved yet gives null. After SaveLanguage, a new keeper on the same folder
            // returns the same instance, so the choice was stored on disk.
            Assert.Null(aft.GetLanguage(keeper));
            aft.SaveLanguage(keeper, de);
            Assert.Same(de, aft.GetLanguage(new SettingsKeeper(ManagerType.FileManager, "App", dir)));
        }

        [Fact]
        public void WrittenLanguageLoadsBack()
        {
            // A name with culture and subculture, several translators and a multi-line entry:
            // cases the file format must carry intact.
            var li = new LanguageInfo { LanguageName = "German - Austria [de-AT]", Version = 5, Program = "Security", Translators = new[] { "Anna", "Ben" } };
            li.Entries["Two.Lines"] = "one\r\ntwo";
            Flex.WriteToFile(li, dir + "at.lang");

            LanguageInfo back = Flex.LoadFromFile(dir + "at.lang");
            // The culture string is taken from the brackets in the language name.
            Assert.Equal("de-AT", back.LanguageCultureString);
            Assert.Equal(5, back.Version);
            Assert.Equal("Security", back.Program);
            Assert.Equal(new[] { "Anna", "Ben" }, back.Translators);
            Assert.Equal("one\r\ntwo", back.GetEntry("Two.Lines"));
            // FileName keeps only the file's own name, without the folder.
            Assert.Equal("at.lang", back.FileName);
        }

        [Fact]
        public void LanguageManagerTranslatesTheSavedLanguage()
        {
            // LanguageManager reads the program's own "lang" folder, named as AbFlexTrans names it.
            string langDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\lang";
            Directory.CreateDirectory(langDir);
            // A unique file name in the shared lang folder; the finally removes it so later runs
            // don't find it.
            string file = Write(Path.Combine(langDir, Guid.NewGuid() + ".lang"), "Swahili - Kenya [sw-KE]", 1, "Hello", "Jambo", "Empty", "");
            try
            {
                var keeper = new SettingsKeeper(ManagerType.FileManager, "App", dir);
                // Culture and subculture are stored under separate keys and come back joined as
                // sw-KE.
                keeper.SetEntry("abcore.abflextrans.culture", "sw");
                keeper.SetEntry("abcore.abflextrans.subculture", "KE");
                // Initialisation also switches the thread's UI culture, as checked below.
                LanguageManager.InitializeLanguageManager(keeper);
                Assert.Equal("Swahili - Kenya [sw-KE]", LanguageManager.Instance.CurrentLanguageName);
                Assert.Equal("sw-KE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("Jambo", LanguageManager.Instance.GetTranslation("Hello", "Hi"));
                // An empty translation counts as absent, so the fallback is returned. With no
                // fallback, a missing key gives an empty string.
                Assert.Equal("Hi", LanguageManager.Instance.GetTranslation("Empty", "Hi"));
                Assert.Equal("", LanguageManager.Instance.GetTranslation("Missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EditorSavesTheChosenLanguage()
        {
            // Version 3 is written so that the final check can show that saving keeps the version.
            string file = Write(dir + "default.lang", "German [de]", 3, "Hello", "Hallo");
            Exception failure = null;
            // The form needs an STA thread with its own message loop. Exceptions are stored in
            // failure because an assertion thrown on this thread would not reach the test.
            var thread = new Thread(() =>
            {
                try
                {
                    EditorForm form = EditorForm.FromArguments(new[] { "filepath=\"" + file + "\"", "appName=\"Security\"", "showinstructions=true" });
                    form.Shown += (sender, e) =>
                    {
                        try
                        {
                            // The only PropertyGrid shows an object whose Language property offers
                            // the culture names as standard values.
                            object shown = form.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                            PropertyDescriptor language = TypeDescriptor.GetProperties(shown)["Language"];
                            Assert.Contains("German - Austria [de-AT]", language.Converter.GetStandardValues().Cast<string>());
                            language.SetValue(shown, "German - Austria [de-AT]");
                            // The form's only button saves the file.
                            form.Controls.OfType<Button>().Single().PerformClick();
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                        // The form is closed even after a failure, which ends Application.Run so
                        // that Join returns.
                        form.Close();
                    };
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            Assert.Null(failure);
            // Reloaded from disk, the file has the new culture but the same entries and version.
            LanguageInfo saved = Flex.LoadFromFile(file);
            Assert.Equal("de-AT", saved.LanguageCultureString);
            Assert.Equal("Hallo", saved.GetEntry("Hello"));
            Assert.Equal(3, saved.Version);
        }
    }
}
