using System;
using System.Collections.Generic;
using System.Globalization;
using ZenviRio.Interfaces;
using ZenviRio.Managers;
using ZenviRio.Managers.Impl;

namespace ZenviRio
{
    /// <summary>
    /// Typed access to the settings of one application, kept by the settings file manager
    /// (XmlManager). Values are stored as invariant strings, dates in round-trip form.
    /// </summary>
    public class SettingsKeeper : IKeyValueStore<SettingEntry>
    {
        private readonly IManager manager;

        /// <summary>
        /// Keeps the settings below directoryPath (portable mode).
        /// </summary>
        public SettingsKeeper(ManagerType type, string appName, string directoryPath)
        {
            manager = CreateManager(type);
            manager.Init(appName, directoryPath);
        }

        /// <summary>
        /// Keeps the settings in the user's local or roaming application data folder.
        /// </summary>
        public SettingsKeeper(ManagerType type, string appName, bool useLocalAppdata)
        {
            manager = CreateManager(type);
            manager.Init(appName, this, useLocalAppdata);
        }

        private static IManager CreateManager(ManagerType type)
        {
            if (type != ManagerType.MANAGER_TYPE_XML)
                throw new NotSupportedException("Only the settings file manager is available, not " + type);
            return new XmlManager();
        }

        /// <summary>
        /// null when the key is missing.
        /// </summary>
        public SettingEntry GetEntry(string key)
        {
            return manager.GetEntry(key, null);
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool SetEntry<T>(string key, T value)
        {
            return Set(key, value);
        }

        public bool Set<T>(string key, T value)
        {
            object boxed = value;
            string text = boxed is DateTime
                ? ((DateTime)boxed).ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(boxed, CultureInfo.InvariantCulture);
            return manager.SetEntry(new SettingEntry { Key = key, Value = text });
        }

        /// <summary>
        /// defaultValue when the key is missing or its value does not convert to T.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            SettingEntry entry = GetEntry(key);
            if (entry == null)
                return defaultValue;
            if (typeof(T) == typeof(DateTime))
                return entry.DateValue.HasValue ? (T)(object)entry.DateValue.Value : defaultValue;
            try
            {
                return (T)Convert.ChangeType(entry.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public List<SettingEntry> GetEntriesThatStartWith(string prefix)
        {
            return manager.GetEntriesThatStartWith(prefix, null);
        }

        public bool RemoveEntry(string key)
        {
            return manager.RemoveEntry(new SettingEntry { Key = key });
        }
    }
}
