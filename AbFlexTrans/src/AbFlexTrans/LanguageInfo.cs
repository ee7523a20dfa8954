namespace AbFlexTrans {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// One language: its translations (Entries) and the facts about it. A .lang file holds only
    /// the entries, as &lt;LanguageInfo&gt;&lt;Entries&gt;&lt;Entry Key="…" Value="…" /&gt;…; the
    /// other properties are filled from the "AbFlexTrans.SpecialInfo.*" entries when loading.
    /// </summary>
    public class LanguageInfo {
        private Dictionary<string, string> entries = new Dictionary<string, string>();

        /// <summary>
        /// One translation as it stands in the file.
        /// </summary>
        public class Entry {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlAttribute]
            public string Value { get; set; }
        }

        /// <summary>
        /// e.g. "de".
        /// </summary>
        [XmlIgnore]
        public string LanguageCultureName { get; set; }

        /// <summary>
        /// e.g. "AT"; "" when the language has no subculture.
        /// </summary>
        [XmlIgnore]
        public string LanguageSubcultureName { get; set; }

        /// <summary>
        /// e.g. "German - Austria [de-AT]".
        /// </summary>
        [XmlIgnore]
        public string LanguageName { get; set; }

        /// <summary>
        /// The culture name, e.g. "de-AT", or "de" without a subculture.
        /// </summary>
        [XmlIgnore]
        public string LanguageCultureString {
            get {
                if (string.IsNullOrEmpty(this.LanguageSubcultureName)) {
                    return this.LanguageCultureName;
                }

                return this.LanguageCultureName + "-" + this.LanguageSubcultureName;
            }
        }

        [XmlIgnore]
        public int Version { get; set; }

        /// <summary>
        /// The version of the AbCore file last merged into this language.
        /// </summary>
        [XmlIgnore]
        public int AbCoreVersion { get; set; }

        [XmlIgnore]
        public string AbCoreFilePath { get; set; }

        [XmlIgnore]
        public string AbCoreFileName { get; set; }

        /// <summary>
        /// The folder of the file.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Answers GetEntry for keys this language lacks.
        /// </summary>
        [XmlIgnore]
        public LanguageInfo BackupLanguage { get; set; }

        [XmlIgnore]
        public DateTime DateOfTranslation { get; set; }

        [XmlIgnore]
        public string Program { get; set; }

        [XmlIgnore]
        public string TranslatedForProgramVersion { get; set; }

        [XmlIgnore]
        public string[] Translators { get; set; } = new string[0];

        [XmlIgnore]
        public Dictionary<string, string> Entries {
            get { return this.entries; }
        }

        /// <summary>
        /// Entries as XmlSerializer writes and reads them.
        /// </summary>
        [XmlArray("Entries")]
        [XmlArrayItem("Entry")]
        public Entry[] EntryList {
            get { return this.entries.Select(e => new Entry { Key = e.Key, Value = e.Value }).ToArray(); }

            set { this.entries = value.ToDictionary(e => e.Key, e => e.Value); }
        }

        /// <summary>
        /// The live dictionary, the same as Entries.
        /// </summary>
        public Dictionary<string, string> GetAllEntries() {
            return this.entries;
        }

        /// <summary>
        /// The translation, else the backup language's, else null.
        /// </summary>
        public string GetEntry(string key) {
            string value;
            if (this.entries.TryGetValue(key, out value)) {
                return value;
            }

            return this.BackupLanguage != null ? this.BackupLanguage.GetEntry(key) : null;
        }

        /// <summary>
        /// Takes culture and subculture from the code in brackets at the end of LanguageName, e.g.
        /// "German - Austria [de-AT]" gives "de" and "AT", "German [de]" gives "de" and "".
        /// </summary>
        public void FillCultureByName() {
            int open = this.LanguageName == null ? -1 : this.LanguageName.LastIndexOf('[');
            int close = open < 0 ? -1 : this.LanguageName.IndexOf(']', open);
            if (close < 0) {
                return;
            }

            string code = this.LanguageName.Substring(open + 1, close - open - 1);
            int dash = code.IndexOf('-');
            this.LanguageCultureName = dash < 0 ? code : code.Substring(0, dash);
            this.LanguageSubcultureName = dash < 0 ? "" : code.Substring(dash + 1);
        }
    }
}
