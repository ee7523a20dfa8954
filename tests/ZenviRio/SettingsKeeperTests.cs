/*
 * Tests that SettingsKeeper, backed by the file manager, stores settings in the folder it is
 * given, so that a new keeper on that folder reads them back. Also tests that XmlManager keeps
 * entries with the same key apart by category. Every test instance has its own temp folder, which
 * Dispose deletes, and each keeper or manager is opened on it under the name App.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using ZenviRio.Managers.Impl;

namespace Security.Tests.ZenviRio
{
    public class SettingsKeeperTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SettingsKeeperTests-" + Guid.NewGuid());

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ValuesSurviveInTheOwnFolder()
        {
            var keeper = new SettingsKeeper(ManagerType.FileManager, "App", dir);
            // The sub-second ticks and the Local kind must both survive the round trip for the
            // equality checks below to hold.
            var when = new DateTime(2024, 2, 29, 13, 14, 15, DateTimeKind.Local).AddTicks(1234);
            keeper.SetEntry("s", "old");
            keeper.SetEntry("s", "text");
            keeper.SetEntry("b", true);
            keeper.SetEntry("d", when);
            keeper.Set("i", 42);

            // A second keeper on the same folder sees only what the first one saved.
            var again = new SettingsKeeper(ManagerType.FileManager, "App", dir);
            Assert.Equal("text", again.GetValue("s", ""));
            Assert.True(again.GetValue("b", false));
            Assert.Equal(when, again.GetEntry("d").DateValue);
            // SettingsHub.FirstInstallDateTime reads dates this way
            Assert.Equal(when, DateTime.Parse(again.GetValue("d", (string)null), CultureInfo.InvariantCulture));
            Assert.Equal(42, again.Get("i", 0));
            // The stored value "text" is not an integer, so the given default 7 comes back.
            Assert.Equal(7, again.Get("s", 7));
            Assert.Null(again.GetValue("missing", (string)null));
            // Only s starts with s; b, d and i do not.
            Assert.Single(again.GetEntriesThatStartWith("s"));

            Assert.True(again.RemoveEntry("s"));
            // A second removal finds nothing and returns false.
            Assert.False(again.RemoveEntry("s"));
            Assert.Null(new SettingsKeeper(ManagerType.FileManager, "App", dir).GetEntry("s"));
            // All the keys end up in one file named with App, somewhere under the folder.
            Assert.Single(Directory.GetFiles(dir, "*App.settings.xml", SearchOption.AllDirectories));
        }

        [Fact]
        public void CategoriesKeepEntriesApart()
        {
            var manager = new XmlManager();
            manager.Init("App", dir);
            manager.SetEntry(new SettingEntry { Key = "ui.color", Value = "red" });
            // This entry uses the same key as above but in category dark, so both entries exist
            // side by side.
            manager.SetEntry(new SettingEntry { Key = "ui.color", Value = "blue", Category = "dark" });
            manager.SetEntry(new SettingEntry { Key = "ui.size", Value = "2", Category = "dark" });
            manager.SetEntry(new SettingEntry { Key = "other", Value = "x" });
            Assert.Equal(2, manager.GetEntriesThatStartWith("ui.", "dark").Count);
            Assert.Equal(2, manager.GetAllEntries("dark").Count);
            Assert.Equal("blue", manager.GetEntry("ui.color", "dark").Value);

            var keeper = new SettingsKeeper(ManagerType.FileManager, "App", dir);
            // Without a category, the keeper's prefix search counts entries from every category:
            // the two in dark plus the uncategorized one.
            Assert.Equal(3, keeper.GetEntriesThatStartWith("ui.").Count);
            Assert.Equal("red", keeper.GetValue("ui.color", ""));
            // Removal takes out one entry, the uncategorized one, so the next lookup finds the
            // dark entry.
            Assert.True(keeper.RemoveEntry("ui.color"));
            Assert.Equal("blue", keeper.GetValue("ui.color", ""));
        }
    }
}
