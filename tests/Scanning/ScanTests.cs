/*
 * Plants browser hijacks, shortcuts, autostart entries and system leftovers under unique names,
 * scans them with CrapSource or AutostartScanner, and checks what is found and what removal
 * undoes. Every registry item is paired with a DeleteKeyAtEnd or DeleteValueAtEnd call, and files
 * go under ScanningEnvironment folders, so leftovers go even when a test fails. Scan and
 * ScanAutostart make the asynchronous scanners blocking by waiting on their completion events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MalwareTerminator.Entities;
using MalwareTerminator.Scanner;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using TTCommons.Utils;
using Xunit;

namespace Security.Tests.Scanning
{
    [Collection("Scanning")]
    public class ScanTests
    {
        /// <summary>
        /// Target of the written shortcuts. After removal a shortcut must still point here while
        /// its hijacking argument is gone.
        /// </summary>
        private const string Target = @"C:\Program Files\Mozilla Firefox\firefox.exe";
        private const string Run = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private readonly ScanningEnvironment _env;

        public ScanTests(ScanningEnvironment env)
        {
            _env = env;
            _env.Fresh();
        }

        [Fact]
        public void ScanFindsEveryKindAndRemovalUndoesOnlyTheSelected()
        {
            // A GUID in every name, URL and class id keeps these items apart from anything already
            // on the machine and from other runs.
            var id = Guid.NewGuid().ToString("N");
            var url = "hijack-" + id + ".example";
            var clsid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            // Internet Explorer: homepage, search scope, class registration.
            HomepageHelper.SetIeHomepage("http://" + url + "/");
            var scope = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\SearchScopes\" + id;
            _env.SetValue(scope, "DisplayName", "Search " + id);
            _env.DeleteKeyAtEnd(scope);
            var clsidKey = @"HKEY_CURRENT_USER\Software\Classes\CLSID\" + clsid;
            RegistryHelper.CreateRegKey(clsidKey).Close();
            _env.DeleteKeyAtEnd(clsidKey);
            // Firefox: homepage, search plugin, .xpi, extension folder, registry extension.
            var profile = Path.Combine(_env.AppData, "Mozilla", "Firefox", "Profiles", "t.default");
            _env.WriteFile(Path.Combine(profile, "prefs.js"), "user_pref(\"browser.startup.homepage\", \"http://" + url + "\");\n");
            _env.WriteFile(Path.Combine(profile, "searchplugins", "s.xml"), "<ShortName>Search " + id + "</ShortName>");
            var xpi = _env.WriteFile(Path.Combine(profile, "extensions", "xpi@" + id + ".xpi"));
            Directory.CreateDirectory(Path.Combine(profile, "extensions", "dir@" + id));
            const string ffExtensions = @"HKEY_CURRENT_USER\Software\Mozilla\Firefox\Extensions";
            _env.SetValue(ffExtensions, "reg@" + id, "/ext");
            _env.DeleteValueAtEnd(ffExtensions, "reg@" + id);
            // A browser shortcut in a folder the shortcut scanner looks at.
            var folder = ShortcutScanner.FolderToScan[2];
            if (!folder.Exists)
            {
                folder.Create();
                folder.Refresh();
                _env.AtEnd(() => folder.Delete(true));
            }
            var lnk = Path.Combine(folder.FullName, "Mozilla Firefox.lnk");
            WriteLnk(lnk, "-url http://" + url);
            // System: Run value, file, key, value, uninstaller entry with its install folder.
            _env.SetValue(Run, "run" + id, "x.exe");
            _env.DeleteValueAtEnd(Run, "run" + id);
            var file = _env.WriteFile(Path.Combine(_env.Dir, id + ".txt"));
            _env.SetValue(_env.Reg + @"\Values", "val", 1);
            RegistryHelper.CreateRegKey(_env.Reg + @"\Kept").Close();
            var appDir = Path.Combine(_env.Dir, "app" + id);
            _env.WriteFile(Path.Combine(appDir, "bar.dll"));
            var uninstaller = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + id;
            _env.SetValue(uninstaller, "DisplayName", "App " + id);
            // InstallLocation ends in a backslash, yet the System definition's AppPath is expected
            // without it.
            _env.SetValue(uninstaller, "InstallLocation", appDir + "\\");
            _env.DeleteKeyAtEnd(uninstaller);

            // Clean matches nothing and must be absent from the list. Browser and System match
            // several kinds each. Kept matches a key that is never selected, so it alone remains
            // after removal.
            _env.UseDefinitions(
                // Nothing of it exists; its service check must not end the system scan. (No process
                // names: under Mono, a process ending during the scan makes ProcessName throw.)
                new CrapDefinition
                {
                    Name = "Clean", HomepageUrls = L("clean-" + id), ServicesToKill = L("svc" + id),
                    FileList = L(file + ".none"), RegKeyList = L(_env.Reg + @"\None"),
                    RegValueList = L(_env.Reg + @"\Values\none"), RunRunOnceKeys = L("none" + id), UninstallerAppName = L("None " + id)
                },
                new CrapDefinition
                {
                    Name = "Browser", HomepageUrls = L(url), SearchProviderName = L("Search " + id), IEPluginId = L(clsid),
                    FirefoxPluginId = L("xpi@" + id, "dir@" + id, "reg@" + id)
                },
                new CrapDefinition
                {
                    Name = "System", RunRunOnceKeys = L("run" + id), FileList = L(file), RegKeyList = L(_env.Reg + @"\Values"),
                    RegValueList = L(_env.Reg + @"\Values\val"), UninstallerAppName = L("App " + id)
                },
                new CrapDefinition {Name = "Kept", RegKeyList = L(_env.Reg + @"\Kept")});

            var list = Scan(CrapSource.Instance.Scan);
            Assert.Equal(new[] {"Browser", "Kept", "System"}, list.Keys.Select(d => d.Name).OrderBy(n => n));
            // Kinds compares finding type names, so each planted kind must give at least one
            // finding.
            Assert.Equal(new[] {"FirefoxHomepage", "FirefoxPluginFolder", "FirefoxRegPlugin", "FirefoxSearchProvider", "FirefoxXpiPlugin", "IEExtension", "IEHomepage", "IESearchProvider", "Shortcut"},
                Kinds(list, "Browser"));
            Assert.Equal(new[] {"UnwantedFiles", "UnwantedRegKeys", "UnwantedRegValues", "UnwantedRunRunOnce", "UnwantedUninstallerRegKey"},
                Kinds(list, "System"));
            Assert.Equal(appDir, list.Keys.Single(d => d.Name == "System").AppPath);

            // Every finding except those of Kept is marked, so RemoveSelected must undo exactly
            // these.
            foreach (var item in list.Values.Where(i => i.Definition.Name != "Kept"))
            {
                item.ShouldBeRemoved = true;
            }
            list = Scan(CrapSource.Instance.RemoveSelected);
            Assert.Equal("Kept", list.Keys.Single().Name);
            // Removed homepages are reset to fixed pages rather than left pointing at the hijack
            // URL.
            Assert.Equal("about:blank", HomepageHelper.GetIeHomepage());
            Assert.Equal("about:home", HomepageHelper.GetFirefoxHomepage());
            Assert.False(File.Exists(xpi) || Directory.Exists(appDir));
            // Read as UTF-16, matching how WriteLnk stores its strings, to check that the target
            // survived and the URL argument did not.
            var lnkText = Encoding.Unicode.GetString(File.ReadAllBytes(lnk));
            Assert.Contains(Target, lnkText);
            Assert.DoesNotContain(url, lnkText);
            // Deleted by hand because the folder may have existed before the test.
            File.Delete(lnk);
        }

        [Fact]
        public void IgnoredDefinitionIsLeftOutUntilReset()
        {
            RegistryHelper.CreateRegKey(_env.Reg + @"\Ignored").Close();
            _env.UseDefinitions(new CrapDefinition {Name = "Ignored " + _env.Id, RegKeyList = L(_env.Reg + @"\Ignored")});
            // Ignoring hides the definition from the next scan. The first reset returns true and
            // the same object is found again, and a second reset with nothing ignored returns
            // false.
            var definition = Scan(CrapSource.Instance.Scan).Keys.Single();

            DefinitionSource.IgnoreDefinition(definition);
            Assert.Empty(Scan(CrapSource.Instance.Scan));
            Assert.True(DefinitionSource.ResetIgnoredDefinitions());
            Assert.Same(definition, Scan(CrapSource.Instance.Scan).Keys.Single());
            Assert.False(DefinitionSource.ResetIgnoredDefinitions());
        }

        [Fact]
        public void ShippedDefinitionsFindNothingOnACleanSystem()
        {
            // The definitions file beside the test binaries must hold a known toolbar definition,
            // yet match nothing on the prepared system.
            DefinitionSource.DefinitionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definitions.xml");
            Assert.Contains(DefinitionSource.Definitions, d => d.Name == "Ask Toolbar" && d.HomepageUrls.Contains("search.ask.com"));
            Assert.Empty(Scan(CrapSource.Instance.Scan));
        }

        [Fact]
        public void AutostartScannerListsRunValuesAndStartupFilesThatRemoveDeletes()
        {
            var name = "auto" + _env.Id;
            _env.SetValue(Run, name, "x.exe");
            _env.DeleteValueAtEnd(Run, name);
            // One Run value and one Startup file give exactly two entries with the id. Remove must
            // delete both, and a rescan finds none.
            var file = _env.WriteFile(Path.Combine(_env.AppData, "Microsoft", "Windows", "Start Menu", "Programs", "Startup", name + ".lnk"));

            var entries = ScanAutostart();
            Assert.Equal(2, entries.Count);
            entries.ForEach(AutostartHelper.Remove);
            Assert.False(RegistryHelper.ExistRegValue(Run, name) || File.Exists(file));
            Assert.Empty(ScanAutostart());
        }

        private List<AbStartup.Interfaces.IAutostartEntry> ScanAutostart()
        {
            var scanner = new AutostartScanner();
            using (var done = new ManualResetEventSlim())
            {
                scanner.ScannerCompleted += s => done.Set();
                scanner.Scan();
                Assert.True(done.Wait(30000));
            }
            return scanner.List.Where(e => e.Name.Contains(_env.Id)).ToList();
        }

        private static Dictionary<CrapDefinition, CrapListItem> Scan(Action start)
        {
            using (var done = new ManualResetEventSlim())
            {
                EventHandler handler = (s, e) => done.Set();
                CrapSource.Instance.ScanCompleted += handler;
                start();
                Assert.True(done.Wait(60000));
                CrapSource.Instance.ScanCompleted -= handler;
            }
            return CrapSource.Instance.List;
        }

        /// <summary>
        /// Sorted distinct type names of one definition's findings, so they compare with a fixed
        /// array.
        /// </summary>
        private static string[] Kinds(Dictionary<CrapDefinition, CrapListItem> list, string name)
        {
            return list.Values.Single(i => i.Definition.Name == name).Findings.Select(f => f.GetType().Name).Distinct().OrderBy(n => n).ToArray();
        }

        private static List<string> L(params string[] items)
        {
            return items.ToList();
        }

        /// <summary>
        /// A Unicode .lnk with an ID list, link info, relative path and arguments (MS-SHLLINK).
        /// </summary>
        internal static void WriteLnk(string path, string arguments)
        {
            // BinaryWriter writes little-endian values: each int as four bytes, each ushort as
            // two, and byte arrays as zero padding. Each string is a ushort character count
            // followed by its UTF-16 code units, the target first and then the arguments, and four
            // zero bytes end the file.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x01 | 0x02 | 0x08 | 0x20 | 0x80);
                w.Write(new byte[0x34]);
                w.Write((ushort)2);
                w.Write((ushort)0);
                w.Write(0x1C);
                w.Write(new byte[0x18]);
                foreach (var text in new[] {Target, arguments})
                {
                    w.Write((ushort)text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
                w.Write(0);
            }
        }
    }
}
