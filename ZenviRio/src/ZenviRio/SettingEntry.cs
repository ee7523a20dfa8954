using System;
using System.Globalization;
using ZenviRio.Interfaces;

namespace ZenviRio
{
    /// <summary>
    /// One stored setting. Two entries are equal when key and category match, so storing an entry
    /// replaces the one with the same key and category.
    /// </summary>
    public class SettingEntry : ISettingEntry
    {
        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// null means no category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The value read as a date (round-trip or invariant form); null when it is none.
        /// </summary>
        public DateTime? DateValue
        {
            get
            {
                DateTime date;
                if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                    return date;
                return null;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as SettingEntry;
            return other != null && Key == other.Key && Category == other.Category;
        }

        public override int GetHashCode()
        {
            return (Key ?? "").GetHashCode() ^ (Category ?? "").GetHashCode();
        }
    }
}
