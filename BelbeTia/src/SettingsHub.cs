/*
 * Gives static access to application settings, storage paths, the UI language, license data and
 * logging. Keeper builds a file-backed SettingsKeeper under a lock the first time it is read. It
 * uses the application directory when a portable marker file is present. On that first build it
 * compares the stored version and license entries with the running ones, raises the change events,
 * and then writes the new values. Language, BugReporter, Affiliate and the install-date properties
 * read and write through Keeper, so whichever is used first triggers that bookkeeping. The log
 * overloads turn a message and the caller's stack frame into one line, which logFinal sends to the
 * console or the logger and keeps in a LogHistory queue of at most 50 entries.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using AbFlexTrans;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using AlbeLix;
using AlbeLix.Enums;
using BelbeTia.Properties;
using AbBugReporter;
using BelbeTia.Tools.Updating;
using ZenviRio;
using ZenviRio.Interfaces;
using ZenviRio.Managers;

namespace BelbeTia
{
    /// <summary>
    /// Mostly static; the only instance state is UpdateableInfoVersion, which is reached through
    /// Instance.
    /// </summary>
    public class SettingsHub
    {
        private static SettingsKeeper _sk;

        /// <summary>
        /// Keeper records this value on its first build and compares it with the stored one, so it
        /// must be set before the first Keeper access for a license change to be reported.
        /// </summary>
        public static LicenseTypeEnum LicenseType = LicenseTypeEnum.LITE;

        public static Dictionary<string, string> S_OtherSettings = new Dictionary<string, string>();

        // BelbeTia

        /// <summary>
        /// Property, welche die benutzerdefinierten Settings des Projekts zur Verfügung stellt, erfordert Settings.Designer!
        /// </summary>
        public static global::BelbeTia.Properties.Settings AppSettings
            {
            get
                {
                return global::BelbeTia.Properties.Settings.Default;
                }
            }

        public static bool IsPortable
            {
            get
                {
                // Computed again on every read: each call checks the file system for the marker
                // file.
                return SettingsHub.CheckPortable();
                }
            }

        /// <summary>
        /// SettingsKeeper, der in W.S.SettingsKeeper gehaltenen Settings
        /// </summary>
        public static SettingsKeeper Keeper
            {
            get
                {
                // Fast path without the lock once initialisation has finished; otherwise the check
                // is repeated inside the lock so only one thread builds the keeper.
                if (!_skReady)
                {
                    lock (_skLock)
                    {
                        // Also guards a re-entrant read: FirstInstallDateTime, called below while
                        // the lock is held, reads Keeper again. Monitor locks are re-entrant and
                        // _sk is already assigned, so that nested read just returns _sk.
                        if (_sk == null)
                        {
                            // Portable mode puts the settings file beside the executable;
                            // otherwise the keeper is built with the application name and the flag
                            // true.
                            if (CheckPortable())
                            {
                                _sk = new SettingsKeeper(ManagerType.FileManager, AppSettings.AppName, GetAppDirectory());
                            }
                            else
                            {
                                _sk = new SettingsKeeper(ManagerType.FileManager, AppSettings.AppName, true);
                            }

                            // AppVersion is passed as the default, so a store without this key is
                            // treated like the running version and raises no version event.
                            string latestInitializedVersion = _sk.GetValue("SettingKey_latestInitializedVersion", AppSettings.AppVersion);

                            if (latestInitializedVersion != AppSettings.AppVersion)
                            {
                                // eine (neuere) Version wird zum ersten Mal gestartet
                                InvokeOnNewerVersionNumberInstalledWhenInitializing(new StringChangeEventArgs(latestInitializedVersion, AppSettings.AppVersion));

                                // das heruntergeladene Sprachpaket wird nun geloescht:
                                DeleteDownloadedLangFiles();
                            }
                            else
                            {
                                // es liegt keine neuere Version vor

                                if (latestInitializedVersion == null)
                                {
                                    // eine neue W-Sk-Datei wird im Moment instaliert: Schreibe in diese das Installationsdatum
                                    _sk.SetEntry("SettingKey_InstallDateTime", SettingsHub.FirstInstallDateTime);
                                }
                            }

                            // Event feuern, bevor neues LicenseType in .sk geschrieben wird
                            string newLicense = LicenseType.ToString();
                            // Same pattern as the version check: a missing entry defaults to the
                            // current license and so counts as unchanged. Example: stored "LITE",
                            // running "SHARE" raises the event with Before "LITE" and After
                            // "SHARE".
                            string originalLicense = _sk.GetValue("SettingKey_latestInitializedLicense", newLicense);

                            if (originalLicense != newLicense)
                            {
                                InvokeOnDifferentLicenseTypeInstalledWhenInitializing(new StringChangeEventArgs(originalLicense, newLicense));
                            }

                            // Eintrag in .Sk
                            _sk.SetEntry("SettingKey_latestInitializedVersion", SettingsHub.AppSettings.AppVersion);

                            _sk.SetEntry("SettingKey_latestInitializedLicense", newLicense);
                            // Set only after all entries are written. Because the field is
                            // volatile, a thread on the unlocked fast path never sees a keeper
                            // whose bookkeeping is still running.
                            _skReady = true;
                        }
                    }// end lock
                }

                return _sk;
                }
            // Assigning a keeper marks it ready and skips the version and license bookkeeping.
            // Assigning null makes the next read build and check a new keeper.
            set
                {
                lock (_skLock)
                {
                    _sk = value;
                    _skReady = value != null;
                }
                }
            }

        private static readonly object _skLock = new object();

        /// <summary>
        /// True once Keeper's initialisation has finished; until then every reader takes the lock,
        /// so other threads wait for it instead of using a keeper that is still being set up.
        /// </summary>
        private static volatile bool _skReady;

        /// <summary>
        /// Builds the non-portable local lang folder path itself instead of calling
        /// GetLocalAppDataLangPath. It deletes only the files directly in that folder, not
        /// subfolders, and does nothing if the folder is missing.
        /// </summary>
        private static void DeleteDownloadedLangFiles()
        {
            var appDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Abelssoft\" + SettingsHub.AppSettings.AppName + @"\lang");
            if (appDirectory.Exists)
            {
                foreach (var file in appDirectory.GetFiles())
                {
                    file.Delete();
                }
            }
        }

        public static event EventHandler OnNewerVersionNumberInstalledWhenInitializing;

        public static void InvokeOnNewerVersionNumberInstalledWhenInitializing(StringChangeEventArgs e)
        {
            // Copies the delegate into a local first, so an unsubscribe between the null check and
            // the call cannot leave a null invocation. The sender is always null.
            EventHandler ha = OnNewerVersionNumberInstalledWhenInitializing;
            if (ha != null)
            {
                ha(null, e);
            }
        }

        public static event EventHandler OnDifferentLicenseTypeInstalledWhenInitializing;

        public static void InvokeOnDifferentLicenseTypeInstalledWhenInitializing(StringChangeEventArgs e)
        {
            EventHandler ha = OnDifferentLicenseTypeInstalledWhenInitializing;
            if (ha != null)
            {
                ha(null, e);
            }
        }

        /// <summary>
        /// Collects user, language, version, license, affiliate, pointer size, directories and OS.
        /// With writeToLogDirectly each line goes through log and so gets caller metadata and the
        /// logging switch. Otherwise the lines go straight into LogHistory.
        /// </summary>
        public static void AddSystemInfosToLogHistory(bool writeToLogDirectly = false)
        {
            try
            {
                string userName = Tools.ApplicationHelper.GetUserName(false);
                string loggedInUserName = Tools.ApplicationHelper.GetLoggedInUserName(false);
                if (writeToLogDirectly)
                {
                    // _processName is filled only once IsInDesignMode or IsInUnitTestMode has run;
                    // before that, the concatenation prints an empty name.
                    log("Current Process Name: " + _processName);
                    log(string.Format("Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} LoggedInUserName: {7} IntPointerSize: {8}",
                                      SettingsHub.Language,
                                      SettingsHub.AppSettings.AppName,
                                      SettingsHub.AppSettings.AppVersion,
                                      SettingsHub.LicenseType,
                                      Affiliate,
                                      SettingsHub.AppSettings.HudsonBuildID,
                                      userName,
                                      loggedInUserName,
                                      IntPtr.Size));
                    log(string.Format("Working directory / App Directory: {0} / {1}", Environment.CurrentDirectory, GetAppDirectory()));
                    log(string.Format("OS: {0}", WindowsVersionInfo.VersionString));
                }
                else
                {
                    // These enqueues bypass logFinal, so the 50-entry trimming happens only on the
                    // next logFinal call.
                    LogHistory.Enqueue("Current Process Name: " + _processName);
                    LogHistory.Enqueue(string.Format("Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} LoggedInUserName: {7} IntPointerSize: {8}",
                                                     SettingsHub.Language,
                                                     SettingsHub.AppSettings.AppName,
                                                     SettingsHub.AppSettings.AppVersion,
                                                     SettingsHub.LicenseType,
                                                     Affiliate,
                                                     SettingsHub.AppSettings.HudsonBuildID,
                                                     userName,
                                                     loggedInUserName,
                                                     IntPtr.Size));
                    LogHistory.Enqueue(string.Format("Working directory / App Directory: {0} / {1}", Environment.CurrentDirectory, GetAppDirectory()));
                    LogHistory.Enqueue(string.Format("OS: {0}", WindowsVersionInfo.VersionString));
                }
            }
            catch (Exception e)
            {
                // Any failure while gathering the data (reading Language or Affiliate can
                // initialise Keeper) logs only the stack trace, and the remaining lines are
                // skipped.
                log(e.StackTrace);
            }
        }

        // AbFlexTrans

        public static AbFlexTrans.AbFlexTrans AbFlexTrans
            {
            get
                {
                // Created on first use with the local app data path, so this can throw if AppName
                // is empty outside the designer.
                if (_abFlexTrans == null)
                {
                    _abFlexTrans = new AbFlexTrans.AbFlexTrans(SettingsHub.GetLocalAppDataPath());
                }
                return _abFlexTrans;
                }
            set
                {
                _abFlexTrans = value;
                }
            }

        private static AbFlexTrans.AbFlexTrans _abFlexTrans;

        public static LanguageInfo Language
            {
            get
                {
                // Resolved once and then cached. The order is the stored name, then the auto
                // guess, then an empty LanguageInfo, so the getter never returns null.
                if (s_language == null)
                {
                    if (Keeper != null)
                    {
                        // An empty or unknown stored name makes GetLanguage return null, which
                        // falls through to the auto guess.
                        s_language = GetLanguage(Keeper.GetValue("Language", ""));
                    }

                    if (s_language == null)
                    {
                        s_language = AbFlexTrans.GetBestLanguageAutoGuess(); // der Default, verlangt nach Keeper != null
                    }

                    if (s_language == null)
                    {
                        s_language = new LanguageInfo(); // authentischer Fallback
                    }
                }
                return s_language;
                }
            set
                {
                // A null value is ignored, and so is a language whose FileName equals the current
                // one; neither case stores anything, raises the event or changes the cultures.
                if (value != null && (
                    s_language == null ||
                    s_language.FileName != value.FileName))
                {
                    s_language = value;
                    // The language is persisted by LanguageName, which is the key GetLanguage
                    // matches on the next start.
                    Keeper.SetEntry("Language", value.LanguageName);
                    // The sender passed to handlers is the new LanguageInfo, not the hub.
                    InvokeCurrentLanguageChanged(value, EventArgs.Empty);

                    // und das Ganze auch für die .NET Objekte Thread.CurrentThread.CurrentCulture und Thread.CurrentThread.CurrentUICulture umsetzen,
                    // welche sonst bei jedem Start durch .NET auf den Wert von Windows gesetzt werden. 
                    // Dieser auf unsere Sprachen gemappte Wert hat ferner Auswirkungen auf das .NET- DateTime.ToString()-Verhalten und die Resource-Zugriffe,
                    // darum wird er in W auch initial gesetzt für den Start, dann werden auch die DateTime.ToString- Aufrufe korrekt sein
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Language.LanguageCultureName);
                    // Language now returns the value just assigned, so both cultures come from its
                    // LanguageCultureName; a name .NET does not know makes the CultureInfo
                    // constructor throw after the change has already been stored.
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Language.LanguageCultureName);
                }
                }
            }

        public static AbBugReporter.BugReportManager s_bugReporter = null;

        public static AbBugReporter.BugReportManager BugReporter
            {
            get
                {
                // Created lazily on first access, which can trigger both Keeper initialisation and
                // Language resolution.
                return s_bugReporter ?? (s_bugReporter = new BugReportManager(AppSettings.AppName, VersionFloat, LicenseType, Language, Keeper, true, false));
                }
            }

        public static string Affiliate
            {
            get
                {
                // Computed once and cached; a later change to LicenseType does not alter a
                // non-empty cached value.
                if (string.IsNullOrEmpty(_affiliate))
                {
                    if (!string.IsNullOrEmpty(AppSettings.OverrideAffiliate))
                    {
                        _affiliate = AppSettings.OverrideAffiliate;
                    }
                    else
                    {
                        // LITE and SHARE use the bare application name; any other license type
                        // appends its enum name. For example, AppName "X" with a type named Y
                        // gives "XY".
                        if ((SettingsHub.LicenseType == LicenseTypeEnum.LITE) ||
                            (SettingsHub.LicenseType == LicenseTypeEnum.SHARE))
                        {
                            _affiliate = AppSettings.AppName;
                        }
                        else
                        {
                            _affiliate = AppSettings.AppName + SettingsHub.LicenseType;
                        }
                    }
                }
                return _affiliate;
                }
            }

        public static string VersionInfo
            {
            get
                {
                // With build metadata present, the result looks like "Version 2.1,57,1234,88";
                // without it, only the bare AppVersion such as "2.1" is returned.
                if (!string.IsNullOrEmpty(AppSettings.HudsonSVNRevision))
                {
                    return string.Format("Version {0},{1},{2},{3}",
                                         AppSettings.AppVersion,
                                         AppSettings.HudsonBuildNumber,
                                         AppSettings.HudsonSVNRevision,
                                         AppSettings.HudsonBuildID);
                }
                return AppSettings.AppVersion;
                }
            }

        // Event Handler
        public static event EventHandler OnHigherUpdateableInfoVersionNumber;

        public static void InvokeOnHigherUpdateableInfoVersionNumber(StringChangeEventArgs e)
        {
            EventHandler ha = OnHigherUpdateableInfoVersionNumber;
            if (ha != null)
            {
                ha(null, e);
            }
        }

        /// <summary>
        /// Instance field, so it is reached through Instance, while the change event it raises is
        /// static.
        /// </summary>
        private int _updateableInfoVersion; // Achtung, diese Version ist nichts mit der W-Version, oder der Infovservionsnummer auf dem WebServer zu tun, und ist daher auch nicht zu verwechseln!

        public int UpdateableInfoVersion
            {
            get { return _updateableInfoVersion; }
            set
                {
                // Fires only on an actual change. Example: going from 3 to 4 raises the event with
                // Before "3" and After "4", both formatted with the invariant culture.
                if (value != _updateableInfoVersion)
                {
                    var versionChange = new StringChangeEventArgs(_updateableInfoVersion.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture));
                    _updateableInfoVersion = value;
                    InvokeOnHigherUpdateableInfoVersionNumber(versionChange);
                }
                }
            }

        // nun noch eine statische Property, wegen Abwärts- und aus W2-Aufruf-Kompatibilität
        public static float VersionFloat
            {
            get
                {
                // Returns 0 when no version is set.
                if (AppSettings == null || String.IsNullOrEmpty(AppSettings.AppVersion))
                {
                    return 0;
                }
                // AppVersion must be a single decimal number such as "2.5"; a dotted version like
                // "2.5.1" makes Single.Parse throw a FormatException.
                return Single.Parse(AppSettings.AppVersion, new CultureInfo("en-US").NumberFormat); // de-Format soll nicht geparsed werden
                }
            }

        public static event EventHandler CurrentLanguageChanged;

        public static void InvokeCurrentLanguageChanged(LanguageInfo lang, EventArgs e)
        {
            EventHandler ha = CurrentLanguageChanged;
            if (ha != null)
            {
                ha(lang, e);
            }
        }

        /// <summary>
        /// Liefert die jeweilige LanguageInfo aus dem angegebenen Namen
        /// </summary>
        /// <param name="languagename"></param>
        /// <returns></returns>
        public static LanguageInfo GetLanguage(string languagename)
        {
            LanguageInfo lang = null;
            // Scans a snapshot of all languages. If several share the name, the last match wins.
            // It returns null for an unknown or empty name, which the Language getter relies on.
            foreach (LanguageInfo langinfo in AbFlexTrans.AllLanguages.ToArray())
            {
                if (langinfo.LanguageName == languagename)
                {
                    lang = langinfo;
                }
            }
            return lang;
        }

        /// <summary>
        /// Liefert die LanguageInfos aus der verfügaren Languages.
        /// </summary>
        /// <returns></returns>
        public static LanguageInfo[] GetLanguages()
        {
            return AbFlexTrans.AllLanguages.ToArray();
        }

        /// <summary>
        /// Liefert den Pfad zum %localappdata% inkl. Settingsordner
        /// </summary>
        /// <returns>Den lokalen AppData-Ordner + Settings</returns>
        public static string GetLocalAppDataPath()
        {
            // Inside the designer an empty AppName is tolerated so design surfaces still load.
            if (!SettingsHub.IsInDesignMode && string.IsNullOrEmpty(SettingsHub.AppSettings.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }

            if (CheckPortable())
            {
                // The result always ends with a backslash, which GetLocalAppDataLangPath relies on
                // when it appends "lang\".
                return string.Format(@"{0}\BelbeTia\", GetAppDirectory());
            }

            return string.Format(@"{0}\Abelssoft\{1}\",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                SettingsHub.AppSettings.AppName);
        }

        /// <summary>
        /// Liefert den Pfad zum "%appdata%" inkl. Datenordner
        /// </summary>
        /// <returns>den AppData-Ordener + Settings</returns>
        public static string GetAppDataPath()
        {
            // Same AppName rule as GetLocalAppDataPath, but the result is based on the roaming
            // ApplicationData folder, or on the AppData subfolder in portable mode.
            if (!SettingsHub.IsInDesignMode && string.IsNullOrEmpty(SettingsHub.AppSettings.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }

            if (CheckPortable())
            {
                return string.Format(@"{0}\AppData\", GetAppDirectory());
            }

            return string.Format(@"{0}\Abelssoft\{1}\",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                SettingsHub.AppSettings.AppName);
        }

        public static string GetLocalAppDataLangPath()
        {
            return GetLocalAppDataPath() + @"lang\";
        }

        /// <summary>
        /// Liefert den Pfad zur Logdatei in
        /// </summary>
        /// <returns></returns>
        public static string GetLogFilePath()
        {
            // Points into the same folder as GetAppDataPath, but without the AppName check.
            if (CheckPortable())
            {
                return String.Format(@"{0}\AppData\logfile.log", GetAppDirectory());
            }
            else
            {
                return String.Format(@"{0}\Abelssoft\{1}\logfile.log", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SettingsHub.AppSettings.AppName);
            }
        }

        public static string GetAppDirectory()
        {
            /*
             * Mit Assembly.GetEntryAssembly() kann der Ort bzw. Aufrufpfad der EXE-Datei rausgefunden werden.
             * Wichtig bei Plugins, da sich hier der Pfad ändert, AppDomain.CurrentDomain.BaseDirectory
             * liefert eine Fehlanzeige bei Plugins und bei NUnit-Tests
            */
            var executingAssembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can be null when the process was not started from a managed
            // executable, for example in some test hosts; the AppDomain base directory is used
            // then.
            if (executingAssembly == null)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.GetDirectoryName(executingAssembly.Location);
        }

        public static bool AutomaticUpdatesEnabled
            {
            get
                {
                // Defaults to enabled when the key has never been written.
                return Keeper.GetValue("AutomaticUpdatesEnabled", true);
                }
            set
                {
                Keeper.SetEntry("AutomaticUpdatesEnabled", value);
                }
            }

        // Statics

        // Logging

        public static string loggingFormat = @"[{0} {1}.{2}]: {3}";
        /// <summary>
        /// Used with two arguments, the method name and the message, for example "[Method Save]:
        /// done".
        /// </summary>
        public static string loggingFormatWithoutMetadata = @"[Method {0}]: {1}";
        /// <summary>
        /// new StackFrame(n) skips n frames counted from the current method, which is frame 0, so
        /// each log overload that creates a frame looks past itself and one further frame.
        /// </summary>
        private static int stackPeek = 2; // Framework-Mathode und aufrufende log()-Methode
        private static string _processName = null;

        /// <summary>
        /// Returns true if we are inside Visual Studio designer
        /// </summary>
        public static bool IsInDesignMode
            {
            get
                {
                // The lowercased, trimmed process name is cached once and shared with
                // IsInUnitTestMode and the system-info output.
                if (_processName == null)
                {
                    var process = Process.GetCurrentProcess();
                    _processName = process.ProcessName.ToLower().Trim();
                    process.Dispose();
                }
                return (_processName.ToLower().Trim() == "devenv" || _processName.ToLower().Trim() == "xdesproc");
                }
            }

        public static bool IsInUnitTestMode
            {
            get
                {
                if (_processName == null)
                {
                    var process = Process.GetCurrentProcess();
                    _processName = process.ProcessName.ToLower().Trim();
                    process.Dispose();
                }
                // Matches any process whose name contains the test agent name, or exactly the
                // named task runner.
                return (_processName.ToLower().Trim().Contains("nunit-agent") || _processName.ToLower().Trim() == "jetbrains.resharper.taskrunner.clr4.msil");
                }
            }

        public static bool _loggingTurnedOn = true;

        public static bool LoggingTurnedOn
            {
            get
                {
                return _loggingTurnedOn;
                }
            set
                {
                _loggingTurnedOn = value;
                }
            }

        /// <summary>
        /// Appends the message after the given parameters and formats them with
        /// loggingFormatWithoutMetadata, so parameters[0] fills {0} and the message fills {1}.
        /// Example: log("saved", "Save") gives "[Method Save]: saved"; extra parameters are
        /// ignored. The result then goes to the StackFrame overload.
        /// </summary>
        public static void log(string tobeloggedstring, params string[] parameters)
        {
            // Ziel: Aufrufer dieser Methode (derer log) erkennen -> StackFrame
            StackFrame sf = new StackFrame(stackPeek);

            // die Parameter um die zu loggende Option erweitern
            int newsize = parameters.Length + 1;
            // Array.Resize swaps the local reference for a larger copy; the message is placed in
            // the last slot.
            Array.Resize(ref parameters, newsize);
            parameters[newsize - 1] = tobeloggedstring;

            // den zu loggenden String bilden
            var result = String.Format(loggingFormatWithoutMetadata, parameters);

            // ... und loggen
            log(result, sf, false);
        }

        public static void log(Exception ex)
        {
            // Ziel: Aufrufer dieser Methode (derer log) erkennen -> StackFrame
            StackFrame sf = new StackFrame(stackPeek);

            // Forced into the log file even when LoggingTurnedOn is false, both for the type and
            // message and for the stack trace.
            log(ex.GetType() + ", " + ex.Message, sf, true);
            log(ex.StackTrace, sf, true);
        }

        /// <summary>
        /// Does nothing; it only gives a parameterless log() call something to bind to.
        /// </summary>
        public static void log()
        {
        }

        public static void log(string s)
        {
            // Ziel: Aufrufer dieser Methode (derer log) erkennen -> StackFrame
            StackFrame sf = new StackFrame(stackPeek);

            // A string[] argument binds to the params overload, so the caller's method name
            // becomes {0} and s becomes {1}.
            log(s, new[] { sf.GetMethod().Name });
        }

        /// <summary>
        /// Without a stack frame, s is passed on unchanged.
        /// </summary>
        public static void log(string s, StackFrame callingStackFrame = null, bool forceWritingInLogFile = false)
        {
            // der zu loggende String
            if (callingStackFrame != null)
            {
                string methodName = callingStackFrame.GetMethod().Name;
                int lineNumber = callingStackFrame.GetFileLineNumber();
                Type type = callingStackFrame.GetMethod().DeclaringType;
                // The line number is 0 when no debug symbols are available; then the shorter
                // method-only format is used.
                if (lineNumber == 0)
                {
                    // wird von W3 software in Batch-ScriptLines ausgewertet, darum Formatanpassung in der loggingFormatWithoutMetadata von W3 software:
                    s = String.Format(loggingFormatWithoutMetadata, methodName, s);
                }
                else
                {
                    s = String.Format(loggingFormat, lineNumber, type, methodName, s);
                }
            }

            // Log-Option enthalten?
            logFinal(s, forceWritingInLogFile);
        }

        private static void logFinal(string s, bool forceWritingInLogFile = false)
        {
            // In the designer, output goes to the console only and is not added to LogHistory.
            if (SettingsHub.IsInDesignMode)
            {
                System.Console.WriteLine(s);
            }
            else
            {
                if (SettingsHub.LoggingTurnedOn | forceWritingInLogFile)
                {
                    // The logger is set up lazily on the first message that is due to be written.
                    // If setup throws, the message is dropped entirely, including from LogHistory.
                    if (Log.Logger == null) // not initialized yet
                    {
                        DateTime before = DateTime.Now;
                        try
                        {
                            Log.InitLogging(typeof(SettingsHub));
                        }
                        catch (System.Exception)
                        {
                            return;
                        }
                        Log.Logger.Info(@"Logger initialized");
                        DateTime after = DateTime.Now;
                        // Records how long setup took, in whole milliseconds.
                        Log.Logger.Info(@"Initialization of log4net took " + ((int)(after - before).TotalMilliseconds).ToString() + @" milliseconds");
                    }
                }

                if (SettingsHub.LoggingTurnedOn | forceWritingInLogFile)
                {
                    if (Log.Logger != null)
                    {
                        Log.Logger.Debug(s);
                    }
                }

                // Trimming before enqueueing keeps at most 50 entries: with 50 present, one is
                // dequeued to 49 and the new one brings it back to 50.
                lock (LogHistory)
                {
                    // die letzten 50 Eintraege sollen im LogHistory gehalten werden
                    if (LogHistory.Count > 49)
                    {
                        LogHistory.Dequeue();
                    }
                    LogHistory.Enqueue(s);
                }
            }
        }

        /// <summary>
        /// Alle vorher nicht entsprechend bearbeiteten .log-Eintraege
        /// </summary>
        public static Queue<string> LogHistory = new Queue<string>();

        public static SettingsHub Instance
            {
            get
                {
                // Any call to the public constructor replaces the instance returned here.
                return _instance ?? (_instance = new SettingsHub());
                }
        }

        public SettingsHub()
        {
            _instance = this;
        }

        public static SettingsHub _instance = null;

        private static AbFlexTrans.LanguageInfo s_language = null;
        
        private static string ProgramFilesx86()
        {
            // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
            // 32-bit process on 64-bit Windows; in both cases the 32-bit program folder is
            // ProgramFiles(x86).
            if ((8 == IntPtr.Size) || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        private static bool CheckPortable()
        {
            // Portable mode needs the abportable.txt marker beside the executable, and the
            // directory must be inside neither Program Files folder. The comparison is a
            // case-sensitive substring test on the path.
            string textfilepath = Path.Combine(GetAppDirectory(), "abportable.txt");
            
            // darf nicht im Programmfiles stehen
            if (File.Exists(textfilepath) && (!textfilepath.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)) && !textfilepath.Contains(ProgramFilesx86())))
            {
                return true;
            }
            
            return false;
        }

        private static string _affiliate;

        public static DateTime FirstInstallDateTime
            {
            get
                {
                // A missing or empty entry is treated as a first run.
                string dateTimeStringInvariant = Keeper.GetValue("SettingKey_InstallDateTime", (string) null);

                if (string.IsNullOrEmpty(dateTimeStringInvariant))
                {
                    DateTime now = DateTime.Now;
                    // Stores the current time at once, so later reads return this same moment, up
                    // to the whole seconds the invariant format keeps.
                    FirstInstallDateTime = now;
                    return now;
                }

                // Parsed with the invariant culture to match the setter, so the stored text does
                // not depend on the user's locale.
                return DateTime.Parse(dateTimeStringInvariant, CultureInfo.InvariantCulture);
                }
            set
                {
                string dateTimeStringInvariant = value.ToString(CultureInfo.InvariantCulture);
                Keeper.SetEntry("SettingKey_InstallDateTime", dateTimeStringInvariant);
                }
            }

        public static int InfoProviderVersion
            {
            get
                {
                // Goes through InfoProvider, which returns the shared UpdateableInfoProvider
                // instance.
                return InfoProvider.InfoVersion;
                }
            }

        public static UpdateableInfoProvider InfoProvider
            {
            get
                {
                return UpdateableInfoProvider.Instance;
                }
            }

        public static IKeyValueStore<SettingEntry> Store
            {
            get
                {
                // Returns the keeper itself as a key-value store, so reading Store also triggers
                // Keeper initialisation.
                return Keeper; // im Falle von SettingsKeeper sind die IKeyValueStore-Methoden entsprechend vom Typ SettingsEntry implementiert
                }
            }

        /// <summary>
        /// Get the date of the first call of this method since the update. Useful for updatescreen and reminding.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetVersionInstallDate()
        {
            var installDateEntry = SettingsHub.Keeper.GetEntry("UpdaterInstallDate");
            var lastInstalledVersion = SettingsHub.Keeper.GetValue("UpdaterInstallVersion", "");

            // A new date is recorded when no version is stored, when the stored version differs
            // from the running one, or when the date entry is missing or has no date. Example:
            // stored "1.0" while running "1.1" stores now and "1.1" and returns now; later calls
            // return that stored date.
            if (string.IsNullOrEmpty(lastInstalledVersion) ||
                !(lastInstalledVersion.Equals(SettingsHub.AppSettings.AppVersion)) ||
                installDateEntry == null ||
                (!installDateEntry.DateValue.HasValue)) //Update
            {
                var now = DateTime.Now;
                SettingsHub.Keeper.SetEntry("UpdaterInstallDate", now);
                SettingsHub.Keeper.SetEntry("UpdaterInstallVersion", SettingsHub.AppSettings.AppVersion);
                return now;
            }

            return installDateEntry.DateValue.Value;
        }

        /// <summary>
        /// Carries the old and new values as strings. The events above are declared as
        /// EventHandler, so handlers receive it as EventArgs and must cast it.
        /// </summary>
        public class StringChangeEventArgs : EventArgs
        {
            // ReSharper disable once MemberCanBePrivate.Global
            public string Before { get; set; }
            // ReSharper disable once MemberCanBePrivate.Global
            public string After { get; set; }

            public StringChangeEventArgs(string before, string after)
            {
                Before = before;
                After = after;
            }
        }

        public delegate void StringChangeEventHandler(StringChangeEventArgs changedStrings);
    }

    /// <summary>
    /// Attribute that attaches German text to a member through Value.
    /// </summary>
    public class GermanAttribute : Attribute
    {
        /// <summary>
        /// Shared language descriptor for German, with culture name "de" and display name "German
        /// [de]".
        /// </summary>
        public static readonly LanguageInfo LanguageInfo = new LanguageInfo { LanguageCultureName = @"de", LanguageName = @"German [de]" };

        public GermanAttribute(string germanTranslation)
        {
            Value = germanTranslation;
        }

        public string Value { get; set; }
    }
}
