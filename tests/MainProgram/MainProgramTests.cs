/*
 * Drives the MalwareTerminator view models, the update check, the process timer and the browser
 * watchers, reaching private members by reflection. The tests share ScanningEnvironment through
 * the Scanning collection and call Fresh in each constructor. WaitFor turns the models'
 * PropertyChanged notifications into a bounded wait for asynchronous scans and removals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MalwareTerminator.Entities;
using MalwareTerminator.Sources;
using MalwareTerminator.Utils;
using MalwareTerminator.Views.ViewModel;
using Security.Tests.Scanning;
using TTBackgroundGuard.Watcher;
using TTCommons;
using TTCommons.Utils;
using Xunit;

namespace Security.Tests.MainProgram
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another and gives them the same fixture, so
    /// no two running tests touch the registry and files at once.
    /// </summary>
    [Collection("Scanning")]
    public class MainProgramTests
    {
        private const string Run = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private readonly ScanningEnvironment _env;

        public MainProgramTests(ScanningEnvironment env)
        {
            _env = env;
            _env.Fresh();
        }

        /// <summary>
        /// Subscribes before calling start so that an immediate change still wakes the loop. The
        /// loop rechecks done after each change or every 500 ms, up to 60 seconds, and the final
        /// assertion fails on timeout.
        /// </summary>
        private static void WaitFor(INotifyPropertyChanged model, Func<bool> done, Action start)
        {
            using (var changed = new AutoResetEvent(false))
            {
                PropertyChangedEventHandler handler = (s, e) => changed.Set();
                model.PropertyChanged += handler;
                start();
                var until = DateTime.Now.AddSeconds(60);
                while (!done() && DateTime.Now < until)
                    changed.WaitOne(500);
                model.PropertyChanged -= handler;
            }
            Assert.True(done());
        }

        [Fact]
        public void OverviewAsksForRemovalAndIgnoresADefinition()
        {
            var changed = new List<string>();
            OverviewModel.Instance.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            OverviewModel.Instance.ShouldRemove = true;
            OverviewModel.Instance.ShouldRemove = false;
            Assert.Equal(new[] { "ShouldRemove", "ShouldRemove" }, changed);

            // A key under the environment's registry area, named in one definition, gives exactly
            // one overview entry once the scan ends.
            RegistryHelper.CreateRegKey(_env.Reg + @"\Toolbar").Close();
            _env.UseDefinitions(new CrapDefinition { Name = "Toolbar " + _env.Id, RegKeyList = new List<string> { _env.Reg + @"\Toolbar" } });
            WaitFor(OverviewModel.Instance, () => !CrapSource.Instance.IsScanning && OverviewModel.Instance.List.Count == 1, CrapSource.Instance.Scan);
            var definition = OverviewModel.Instance.List[0].Key;

            // Ignoring through the model removes the definition from the list and from
            // Definitions. The reset must report that something was ignored, which also clears it
            // for later tests.
            OverviewModel.Instance.IgnoreToolbarDef = definition;
            Assert.Empty(OverviewModel.Instance.List);
            Assert.DoesNotContain(definition, DefinitionSource.Definitions);
            Assert.True(DefinitionSource.ResetIgnoredDefinitions());
        }

        [Fact]
        public void AutostartListIsScannedAndCheckedEntriesRemoved()
        {
            var model = AutostartModel.Instance;
            var name = "start" + _env.Id;
            _env.SetValue(Run, name, "x.exe");
            _env.DeleteValueAtEnd(Run, name);
            WaitFor(model, () => !model.IsScanning && model.AutoStartList != null, model.Scan);
            var entry = model.AutoStartList.Single(e => e.Item.Name.Contains(name));

            entry.Checked = true;
            // Waits until neither removing nor scanning, since the list checked afterwards must
            // already lack the entry.
            WaitFor(model, () => !model.IsRemoving && !model.IsScanning, model.RemoveSelected);
            Assert.False(RegistryHelper.ExistRegValue(Run, name));
            Assert.DoesNotContain(model.AutoStartList, e => e.Item.Name.Contains(name));
        }

        [Fact]
        public void UpdateCheckComparesTheServedVersion()
        {
            using (var stub = new WebServicesStub.WebServicesStub(LocalServer.FreePort()))
            {
                var url = stub.BaseUrl + "UpdateInfo.xml";
                stub.LatestApplicationVersion = "1.1";
                // A served version of 1.1 against 1.0 gives true, an equal version gives false,
                // and no served version gives null.
                Assert.True(UpdateInfo.IsNewerVersionAvailable(url, 1.0f));
                stub.LatestApplicationVersion = "1.0";
                Assert.False(UpdateInfo.IsNewerVersionAvailable(url, 1.0f));
                stub.LatestApplicationVersion = null;
                Assert.Null(UpdateInfo.IsNewerVersionAvailable(url, 1.0f));
            }
            Assert.Equal("http://127.0.0.1:8089/UpdateInfo.xml", global::BelbeTia.G.S.UpdateUrl);
        }

        /// <summary>
        /// Runs each posted callback at once on the posting thread and counts the posts.
        /// </summary>
        private class PostingContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback callback, object state)
            {
                Posts++;
                callback(state);
            }
        }

        [Fact]
        public void BrowserChangesArriveThroughTheContextThatStartedTheTimer()
        {
            var context = new PostingContext();
            var timer = new ProcessTimer(new List<BrowserType> { BrowserType.Chrome });
            var raised = new ManualResetEvent(false);
            timer.BrowserChanges += (changes, active, ignored) => raised.Set();
            var previous = SynchronizationContext.Current;
            // The context is current only while Start runs, so a later post through it shows that
            // Start captured it. Exactly one post is expected by Stop.
            SynchronizationContext.SetSynchronizationContext(context);
            timer.Start();
            SynchronizationContext.SetSynchronizationContext(previous);
            Assert.True(raised.WaitOne(5000));
            timer.Stop();
            Assert.Equal(1, context.Posts);
        }

        [Fact]
        public void ShortcutWatcherReadsTheArgumentsOfAShortcut()
        {
            var lnk = Path.Combine(_env.Dir, "Mozilla Firefox.lnk");
            Directory.CreateDirectory(_env.Dir);
            ScanTests.WriteLnk(lnk, "-url http://watched.example");
            // GetArguments is private and static, so it is called by reflection with a FileInfo
            // for the file WriteLnk produced.
            var getArguments = typeof(ShortcutWatcher).GetMethod("GetArguments", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("-url http://watched.example", getArguments.Invoke(null, new object[] { new FileInfo(lnk) }));
        }

        [Fact]
        public void ShortcutWatcherPassesOverAShortcutItCannotReadYet()
        {
            // The handler gets a .lnk that WriteFile created rather than WriteLnk. The test passes
            // if nothing escapes, since reflection would rethrow any exception wrapped in
            // TargetInvocationException.
            _env.WriteFile(Path.Combine(_env.Dir, "Google Chrome.lnk"));
            var onChanged = typeof(ShortcutWatcher).GetMethod("WatcherOnChanged", BindingFlags.NonPublic | BindingFlags.Static);
            onChanged.Invoke(null, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, _env.Dir, "Google Chrome.lnk") });
        }

        [Fact]
        public void ChromeWatcherSeesThePreferencesRewrittenInPlace()
        {
            var appPaths = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
            RegistryHelper.CreateRegKey(appPaths).Close();
            _env.DeleteKeyAtEnd(appPaths);
            var preferences = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Preferences");
            _env.WriteFile(preferences, "{\"homepage\": \"http://old.example\"}");
            var watcher = new ChromeHomepageWatcher();
            var lastHomepage = typeof(ChromeHomepageWatcher).GetProperty("LastHomepage", BindingFlags.NonPublic | BindingFlags.Instance);
            watcher.Start();
            try
            {
                // Rewrites the file in place, then polls the private LastHomepage every 100 ms for
                // up to 10 seconds.
                File.WriteAllText(preferences, "{\"homepage\": \"http://new.example\"}");
                var until = DateTime.Now.AddSeconds(10);
                while ((string)lastHomepage.GetValue(watcher) != "http://new.example" && DateTime.Now < until)
                    Thread.Sleep(100);
                Assert.Equal("http://new.example", lastHomepage.GetValue(watcher));
            }
            finally
            {
                // Stopped in finally, so a failed assertion never leaves the watcher running.
                watcher.Stop();
            }
        }
    }
}
