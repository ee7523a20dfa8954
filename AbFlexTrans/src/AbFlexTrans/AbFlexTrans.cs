/*
 * Finds translation files ending in .lang in an optional extra directory and in the application
 * base directory. It keeps one file per culture and subculture: the highest version wins, and on
 * equal versions the directory searched later wins. It then merges the shared AbCore files into
 * the languages of their culture. The constructor does all loading through init, so the language
 * list and the current language are ready once it returns. Lookups match culture and subculture
 * case-insensitively in three tiers, with the best English file as the standard language and the
 * backup of every other one. Static helpers read a file by XML deserialization, copying its
 * special metadata entries into properties, and write it back by the reverse step.
 */
namespace AbFlexTrans {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Xml.Serialization;

    using log4net;

    using ZenviRio;

    public class AbFlexTrans {
        private static readonly ILog log = LogManager.GetLogger("AbFlexTransLogger");

        /// <summary>
        /// A .lang file whose name contains this text, in any letter case, is not listed as a
        /// language of its own; the second pass of init merges it into the languages of the same
        /// culture.
        /// </summary>
        private const string ABCORE = "AbCore";

        /// <summary>
        /// Loaded languages in discovery order; GetBestLanguageAutoGuess falls back to the first
        /// entry when nothing else matches.
        /// </summary>
        private List<LanguageInfo> allLanguages = new List<LanguageInfo>();

        /// <summary>
        /// Set at the end of init from the UI culture of the constructing thread; after that only
        /// the setter changes it.
        /// </summary>
        private LanguageInfo currentLanguageInfo;

        private const string pathSeparator = "\\";

        /// <summary>
        /// Scans only the application base directory and its lang subfolder.
        /// </summary>
        public AbFlexTrans() {
            this.init(null);
        }

        /// <summary>
        /// additionalDirectory is searched before the base directory, so on equal versions a file
        /// from the base directory replaces one found here.
        /// </summary>
        public AbFlexTrans(string additionalDirectory) {
            this.init(additionalDirectory);
        }

        public LanguageInfo CurrentLanguageInfo {
            get { return this.currentLanguageInfo; }

            set { this.currentLanguageInfo = value; }
        }

        public List<LanguageInfo> AllLanguages {
            get { return this.allLanguages; }
        }

