/*
 * Describes one setting as a mutable string key and string value.
 */
namespace ZenviRio.Interfaces
{
    public interface ISettingEntry
    {
        string Key { get; set; }

        string Value { get; set; }
    }
}
