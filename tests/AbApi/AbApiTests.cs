/*
 * Runs AbApiCall against a local web-services server on a free port, with the settings keeper
 * pointed at a fresh temporary folder. The constructor redirects the API address and resets the
 * static state that calls read. Dispose puts each of these back and deletes the folder, so no test
 * relies on values left by another. The helper tests cover command ordering, promotion parsing and
 * listing the names of the program's compiled resources.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using AbApi;
using AbApi.Handlers;
using BelbeTia;
using Microsoft.CSharp;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;

namespace Security.Tests.AbApi
{
    /// <summary>
    /// API calls against the web services stand-in, with a settings store in a temp folder.
    /// </summary>
    public class AbApiTests : IDisposable
    {
        /// <summary>
        /// This settings key holds when analytics were last sent; the tests read it back as a
        /// DateTime.
        /// </summary>
        private const string LastSentKey = "SettingKey_LAST_A_SENT_DATETIME";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "AbApiTests-" + Guid.NewGuid());
        /// <summary>
        /// The configured API address is kept here so Dispose can restore it after the constructor
        /// redirects calls to the local server.
        /// </summary>
        private readonly object apiUrl = G.S["ApiUrl"];
        private readonly WebServicesStub.WebServicesStub stub = new WebServicesStub.WebServicesStub(LocalServer.FreePort());

        public AbApiTests()
        {
            // the calls log their failures; the log file stays untouched
            SettingsHub.LoggingTurnedOn = false;
            // A file-based keeper in this test's own folder, which Dispose deletes.
            SettingsHub.Keeper = new SettingsKeeper(ManagerType.FileManager, "AbApiTests", dir);
            G.S["ApiUrl"] = stub.BaseUrl + "api";
            // Clears the analytics due time, so analytics are not held back by a time set in an
            // earlier test.
            AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.MinValue;
        }

        public void Dispose()
        {
            stub.Dispose();
            G.S["ApiUrl"] = apiUrl;
            SettingsHub.Keeper = null;
            SettingsHub.LoggingTurnedOn = true;
            AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.MinValue;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// All stored analytics counters, found by their shared key prefix. The list is empty once
        /// the counters have been sent and cleared.
        /// </summary>
        private static List<SettingEntry> Counters()
        {
            return G.Store.GetEntriesThatStartWith(Analytics.CounterPrefix);
        }

        /// <summary>
        /// Makes a call the way CommandLineApi's -uninstall does; returns how often ApiCallFinished was raised.
        /// </summary>
        private static int Call(bool withoutTimeRestrictions)
        {
            var finished = 0;
            // UI notifications are off so the call shows nothing; the first flag decides whether
            // analytics must wait for their due time.
            var api = new AbApiCall { SendAnalyticsWithoutTimeRestrictions = withoutTimeRestrictions, UiNotifications = false };
            api.ApiCallFinished += (o, x) => finished++;
            api.data.Add("uninstalling", "true");
            api.Call(false);
            // The tests expect exactly one ApiCallFinished per call, whether the call succeeded or
            // failed.
            return finished;
        }

        [Fact]
        public void UninstallCallSendsDataAndCountersOnceAndAnalyticsSavedClearsThem()
        {
            // Incrementing the same name twice still posts 1 below, because IncrementOnce counts a
            // name only once.
            Analytics.IncrementOnce("UNINSTALLED", 1);
            Analytics.IncrementOnce("UNINSTALLED", 1);

            Assert.Equal(1, Call(true));

            // Single means only one request reached the server. It carries the uninstall flag and
            // the counter, named analytics_ plus the counter's name.
            var posted = stub.ApiCalls.Single();
            Assert.Equal("true", posted["uninstalling"]);
            Assert.Equal("1", posted["analytics_UNINSTALLED"]);
            // The server's AnalyticsSaved answer cleared the counters and stamped the last-sent
            // time within the past minute.
            Assert.Empty(Counters());
            Assert.InRange(G.Store.Get(LastSentKey, DateTime.MinValue), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // counted once only, also after sending
            Analytics.IncrementOnce("UNINSTALLED", 1);
            Assert.Empty(Counters());
        }

        [Fact]
        public void UnreachableAddressStillFinishesAndKeepsTheCounters()
        {
            // A free port with nothing listening, so the request cannot connect.
            G.S["ApiUrl"] = "http://127.0.0.1:" + LocalServer.FreePort() + "/api";
            Analytics.IncrementOnce("X", 3);

            // The finished event is still raised exactly once.
            Assert.Equal(1, Call(true));

            // The counter survives with its value 3, under the prefix plus its name, ready for a
            // later call.
            Assert.Equal(3, G.Store.Get(Analytics.CounterPrefix + "X", 0));
        }

        [Fact]
        public void AnalyticsWaitUntilDueUnlessWithoutTimeRestrictions()
        {
            Analytics.IncrementOnce("X", 2);
            // Analytics are due an hour from now, so a time-restricted call must leave them out.
            AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);

            Call(false);
            // not sent, so the AnalyticsSaved answer leaves them
            Assert.Null(stub.ApiCalls[0]["analytics_X"]);
            Assert.Single(Counters());

            // Without time restrictions the due time is ignored. The counter goes out as "2" in
            // the second request and is then cleared.
            Call(true);
            Assert.Equal("2", stub.ApiCalls[1]["analytics_X"]);
            Assert.Empty(Counters());
        }

        [Fact]
        public void AnalyticsSavedWithoutSuccessRetriesInAnHour()
        {
            // An answer with success="false" and one with no success attribute are both treated as
            // not saved.
            foreach (var answer in new[] { "<AnalyticsSaved success=\"false\">busy</AnalyticsSaved>", "<AnalyticsSaved/>" })
            {
                AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.MinValue;
                // The handler is called directly with no sender. It must push the next due time
                // about an hour ahead and must leave the last-sent time unset.
                new DefaultApiAnalyticsSavedHandler().HandleAnalyticsSaved(null, XElement.Parse(answer));
                Assert.InRange(AbApiCall.NextAnalyticsOnCallFineDateTime, DateTime.Now.AddMinutes(59), DateTime.Now.AddHours(1));
                Assert.Equal(DateTime.MinValue, G.Store.Get(LastSentKey, DateTime.MinValue));
            }
        }
    }

    /// <summary>
    /// The AbApi helpers.
    /// </summary>
    public class AbApiHelperTests
    {
        [Fact]
        public void CommandsSortByTheirOrderAttribute()
        {
            // Orders 3, -1 and 1 sort ascending into b (-1), e (1), a (3).
            var commands = XElement.Parse("<c><a order=\"3\"/><b order=\"-1\"/><e order=\"1\"/></c>").Elements().ToList();
            commands.Sort(new CommandComparison<object>());
            Assert.Equal("b e a", string.Join(" ", commands.Select(c => c.Name.LocalName)));
        }

        [Fact]
        public void AnElementWithoutOrderCountsAsZeroAgainstAnOrderedOne()
        {
            var comparer = new CommandComparison<object>();
            // A missing order counts as 0, so 0 < 5 and -5 < 0.
            Assert.True(comparer.Compare(new XElement("a"), new XElement("b", new XAttribute("order", "5"))) < 0);
            Assert.True(comparer.Compare(new XElement("b", new XAttribute("order", "-5")), new XElement("a")) < 0);
        }

        [Fact]
        public void PromotionReadsItsElementsAndLastsTheWholeLastDay()
        {
            // The from and until texts are day.month.year.
            var promotion = new Promotion(XElement.Parse("<p><target>http://127.0.0.1/x</target><image>i.png</image><buttontext>Go</buttontext><from>01.02.2024</from><until>29.02.2024</until></p>"));
            // The target address serves as the ignore key and, after KEYPROMOSHOWNTIMES, as the
            // shown-times key.
            Assert.Equal("http://127.0.0.1/x", promotion.IgnoreKey);
            Assert.Equal("i.png", promotion.imageUrl);
            Assert.Equal("Go", promotion.buttonText);
            Assert.Equal(Promotion.KEYPROMOSHOWNTIMES + "http://127.0.0.1/x", promotion.ShownTimesKeyString);
            Assert.Equal(new DateTime(2024, 2, 1), promotion.from);
            // The until date is stretched to 23:59:59, so the promotion lasts through its whole
            // last day.
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59), promotion.until);
            // With no until element the promotion never ends.
            Assert.Equal(DateTime.MaxValue, new Promotion(new XElement("p")).until);
        }

        [Fact]
        public void ResourceNamesAreTheKeysOfTheProgramsWpfResources()
        {
            // a program with compiled WPF resources (Probe.g.resources), run as the entry assembly of a domain of its own
            var dir = Path.Combine(Path.GetTempPath(), "AbApiResources-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            // A separate domain lets the compiled program run as the entry assembly. Copying the
            // current setup lets it find the AbApi assembly.
            var domain = AppDomain.CreateDomain("Probe", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The file name follows the program name plus .g.resources. One-byte bodies are
                // enough because only the keys are checked.
                using (var writer = new ResourceWriter(Path.Combine(dir, "Probe.g.resources")))
                {
                    writer.AddResource("views/main.baml", new byte[1]);
                    writer.AddResource("images/logo.png", new byte[1]);
                }
                // References the assembly that holds ApplicationTools, so the probe can call
                // GetResourceNames.
                var options = new CompilerParameters(new[] { typeof(ApplicationTools).Assembly.Location }, Path.Combine(dir, "Probe.exe")) { GenerateExecutable = true };
                options.EmbeddedResources.Add(Path.Combine(dir, "Probe.g.resources"));
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "class P { static void Main() { System.AppDomain.CurrentDomain.SetData(\"names\", AbApi.ApplicationTools.GetResourceNames()); } }");
                Assert.False(compiled.Errors.HasErrors);
                // The probe stores the names as domain data, which is read back below across the
                // domain boundary as a string array.
                domain.ExecuteAssembly(options.OutputAssembly);
                // The names are sorted before comparing, since their order is not part of the
                // check.
                Assert.Equal(new[] { "images/logo.png", "views/main.baml" }, ((string[])domain.GetData("names")).OrderBy(n => n));
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, so the compiled exe is no
                // longer held open.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }
    }
}
