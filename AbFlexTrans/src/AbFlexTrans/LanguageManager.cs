/*
 * Holds one process-wide language selection built on an AbFlexTrans instance and serves translated
 * strings from it. InitializeLanguageManager must run before Instance is used, since Instance
 * stays null until then; each call rescans the directories and replaces the instance. The
 * constructor uses the language saved in the settings, or else the auto guess, which it then
 * saves.
 */
namespace AbFlexTrans {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;

    using ZenviRio;

    public class LanguageManager {
        private static LanguageManager languageManager;
        private AbFlexTrans aft;
        private LanguageInfo language;

        private string currentLanguageName = "";

        private LanguageManager(SettingsKeeper settingsKeeper) {
            this.aft = new AbFlexTrans();
            this.language = this.aft.GetLanguage(settingsKeeper);
            // A null settingsKeeper also ends up here, and SaveLanguage then returns without
            // saving.
            if (this.language == null) {
                this.language = this.aft.GetBestLanguageAutoGuess();
                this.aft.SaveLanguage(settingsKeeper, this.language);
            } else {
                // Only a saved language changes the thread's UI culture, because the guessed
                // language was already derived from it.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(this.language.LanguageCultureString);
            }

            if (this.language != null) {
                this.currentLanguageName = this.language.LanguageName;
            }
        }

        public static LanguageManager Instance {
            get { return languageManager; }
        }

        public AbFlexTrans Aft {
            get { return this.aft; }
        }

        public LanguageInfo Language {
            get { return this.language; }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the loaded set.
        /// </summary>
        public List<LanguageInfo> GetSupportedLanguages() {
            List<LanguageInfo> languages = new List<LanguageInfo>();

            languages.AddRange(this.aft.AllLanguages);

            return languages;
        }

        public string CurrentLanguageName {
            get { return this.currentLanguageName; }

            set { this.currentLanguageName = value; }
        }

        /// <summary>
        /// A missing language, or a null or empty entry, yields defaultValue.
        /// </summary>
        public string GetTranslation(string key, string defaultValue) {
            if (this.language == null) {
                return defaultValue;
            }

            string translation = this.language.GetEntry(key);

            if (string.IsNullOrEmpty(translation)) {
                return defaultValue;
            }

            return translation;
        }

        public string GetTranslation(string key) {
            return this.GetTranslation(key, "");
        }

        public static void InitializeLanguageManager(SettingsKeeper settingsKeeper) {
            languageManager = new LanguageManager(settingsKeeper);
        }
    }
}
