/*
 * Declares a generic typed key-value store whose entries must expose a string key and a string
 * value.
 */
using System.Collections.Generic;

namespace ZenviRio.Interfaces
{
    public interface IKeyValueStore<E> where E : ISettingEntry
    {
        bool Set<T>(string key, T value);

        T Get<T>(string key, T defaultValue);

        List<E> GetEntriesThatStartWith(string prefix);

        bool RemoveEntry(string key);
    }
}
