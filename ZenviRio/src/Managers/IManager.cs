/*
 * Describes a settings backend. An Init overload fixes the storage location and loads it. After
 * that, entries are read by key, prefix or category and are written or removed one at a time. The
 * settings file can also be located or deleted.
 */
using System.Collections.Generic;
using ZenviRio.Interfaces;

namespace ZenviRio.Managers
{
    internal interface IManager
    {
        bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true);
        bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true);
        bool Init(string appName, string directoryPath);

        bool RemoveSettingsFile(string appName);

        bool CreateNewSettingsFile(string appName, bool overwriteExistingFile);

        SettingEntry GetEntry(string key, string category);

        List<SettingEntry> GetEntriesThatStartWith(string pattern, string category);

        List<SettingEntry> GetAllEntries(string category);

        bool SetEntry(SettingEntry se);

        bool RemoveEntry(SettingEntry se);

        bool RemoveEntry(ISettingEntry se);

        string GetSettingsFileLocation(bool pathOnly);
    }
}
