using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorviLio.Enums;
using NorviLio.Helpers;
using NorviLio.Model;
using NorviLio.ViewModel;
using Utils;
using Xunit;

namespace NorviLio.Tests
{
    /// <summary>
    /// The VPN jobs MainViewModel hands to DLLHelper and SDKInitHelper (MainViewModel itself needs WPF),
    /// over the libwin.dll stand-in. The callbacks are the test's own: DLLHelper's reach MainViewModel.
    /// DLLHelper.CloseVPN reads MainViewModel.Instance, so Mono can't compile it: the close is
    /// DLLInterface.CloseVPN, the call it hands on to.
    /// </summary>
    public class VpnTests
    {
        /// <summary>
        /// Holds the states reported by the SDK, in order; succeeded holds the extend JSON of each
        /// successful connect, and both lists are guarded by locking states.
        /// </summary>
        private readonly List<string> states = new List<string>();
        private readonly List<string> succeeded = new List<string>();

        private void LibInit()
        {
            string initConfig = JsonHelper.MakeInitParam("10.0.19045", "en-us", "1.0.0", "norvilio", "./Log/Lets.log", "info", true, "norvilio", "prod");
            // LibInit must return 0; only the fourth and fifth callbacks record anything, and the
            // others do nothing.
            Assert.Equal(0, DLLInterface.LibInit(initConfig, (refnum, result) => { }, info => { },
                (status, extend) => { },
                (status, extend) => { lock (states) succeeded.Add(extend); },
                (current, old) => { lock (states) states.Add(current); },
                node => { }, (txRate, rxRate, txTotal, rxTotal) => { }, (classify, info) => { }));
        }

        private void WaitForStates(int count)
        {
            // Polls for up to 5 seconds; on timeout, the failure message lists the states seen so
            // far.
            Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count >= count; }, 5000), string.Join(",", states));
        }

        private static void SaveNodes(string version, params string[] countries)
        {
            // Each country gets an address built from its name; the version string is what
            // KeepNodeList compares against a built-in list.
            DLLInterface.SaveNodeCountryList(new Body_of_nodes_API
            {
                List = countries.Select(c => new NodeItem { Country = c, Ip = "ip-of-" + c }).ToList(),
                Version = version,
            }, 1);
        }

        private static MainViewModel.VPNConnectConfig Config(string node)
        {
            return new MainViewModel.VPNConnectConfig { VPNSelectNode = node, RoutingType = RoutingTypes.Auto };
        }

        [Fact]
        public void ConnectSwitchAndDisconnectReachTheChosenNodes()
        {
            LibInit();
            SaveNodes("3", "jp", "us");

            var opened = DLLHelper.OpenVPN(StartVPNTypes.StartByButton, Config("us"));
            Assert.True(opened.Item1);
            // Each transition reports two states, connecting then connected, so the connect is
            // done at a count of two.
            WaitForStates(2);
            // Single also checks that exactly one success has been reported.
            var connected = JsonUtils.FromJSON<OnDealExtendResult>(succeeded.Single());
            Assert.Equal("connected", connected.Status);
            Assert.Equal("us", connected.Remote.Country);
            Assert.NotNull(connected.Location);

            Assert.True(DLLHelper.UpdateVPN(Config("jp")).Item1);
            // The switch to jp adds a second connecting and connected pair.
            WaitForStates(4);
            Assert.Equal("jp", JsonUtils.FromJSON<OnDealExtendResult>(succeeded.Last()).Remote.Country);

            DLLInterface.CloseVPN();
            WaitForStates(6);
            Assert.Equal(new[] { "connecting", "connected", "connecting", "connected", "disconnecting", "disconnected" }, states);
        }

        [Fact]
        public void SmartConnectTakesANodeAndASwitchToNoNodeIsRefused()
        {
            LibInit();
            SaveNodes("3", "jp");

            // An empty node is smart connect ("00") for OpenVPN.
            Assert.True(DLLHelper.OpenVPN(StartVPNTypes.StartByAuto, Config("")).Item1);
            // With jp the only saved node, smart connect lands there.
            WaitForStates(2);
            Assert.Equal("jp", JsonUtils.FromJSON<OnDealExtendResult>(succeeded.Single()).Remote.Country);

            // UpdateVPN passes an empty node on, and the SDK refuses the config with its error 1.
            var refused = DLLHelper.UpdateVPN(Config(""));
            Assert.False(refused.Item1);
            // Item2 and Item3.ErrorCode both carry the SDK's error 1, and Item3 also has a
            // message.
            Assert.Equal(1, refused.Item2);
            Assert.Equal(1, refused.Item3.ErrorCode);
            Assert.False(string.IsNullOrEmpty(refused.Item3.ErrorStr));

            DLLInterface.CloseVPN();
            // The refused update added no states, so the close brings the count from 2 to 4.
            WaitForStates(4);
        }

        [Fact]
        public void TheNodeListKeptAtStartIsTheOnePublishedForThePicker()
        {
            string Builtin(string version) => "{\"status\":1,\"version\":\"" + version + "\",\"list\":[{\"country\":\"DE\"}]}";
            var api = new APIHelper();

            // The stored list stays unless the built-in one is newer; either way the kept one is published.
            SaveNodes("20", "jp", "us");
            // Version 20 against the stored 20 keeps the stored list; 30 is newer and replaces it,
            // with DE read back in lower case.
            Assert.Equal(new[] { "jp", "us" }, SDKInitHelper.KeepNodeList(api, Builtin("20")).Select(node => node.Country));
            Assert.Equal(new[] { "de" }, SDKInitHelper.KeepNodeList(api, Builtin("30")).Select(node => node.Country));
            // The picker's list is the one the last call kept.
            Assert.Equal(new[] { "de" }, DLLInterface.GetNodeCountryList().Country);
        }

        [Fact]
        public async Task ARequestOfTheTypeRunningFromTheQueueJoinsIt()
        {
            var type = typeof(DLLHelper).Assembly.GetType("NorviLio.ViewModel.VpnOperationDeduplicator");
            // The type is found by name, and the true argument lets CreateInstance use a
            // non-public constructor.
            object deduplicator = Activator.CreateInstance(type, true);
            Task Exec(VpnOperationType operationType, Func<Task> operation) =>
                (Task)type.GetMethod("ExecAsync").Invoke(deduplicator, new object[] { operationType, operation });

            var connecting = new TaskCompletionSource<bool>();
            var disconnecting = new TaskCompletionSource<bool>();
            int disconnects = 0;
            // The connect holds the queue until connecting completes, so the disconnect waits
            // behind it.
            _ = Exec(VpnOperationType.Connect, () => connecting.Task);
            Task queued = Exec(VpnOperationType.Disconnect, () => { Interlocked.Increment(ref disconnects); return disconnecting.Task; });
            connecting.SetResult(true);
            // The disconnect's operation starts only once the connect has finished.
            Assert.True(SpinWait.SpinUntil(() => disconnects == 1, 5000));

            // The queued disconnect now runs: another one joins it instead of running again.
            Assert.Same(queued, Exec(VpnOperationType.Disconnect, () => { Interlocked.Increment(ref disconnects); return Task.CompletedTask; }));
            // Completing the disconnect ends the queued task; a count still at 1 shows the joined
            // request never ran its own operation.
            disconnecting.SetResult(true);
            await queued;
            Assert.Equal(1, disconnects);
        }
    }
}
