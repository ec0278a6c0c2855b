/*
 * Runs DLLInterface and GA4Service against the native libraries. The tests cover saving the cache
 * and node list to files beside the test assembly, the callback order when a tunnel opens and
 * closes, asynchronous API calls, the DNS policy and analytics logging. The callbacks passed to
 * LibInit write to the calls and payloads lists of the test object. xUnit builds a new object for
 * each test, so each test calls LibInit again to point the callbacks at its own lists. Callbacks
 * can arrive on other threads, so Record and WaitFor share one lock, and tests that open the
 * tunnel wait for disconnected before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.Service;
using PelvaNia.GA4Analytics;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    /// <summary>
    /// DLLInterface and GA4AnalyticsDll over the native stand-ins beside the tests. A native library
    /// is loaded once per process: each test sets the callbacks and node list it uses and leaves the
    /// tunnel closed.
    /// </summary>
    public class NativeTests
    {
        /// <summary>
        /// The text mixes accented Latin, CJK characters and a symbol, to show that non-ASCII text
        /// comes back unchanged.
        /// </summary>
        private const string Text = "Zoë 東京 ✓";
        private readonly List<string> calls = new List<string>();
        /// <summary>
        /// The calls list holds every callback in arrival order; the payloads list holds only the
        /// extra JSON that some callbacks carry.
        /// </summary>
        private readonly List<string> payloads = new List<string>();

        private void Record(string call, string payload = null)
        {
            // Both lists are written under one lock so that a callback on another thread never
            // interleaves with a reader.
            lock (calls)
            {
                calls.Add(call);
                if (payload != null) payloads.Add(payload);
            }
        }

        private void WaitFor(string call)
        {
            // Polls for up to 5000 ms; on timeout the assertion fails with the missing call as its
            // message.
            Assert.True(SpinWait.SpinUntil(() => { lock (calls) return calls.Contains(call); }, 5000), call);
        }

        private void LibInit()
        {
            // LibInit returns 0 on success. Each callback records one line, such as "state current
            // old" or "async refnum result"; the failed and succeed callbacks also store their
            // extend JSON in payloads.
            Assert.Equal(0, DLLInterface.LibInit("{}",
                (refnum, result) => Record($"async {refnum} {result}"),
                info => Record("crash", info),
                (status, extend) => Record("failed " + status, extend),
                (status, extend) => Record("succeed " + status, extend),
                (current, old) => Record($"state {current} {old}"),
                node => Record("node " + node),
                (txRate, rxRate, txTotal, rxTotal) => Record("traffic"),
                (classify, info) => Record($"event {classify} {info}")));
        }

        private static void SaveNodes(params string[] countries)
        {
            // Each node's Ip is "ip-of-" plus the country in its original case, which later shows
            // in the deal payload as "ip-of-JP".
            DLLInterface.SaveNodeCountryList(new Body_of_nodes_API
            {
                List = countries.Select(c => new NodeItem { Country = c, Ip = "ip-of-" + c }).ToList(),
                Version = "12",
            }, 1);
        }

        [Fact]
        public void CacheIsSavedAndReadBackAndAnUnreadableOneGivesANewOne()
        {
            var data = new DLLCacheData { VPNSelectNode = "jp", IsHasLinkedSuccess = true };
            data.CurrentLetsAccount = new LetsAccount { Username = Text };
            DLLInterface.SaveDllCacheData(data);

            var back = DLLInterface.GetDllCacheData();
            Assert.Equal("jp", back.VPNSelectNode);
            Assert.True(back.IsHasLinkedSuccess);
            Assert.Equal(Text, back.CurrentLetsAccount.Username);

            // The cache file is libwin.storage.json beside the test assembly. Overwriting it with
            // cut-off JSON makes the read return a new default object, and deleting it does the
            // same.
            var file = Path.Combine(Path.GetDirectoryName(typeof(NativeTests).Assembly.Location), "libwin.storage.json");
            File.WriteAllText(file, "{\"IsHasLinkedSuccess\":");
            Assert.False(DLLInterface.GetDllCacheData().IsHasLinkedSuccess);
            File.Delete(file);
            Assert.Equal("00", DLLInterface.GetDllCacheData().VPNSelectNode);
        }

        [Fact]
        public void NodeCountryListIsKeptLowerCasedAndReadBack()
        {
            // "JP" and "Us" are both kept lower-cased.
            SaveNodes("JP", "Us");
            var kept = DLLInterface.GetNodeCountryList();
            Assert.Equal(new[] { "jp", "us" }, kept.Country);
            Assert.Equal("12", kept.Version);
        }

        [Fact]
        public void OpenThenCloseReachTheStateAndDealCallbacksInOrder()
        {
            LibInit();
            SaveNodes("JP");
            // OpenVPN returns 0 at once, while the state changes arrive later through callbacks,
            // so the test waits for connected.
            Assert.Equal(0, DLLInterface.OpenVPN("{\"node\":\"jp\"}"));
            WaitFor("state connected connecting");
            Assert.Equal("jp", DLLInterface.GetNodeCountry());
            DLLInterface.CloseVPN();
            WaitFor("state disconnected disconnecting");

            // The exact order is connecting, the succeed callback, connected, disconnecting and
            // disconnected. The succeed callback is the only one that carries a payload, hence the
            // Single below.
            Assert.Equal(new[]
            {
                "state connecting disconnected", "succeed OK", "state connected connecting",
                "state disconnecting connected", "state disconnected disconnecting",
            }, calls);
            var extend = JsonUtils.FromJSON<OnDealExtendResult>(payloads.Single());
            Assert.Equal("connected", extend.Status);
            Assert.Equal("jp", extend.Remote.Country);
            // The remote country is lower-cased, but its Ip keeps the case it was saved with.
            Assert.Equal("ip-of-JP", extend.Remote.Ip);
            Assert.NotNull(extend.Location);
            // Once the tunnel is closed, the node country reads as an empty string.
            Assert.Equal("", DLLInterface.GetNodeCountry());
        }

        [Fact]
        public void AutoConnectsOnAFreshInstallWithNoNodeListKept()
        {
            LibInit();
            // Deleting libwin.nodes.json leaves no node list; connecting with node "00" still
            // succeeds, with an empty remote country.
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(NativeTests).Assembly.Location), "libwin.nodes.json"));
            Assert.Equal(0, DLLInterface.OpenVPN("{\"node\":\"00\"}"));
            WaitFor("state connected connecting");
            Assert.Equal("", JsonUtils.FromJSON<OnDealExtendResult>(payloads.Single()).Remote.Country);
            DLLInterface.CloseVPN();
            WaitFor("state disconnected disconnecting");
        }

        [Fact]
        public void LibInitHandsOnTheOtherCallbacks()
        {
            LibInit();
            SaveNodes("JP");
            // "fr" is not in the saved list, so the deal fails: connecting, then the failed
            // callback with errno 103, then back to disconnected.
            DLLInterface.OpenVPN("{\"node\":\"fr\"}");
            WaitFor("state disconnected connecting");
            Assert.Equal(103, JsonUtils.FromJSON<OnDealFailedeExtend>(payloads.Single()).Errno);

            // The result of reference number 41 is announced through the async callback with the
            // result 0. Its error text is read with APIResult_GetError and then released with
            // APIResult_Destroy.
            DLLInterface.CallAPI("{\"classify\":\"general\",\"method\":\"GET\",\"path\":\"/v1/none\",\"body\":\"\"}", 41);
            WaitFor("async 41 0");
            Assert.Equal("network", DLLInterface.APIResult_GetError(41));
            DLLInterface.APIResult_Destroy(41);
            Assert.Equal(new[] { "state connecting disconnected", "failed failed", "state disconnected connecting", "async 41 0" }, calls);
        }

        [Fact]
        public void TheDnsOptionChosenStaysWhenTheOtherOneIsUnchecked()
        {
            var settings = new NorviLio.ViewModel.DNSSettingViewModel();
            settings.PropertyChanged += delegate { };
            settings.DNSSettingTwo = true;
            // Choosing option two and then unchecking option one leaves the policy at 1 with
            // option two still chosen.
            settings.DNSSettingOne = false;
            Assert.Equal(1, DLLInterface.GetDNSPolicy());
            Assert.True(settings.DNSSettingTwo);
            settings.DNSSettingOne = true;
            // Checking option one sets the policy to 0 and clears option two.
            Assert.Equal((0, false), (DLLInterface.GetDNSPolicy(), settings.DNSSettingTwo));
        }

        [Fact]
        public void AnalyticsCallsReachTheLibraryWithTheirNameAndJson()
        {
            var logged = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Log lines may come from the library's threads, so they go into a concurrent queue.
            LogHelper.OnWriteLogDelegate = (level, info, ex) => logged.Enqueue(info);
            try
            {
                // INFO is passed as its int value, which shows up as logLevel=4 in the library's
                // first log line.
                GA4Service.Init((int)LogLevel.INFO, false);
                GA4Service.TraceEvent(GA4EventName.screens, "{\"screen\":\"" + Text + "\"}");
                GA4Service.HandleEvent(GA4HandleEvent.NET_CHANGE);

                // The library's own log lines come back through GA4Service's logger callback.
                var expected = new[]
                {
                    "GA4 InitGA4 measurementId= logLevel=4",
                    "GA4 TraceEvent screens {\"screen\":\"" + Text + "\"}",
                    "GA4 HandlerEvent NET_CHANGE",
                };
                // The result of SpinUntil is ignored; the Assert.All below names any line that
                // never arrived.
                SpinWait.SpinUntil(() => expected.All(logged.Contains), 5000);
                Assert.All(expected, line => Assert.Contains(line, logged));
                Assert.Contains("GA4AnalyticsDll HandleEvent Result: {\"success\":true,\"Description\":\"GA4 HandlerEvent NET_CHANGE\"}", logged);

                // A performance event reports the hosts scanned apart from the hosts listed.
                var performance = new GA4_API_PerformanceParam(new MonitorInfo
                {
                    Count = new CountInfo { Ip = new IpInfo(), Host = 2 },
                    Scan = new ScanInfo { Ip = 3, Sni = 5 },
                    Time = new TimeInfo(),
                }, 0);
                // List_Host comes from Count.Host (2), Scan_IP from Scan.Ip (3) and Scan_Host from
                // Scan.Sni (5).
                Assert.Equal((2, 3, 5), (performance.List_Host, performance.Scan_IP, performance.Scan_Host));
            }
            finally
            {
                // Clearing the delegate stops later tests from logging into this test's queue.
                LogHelper.OnWriteLogDelegate = null;
            }
        }
    }
}