        /// <summary>
        /// Returns true whenever it completes; an exception inside one directory only leaves the
        /// rest of that directory's files unloaded.
        /// </summary>
        private bool init(string additionalDirectory) {
            List<string> langDirs = new List<string>();
            LanguageInfo standardLang;

            // Add additional Dir
            if (additionalDirectory != null && additionalDirectory.Length > 0) {
                string directory = additionalDirectory;
                if (!directory.EndsWith(@"\") && !directory.EndsWith("/")) {
                    directory += @"\";
                }

                langDirs.Add(directory);
                langDirs.Add(directory + @"lang");
            }

            // Add local Directory
            if (!AppDomain.CurrentDomain.BaseDirectory.EndsWith(@"\")) {
                langDirs.Add(AppDomain.CurrentDomain.BaseDirectory + @"\lang");
                langDirs.Add(AppDomain.CurrentDomain.BaseDirectory + @"\");
            } else {
                langDirs.Add(AppDomain.CurrentDomain.BaseDirectory + @"lang");
                langDirs.Add(AppDomain.CurrentDomain.BaseDirectory);
            }

            // First pass, ordinary language files only: a file whose version is greater than or
            // equal to an already listed file of the same culture and subculture replaces it, and
            // a lower version is dropped. E.g. de-DE version 3 from the extra directory stays
            // against de-DE version 2 in the base directory, but of two version 2 files the later
            // one is kept.
            foreach (string dirString in langDirs) {
                log.Info("Checking language directory: " + dirString);

                try {
                    if (Directory.Exists(dirString)) {
                        DirectoryInfo dir = new DirectoryInfo(dirString);
                        FileInfo[] infos = dir.GetFiles("*.lang");

                        // Replaced entries are removed only after this directory's files are done,
                        // because allLanguages is being enumerated in the inner loop and must not
                        // change there; the replacement itself is added at once.
                        List<LanguageInfo> toOverwrite = new List<LanguageInfo>();

                        foreach (FileInfo info in infos) {
                            log.Info("Reading file: " + info.FullName);

                            LanguageInfo li = ExtractFileInfo(info);
                            if (li != null && !info.Name.ToLower().Contains(ABCORE.ToLower())) {
                                // Stays true unless a listed file of the same culture and
                                // subculture has a higher version, in which case this file is
                                // skipped.
                                bool found = true;

                                foreach (LanguageInfo liOld in this.allLanguages) {
                                    if (liOld.LanguageCultureName.Equals(li.LanguageCultureName) && liOld.LanguageSubcultureName.Equals(li.LanguageSubcultureName)) {
                                        if (li.Version >= liOld.Version) {
                                            toOverwrite.Add(liOld);
                                        } else {
                                            found = false;
                                            break;
                                        }
                                    }
                                }

                                if (found) {
                                    this.allLanguages.Add(li);

                                    log.Info("Language found: " + li.LanguageName);
                                }
                            }
                        }

                        foreach (LanguageInfo removeli in toOverwrite) {
                            this.allLanguages.Remove(removeli);
                        }
                    }
                } catch (Exception) {
                }
            }

            // Second pass, run once every ordinary file is known. Each AbCore file feeds every
            // listed language of its culture, and it replaces existing keys only when the
            // subculture also matches. A missing directory makes GetFiles throw, and the empty
            // catch turns that into a skip.
            foreach (string dirString in langDirs) {
                try {
                    DirectoryInfo dir = new DirectoryInfo(dirString);

                    FileInfo[] infos = dir.GetFiles("*.lang");

                    foreach (FileInfo fileinfo in infos) {
                        LanguageInfo li = ExtractFileInfo(fileinfo);
                        if (li != null && fileinfo.Name.ToLower().Contains(ABCORE.ToLower())) {
                            foreach (LanguageInfo liOld in this.allLanguages) {
                                if (liOld.LanguageCultureName.Equals(li.LanguageCultureName) && liOld.LanguageSubcultureName.Equals(li.LanguageSubcultureName)) {
                                    AddItemsToLanguageInfo(liOld, li, true);
                                } else if (liOld.LanguageCultureName.Equals(li.LanguageCultureName)) {
                                    AddItemsToLanguageInfo(liOld, li, false);
                                }
                            }
                        }
                    }
                } catch (Exception) {
                }
            }

            // The auto guess runs only after both passes, because it searches the completed list.
            this.currentLanguageInfo = this.GetBestLanguageAutoGuess();
            // Every other language gets this as its backup. If no English file was loaded, this is
            // null and every backup is set to null.
            standardLang = this.GetStandardLanguage();

            foreach (LanguageInfo singleLI in this.allLanguages) {
                if (singleLI != standardLang) {
                    singleLI.BackupLanguage = standardLang;
                }
            }

            return true;
        }

        /// <summary>
        /// Merges only when the AbCore file's version is above the version recorded on the target,
        /// and then records that file as the target's AbCore source. Exact and culture-only matches
        /// share this recorded version, so a culture-only merge can block a later exact one. E.g.
        /// after a de AbCore file of version 2 fills de-DE, a de-DE AbCore file that is also
        /// version 2 is skipped.
        /// </summary>
        private static void AddItemsToLanguageInfo(LanguageInfo linf, LanguageInfo liAbCore, bool overwrite) {
            if (liAbCore.Version > linf.AbCoreVersion) {
                foreach (KeyValuePair<string, string> singleEntry in liAbCore.GetAllEntries()) {
                    // Keys missing from the language are always added, while existing keys are
                    // replaced only when overwrite is set. On a culture-only match the language
                    // file's own text therefore wins.
                    if (!linf.GetAllEntries().ContainsKey(singleEntry.Key)) {
                        linf.GetAllEntries().Add(singleEntry.Key, singleEntry.Value);
                    } else if (overwrite) {
                        linf.GetAllEntries().Remove(singleEntry.Key);
                        linf.GetAllEntries().Add(singleEntry.Key, singleEntry.Value);
                    }
                }

                linf.AbCoreFilePath = liAbCore.FilePath;
                linf.AbCoreFileName = liAbCore.FileName;
                linf.AbCoreVersion = liAbCore.Version;
            }
        }

        /// <summary>
        /// Discards the error message; a null result still signals failure.
        /// </summary>
        private static LanguageInfo ExtractFileInfo(FileInfo info) {
            string errorMessage = "";
            return ExtractFileInfo(info, ref errorMessage);
        }

        /// <summary>
        /// Returns null on any failure and stores the exception message in errorMessage. A null
        /// Entries dictionary also returns null but leaves the message unchanged.
        /// </summary>
        public static LanguageInfo ExtractFileInfo(FileInfo info, ref string errorMessage) {
            try {
                log.Info("Analyzing File: " + info.Name);

                XmlSerializer ser = new XmlSerializer(typeof(LanguageInfo));
                LanguageInfo li;
                using (StreamReader sr = info.OpenText())
                    li = ser.Deserialize(sr) as LanguageInfo;

                li.FileName = info.Name;
                li.FilePath = info.DirectoryName;

                Dictionary<string, string> entries = li.Entries;
                if (entries == null) {
                    return null;
                }

                // DateOfTranslation is stamped with the load time, not read from the file, so
                // unless it is changed, WriteToFile later stores the time of loading.
                li.BackupLanguage = null;
                li.DateOfTranslation = DateTime.Now;
                // These five keys are required: the indexer throws KeyNotFoundException for a
                // missing one, and the outer catch turns that into a null result.
                li.LanguageCultureName = entries["AbFlexTrans.SpecialInfo.Language.Culture.Name"];
                li.LanguageName = entries["AbFlexTrans.SpecialInfo.Language.Name"];
                li.LanguageSubcultureName = entries["AbFlexTrans.SpecialInfo.Language.Subculture.Name"];
                li.Program = entries["AbFlexTrans.SpecialInfo.Language.Program"];
                li.TranslatedForProgramVersion = entries["AbFlexTrans.SpecialInfo.Language.Program.Version"];

                // A missing or non-numeric version counts as 1.
                try {
                    li.Version = int.Parse(entries["AbFlexTrans.SpecialInfo.Language.Version"]);
                } catch (Exception) {
                    li.Version = 1;
                }

                // Up to five optional translator entries are taken in order, trimmed, and skipped
                // when blank, so the array has no gaps. E.g. Translator1 " ab " and Translator2 "
                // " give the single element "ab".
                List<string> transList = new List<string>();
                string tempString = null;

                if (entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator1")) {
                    tempString = entries["AbFlexTrans.SpecialInfo.Translator1"];

                    if (tempString != null) {
                        if (tempString.Trim().Length > 0) {
                            transList.Add(tempString.Trim());
                        }
                    }
                }

                if (entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator2")) {
                    tempString = entries["AbFlexTrans.SpecialInfo.Translator2"];

                    if (tempString != null) {
                        if (tempString.Trim().Length > 0) {
                            transList.Add(tempString.Trim());
                        }
                    }
                }

                if (entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator3")) {
                    tempString = entries["AbFlexTrans.SpecialInfo.Translator3"];

                    if (tempString != null) {
                        if (tempString.Trim().Length > 0) {
                            transList.Add(tempString.Trim());
                        }
                    }
                }

                if (entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator4")) {
                    tempString = entries["AbFlexTrans.SpecialInfo.Translator4"];

                    if (tempString != null) {
                        if (tempString.Trim().Length > 0) {
                            transList.Add(tempString.Trim());
                        }
                    }
                }

                if (entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator5")) {
                    tempString = entries["AbFlexTrans.SpecialInfo.Translator5"];

                    if (tempString != null) {
                        if (tempString.Trim().Length > 0) {
                            transList.Add(tempString.Trim());
                        }
                    }
                }

                li.Translators = transList.ToArray();

                return li;
            } catch (Exception e) {
                log.Warn("Cannot use language: " + e.Message);
                errorMessage = e.Message;
            }

            return null;
        }

        /// <summary>
        /// Prefers en-us, then en with no subculture, then any en file; returns null if no English
        /// language was loaded.
        /// </summary>
        public LanguageInfo GetStandardLanguage() {
            return this.GetLanguage("en", "us", false);
        }

        /// <summary>
        /// Checks whether the auto guess matches the thread's UI culture. E.g. with UI culture
        /// de-AT and only de-DE loaded, the guess falls back to de-DE, the subcultures differ, and
        /// the result is false. A null guess throws inside the try and also gives false.
        /// </summary>
        public bool HasLocalLanguage() {
            string actualCulture = Thread.CurrentThread.CurrentUICulture.Name.ToLower();
            string subculture = null;

            try {
                // For a name without a dash, such as "de", the second index throws after the
                // culture is already set, leaving subculture null. For a three-part name the
                // subculture is the middle part.
                actualCulture = Thread.CurrentThread.CurrentUICulture.Name.Split('-')[0].ToLower();
                subculture = Thread.CurrentThread.CurrentUICulture.Name.Split('-')[1].ToLower();
            } catch (Exception) {
            }

            try {
                LanguageInfo returnLi = this.GetBestLanguageAutoGuess();

                if (!returnLi.LanguageCultureName.ToLower().Equals(actualCulture.ToLower())) {
                    return false;
                }

                // Without a UI subculture, only a language whose subculture is null or empty
                // counts as local.
                if (subculture == null && returnLi.LanguageSubcultureName == null) {
                    return true;
                }

                if (subculture == null && returnLi.LanguageSubcultureName.Equals("")) {
                    return true;
                }

                if (subculture == null) {
                    return false;
                }

                if (!returnLi.LanguageSubcultureName.ToLower().Equals(subculture.ToLower())) {
                    return false;
                }

                return true;
            } catch (Exception) {
            }

            return false;
        }

        /// <summary>
        /// Resolves the UI culture through GetLanguage without exact matching, then falls back to
        /// the standard language and finally to the first loaded language. It returns null only
        /// when no language was loaded.
        /// </summary>
        public LanguageInfo GetBestLanguageAutoGuess() {
            string actualCulture = null;
            string subculture = null;

            try {
                actualCulture = Thread.CurrentThread.CurrentUICulture.Name.ToLower();
                string[] actualCultureArray = Thread.CurrentThread.CurrentUICulture.Name.Split('-');
                actualCulture = actualCultureArray[0].ToLower();

                // Only a dashed name sets a subculture, so "fr" looks for a culture-level match
                // first.
                if (actualCultureArray.Length > 1) {
                    subculture = Thread.CurrentThread.CurrentUICulture.Name.Split('-')[1].ToLower();
                }
            } catch (Exception) {
            }

            LanguageInfo returnLi = this.GetLanguage(actualCulture, subculture, false);
            if (returnLi == null) {
                returnLi = this.GetStandardLanguage();
            }

            if (returnLi == null && this.allLanguages != null && this.allLanguages.Count > 0) {
                returnLi = this.allLanguages[0];
            }

            return returnLi;
        }

        /// <summary>
        /// Reads the saved culture and subculture with exactMatchOnly set, so a stored subculture
        /// that no file provides yields null rather than a near match. A missing culture entry also
        /// yields null.
        /// </summary>
        public LanguageInfo GetLanguage(SettingsKeeper sk) {
            if (sk == null) {
                return null;
            }

            LanguageInfo returnLi = null;
            SettingEntry culture = sk.GetEntry("abcore.abflextrans.culture");
            SettingEntry subculture = sk.GetEntry("abcore.abflextrans.subculture");

            if (culture != null) {
                string subcultureReal = null;

                if (subculture != null) {
                    subcultureReal = subculture.Value;
                }

                returnLi = this.GetLanguage(culture.Value, subcultureReal, true);
            }

            return returnLi;
        }

        public void SaveLanguage(SettingsKeeper sk, LanguageInfo language) {
            if (language == null) {
                return;
            }

            this.SaveLanguage(sk, language.LanguageCultureName, language.LanguageSubcultureName);
        }

        /// <summary>
        /// The subculture entry is written only when non-null, so saving a language without one
        /// leaves any earlier stored subculture in place.
        /// </summary>
        public void SaveLanguage(SettingsKeeper sk, string culture, string subCulture) {
            if (sk == null || culture == null) {
                return;
            }

            sk.SetEntry("abcore.abflextrans.culture", culture);
            if (subCulture != null) {
                sk.SetEntry("abcore.abflextrans.subculture", subCulture);
            }
        }

        /// <summary>
        /// Matching is case-insensitive and runs in tiers: exact culture and subculture, then the
        /// culture with a null or empty subculture, then any file of the culture. With
        /// exactMatchOnly and a non-empty subculture only the first tier runs. E.g. ("de", "AT",
        /// false) with de-DE and de loaded returns de, while with true it returns null.
        /// </summary>
        public LanguageInfo GetLanguage(string culture, string subculture, bool exactMatchOnly) {
            if (culture == null) {
                // A null culture means the standard language; GetStandardLanguage passes "en", so
                // this does not recurse.
                return this.GetStandardLanguage();
            }

            if (subculture != null && !subculture.Equals("")) {
                foreach (LanguageInfo notDefaultInfo in this.allLanguages) {
                    if (notDefaultInfo.LanguageCultureName.ToLower().Equals(culture.ToLower()) && notDefaultInfo.LanguageSubcultureName.ToLower().Equals(subculture.ToLower())) {
                        return notDefaultInfo;
                    }
                }
            }

            if (subculture == null || subculture.Equals("") || !exactMatchOnly) {
                foreach (LanguageInfo notDefaultInfo in this.allLanguages) {
                    if (notDefaultInfo.LanguageCultureName.ToLower().Equals(culture.ToLower())) {
                        if (notDefaultInfo.LanguageSubcultureName == null || notDefaultInfo.LanguageSubcultureName.Equals("")) {
                            return notDefaultInfo;
                        }
                    }
                }

                foreach (LanguageInfo notDefaultInfo in this.allLanguages) {
                    if (notDefaultInfo.LanguageCultureName.ToLower().Equals(culture.ToLower())) {
                        return notDefaultInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads a single file without the directory scan, version selection or AbCore merge that
        /// init performs.
        /// </summary>
        public static LanguageInfo LoadFromFile(string filename) {
            string errorMessage = "";
            return LoadFromFile(filename, ref errorMessage);
        }

        public static LanguageInfo LoadFromFile(string filename, ref string errorMessage) {
            return ExtractFileInfo(new FileInfo(filename), ref errorMessage);
        }

        /// <summary>
        /// Joins FilePath and FileName, adding a backslash when one is missing. A null FilePath
        /// leaves the bare file name, which StreamWriter resolves against the current directory.
        /// </summary>
        public static bool WriteToFile(LanguageInfo li) {
            string path = li.FilePath;
            if (path != null) {
                if (!path.EndsWith(@"\") && !path.EndsWith("/")) {
                    path += @"\";
                }
            }

            return WriteToFile(li, path + li.FileName);
        }

        /// <summary>
        /// Copies the properties back into the special entries before serializing, so the written
        /// file can be read again by ExtractFileInfo. Only the first five translators are stored,
        /// and translator slots beyond the array's length keep whatever entry they already had.
        /// Returns true on success; I/O and serialization exceptions reach the caller.
        /// </summary>
        public static bool WriteToFile(LanguageInfo li, string filename) {
            li.FillCultureByName();

            if (li.Translators.Length > 0) {
                li.Entries["AbFlexTrans.SpecialInfo.Translator1"] = li.Translators[0];
            }

            if (li.Translators.Length > 1) {
                li.Entries["AbFlexTrans.SpecialInfo.Translator2"] = li.Translators[1];
            }

            if (li.Translators.Length > 2) {
                li.Entries["AbFlexTrans.SpecialInfo.Translator3"] = li.Translators[2];
            }

            if (li.Translators.Length > 3) {
                li.Entries["AbFlexTrans.SpecialInfo.Translator4"] = li.Translators[3];
            }

            if (li.Translators.Length > 4) {
                li.Entries["AbFlexTrans.SpecialInfo.Translator5"] = li.Translators[4];
            }

            // The date is written in the current culture's default format.
            li.Entries["AbFlexTrans.SpecialInfo.Language.Date"] = li.DateOfTranslation.ToString();
            li.Entries["AbFlexTrans.SpecialInfo.Language.Culture.Name"] = li.LanguageCultureName;
            li.Entries["AbFlexTrans.SpecialInfo.Language.Name"] = li.LanguageName;
            li.Entries["AbFlexTrans.SpecialInfo.Language.Subculture.Name"] = li.LanguageSubcultureName;
            li.Entries["AbFlexTrans.SpecialInfo.Language.Program"] = li.Program;
            li.Entries["AbFlexTrans.SpecialInfo.Language.Program.Version"] = li.TranslatedForProgramVersion;
            li.Entries["AbFlexTrans.SpecialInfo.Language.Version"] = "" + li.Version;

            XmlSerializer ser = new XmlSerializer(typeof(LanguageInfo));
            using (TextWriter writer = new StreamWriter(filename))
                ser.Serialize(writer, li);
            return true;
        }
    }
}
