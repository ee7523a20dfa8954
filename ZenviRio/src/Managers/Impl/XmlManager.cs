/*
 * Keeps application settings as an in-memory list of entries that is persisted to a single XML
 * file under a per-application folder. An Init overload must run first: it fixes the base folder,
 * creates the subfolders and loads the file if it exists, replacing the list. Lookups filter the
 * list by key, prefix and category. SetEntry and RemoveEntry rebuild the list and write the whole
 * list back through the serialization helper. Load and Save log their failures and make one
 * delayed second attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlbeLix.Serialization;
using ZenviRio.Interfaces;
using log4net;

namespace ZenviRio.Managers.Impl
{
    internal class XmlManager : IManager
    {
        private string applicationName;
        private string appDataFolder;
        /// <summary>
        /// Optional base file name. When it is null or empty, GetFileName builds the name from the
        /// application name instead.
        /// </summary>
        private string _fileName;
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The whole settings set. Load and RemoveEntry replace it wholesale, and
        /// GetAllEntries(null) hands out this very list, so callers can change it directly.
        /// </summary>
        private List<SettingEntry> entries = new List<SettingEntry>();

        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            applicationName = appName;

            // Both folder helpers throw when the special folder is unavailable, so Init throws
            // instead of returning false.
            appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();
            // Returns true when the file is missing, or when it is read successfully.
            return Load();
        }

        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            _fileName = fileName;
            applicationName = appName;

            appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();
            return Load();
        }

        /// <summary>
        /// Uses a caller-given base folder instead of a per-user special folder.
        /// </summary>
        public bool Init(string appName, string directoryPath)
        {
            applicationName = appName;
            // Adds a trailing separator so the fixed subfolder name appends cleanly, e.g. "D:\cfg"
            // becomes "D:\cfg\" and then "D:\cfg\Obrotia\".
            if (!directoryPath.EndsWith("\\"))
                directoryPath += Path.DirectorySeparatorChar;
            appDataFolder = directoryPath;
            InitFolderIfNecessary();
            return Load();
        }

        public bool RemoveSettingsFile(string appName)
        {
            // The path comes from the fields set by Init.
            var fname = GetFileName();

            try
            {
                if (File.Exists(fname))
                {
                    File.Delete(fname);
                }
                // Checks again after deleting, so a file that still exists yields false.
                return !File.Exists(fname); // true = all ok;
            }
            catch (Exception e)
            {
                logger.Warn("Unable to remove settings file '" + fname + "': " + e, e);
            }

            return false;
        }

        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile)
        {
            // Deletes the old file only when overwrite is requested. No new file is written until
            // the next save.
            if (overwriteExistingFile)
                return RemoveSettingsFile(appName);
            return true;
            
        }

        /// <summary>
        /// Returns the first entry whose key matches exactly. A null category matches entries in
        /// any category, while a given category skips entries that have none.
        /// </summary>
        public SettingEntry GetEntry(string key, string category)
        {
            if (key == null)
            {
                return null;
            }
            foreach (var se in entries)
            {
                if (se.Key == null) continue;
                if (category == null)
                {
                    if (!se.Key.Equals(key)) continue;
                    return se;
                }
                else
                {
                    if (se.Category == null) continue;
                    if (se.Category.Equals(category) && se.Key.Equals(key))
                        return se;
                }
            }
            return null;
        }

        /// <summary>
        /// A null pattern matches every key, so (null, null) returns every entry with a non-null
        /// key, in list order, as a new list.
        /// </summary>
        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            List<SettingEntry> matches = new List<SettingEntry>();

            foreach (var se in entries)
            {
                if (se.Key == null) continue;
                if (category == null)
                {
                    if (pattern == null || se.Key.StartsWith(pattern))
                    {
                        matches.Add(se);
                    }
                }
                else
                {
                    if (se.Category == null) continue;
                    if (se.Category.Equals(category))
                        if (pattern == null || se.Key.StartsWith(pattern))
                            matches.Add(se);
                }
            }

            return matches;

        }

        /// <summary>
        /// A null category returns the live list itself rather than a copy. Otherwise it returns a
        /// new list holding the entries of exactly that category.
        /// </summary>
        public List<SettingEntry> GetAllEntries(string category)
        {
            if (category == null)
                return entries;

            List<SettingEntry> matches = new List<SettingEntry>();

            foreach (var se in entries)
            {
                if (se.Category != null)
                    if (se.Category.Equals(category))
                        matches.Add(se);
            }

            return matches;
        }

        public bool SetEntry(SettingEntry se)
        {
            // Removing equal entries first makes a set replace rather than duplicate; what counts
            // as equal depends on SettingEntry.Equals. RemoveEntry already saves, so each set
            // writes the file twice.
            RemoveEntry(se);
            entries.Add(se);
            return Save();
        }

        public bool RemoveEntry(SettingEntry se)
        {
            bool removed = false;
            // A new list is built instead of removing inside the foreach, which would throw on a
            // modified collection.
            List<SettingEntry> remaining = new List<SettingEntry>();
            foreach (var entry in entries)
            {
                if (!entry.Equals(se))
                    remaining.Add(entry);
                if (entry.Equals(se))
                    removed = true;
            }

            entries = remaining;
            // Save runs even when nothing matched. The result is true only if the save succeeded
            // and at least one entry was removed.
            return Save() && removed;
        }

        public bool RemoveEntry(ISettingEntry se)
        {
            // The cast throws InvalidCastException for an ISettingEntry of any other class.
            return RemoveEntry((SettingEntry)se);
        }

        public string GetSettingsFileLocation(bool pathOnly)
        {
            // True gives the folder with its trailing separator; false gives the full file path.
            if (pathOnly)
                return GetFolderName();
            else
                return GetFileName();
        }

        private bool Load()
        {
            var fileName = GetFileName();
            // A missing file is not an error: entries keeps its current contents and Load returns
            // true.
            if (File.Exists(fileName))
            {
                try
                {
                    // entries.GetType() supplies List<SettingEntry> to the helper as the target
                    // type.
                    entries = (List<SettingEntry>)SerializationHelper.Deserialize(entries.GetType(), fileName);
                }
                catch (Exception e)
                {
                    logger.Error("Error when reading setting values for " + applicationName + ": " + e, e);
                    // Waits one second before a single retry. The retry may still replace entries,
                    // but the method returns false either way.
                    System.Threading.Thread.Sleep(1000);
                    try
                    { 
                        entries = (List<SettingEntry>)SerializationHelper.Deserialize(entries.GetType(), fileName);
                    }
                    catch (Exception retryException)
                    {
                        logger.Error("Error when reading setting values for " + applicationName + " for another time: " + retryException, retryException);
                    }
                    
                    return false;
                }
            }

            return true;
        }

        private bool Save()
        {
            Exception saveException = null;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    // Returns the helper's own result from the first attempt.
                    return SerializationHelper.Serialize(entries, GetFileName());
                }
                catch (Exception e)
                {
                    saveException = e;
                    // After a failure, a thread-pool task writes again two seconds later,
                    // serializing whatever entries holds at that moment. Meanwhile this call
                    // returns false at once. Only a failed retry is logged, and it logs the first
                    // exception.
                    System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        try
                        {
                            SerializationHelper.Serialize(entries, GetFileName());
                        }
                        catch (Exception)
                        {
                            logger.Error("Error when saving setting values (tried once more): " + saveException, saveException);
                        }
                    });
                    return false;
                }
            }

            // something wnet wrong
            logger.Error("Error when saving setting values: " + saveException, saveException);
            return false;
        }

        private static string GetLocalAppDataFolder()
        {
            // A trailing backslash is added so that GetFolderName can append subfolders by plain
            // concatenation.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (folder == null)
                throw new Exception("Cannot find locaclappdata settings folder.");

            if (String.IsNullOrEmpty(folder))
                throw new Exception("Cannot find settings folder.");

            if (!folder.EndsWith(@"\"))
                folder += @"\";

            return folder;
        }

        private static string GetAppDataFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            if (folder == null)
                throw new Exception("Cannot find appdata settings folder.");

            if (String.IsNullOrEmpty(folder))
                throw new Exception("Cannot find settings folder.");

            if (!folder.EndsWith(@"\"))
                folder += @"\";

            return folder;
        }

        private string GetFileName()
        {
            // For example, appName "App" with no file name gives
            // <base>Obrotia\App\App.settings.xml.
            if (string.IsNullOrEmpty(_fileName))
                return GetFolderName() + applicationName + ".settings.xml";
            return GetFolderName() + _fileName + ".xml";
        }

        private string GetFolderName()
        {
            // Joins the parts without inserting separators, so appDataFolder must already end with
            // one, which the Init overloads add.
            return appDataFolder + "Obrotia\\" + applicationName + "\\";
        }

        private bool InitFolderIfNecessary()
        {
            // Creates the two folder levels that GetFolderName builds on, the fixed subfolder
            // first and then the application folder.
            string folder = appDataFolder;
            folder += @"Obrotia";

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            folder += @"\" + applicationName;

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return true;
        }
    }
}
