using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// The TAP-Windows V9 adapter the tunnel runs on, and other network adapters.
    /// </summary>
    public static class NetAdapterHelper
    {
        private const string TapDescription = "TAP-Windows Adapter V9";
        private const string TapServiceName = "tap0901";

        /// <summary>
        /// Enables each TAP-Windows V9 adapter that is disabled (a disabled adapter can't carry the
        /// tunnel). A failure is logged.
        /// </summary>
        public static Task AutoRepairAdapterV9()
        {
            return Task.Run(() =>
            {
                try
                {
                    foreach (var adapter in SystemEnvHelper.QueryWmi("SELECT * FROM Win32_NetworkAdapter WHERE ServiceName = '" + TapServiceName + "'"))
                    {
                        if (adapter["NetEnabled"] is bool enabled && !enabled)
                        {
                            var result = adapter.InvokeMethod("Enable", null);
                            LogHelper.WriteLog(LogLevel.INFO, "AutoRepairAdapterV9 enabled " + adapter["NetConnectionID"] + ": " + result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.ERROR, "NetAdapterHelper.AutoRepairAdapterV9 failed", ex);
                }
            });
        }

        /// <summary>
        /// True when a Killer network card is present.
        /// </summary>
        public static bool CheckKillerTapExist()
        {
            return GetAdapters().Any(n => n.Description.IndexOf("Killer", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The id ({GUID}) of the TAP-Windows V9 adapter, the one named NorviLio first; empty when
        /// there is none.
        /// </summary>
        public static string GetNorviLioTapGuid()
        {
            var taps = GetAdapters().Where(n => n.Description.StartsWith(TapDescription, StringComparison.OrdinalIgnoreCase)).ToList();
            var tap = taps.FirstOrDefault(n => n.Name.IndexOf("NorviLio", StringComparison.OrdinalIgnoreCase) >= 0) ?? taps.FirstOrDefault();
            return tap?.Id ?? string.Empty;
        }

        /// <summary>
        /// The IPv4 DNS servers set on the adapter with this id (none when there is no such adapter).
        /// </summary>
        public static TapSettings GetTapSettings(string guid)
        {
            var settings = new TapSettings { DNSData = new List<string>() };
            var adapter = FindAdapter(guid);
            try
            {
                settings.DNSData.AddRange(adapter?.GetIPProperties().DnsAddresses
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()) ?? Enumerable.Empty<string>());
            }
            catch (NetworkInformationException ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "NetAdapterHelper.GetTapSettings failed", ex);
            }
            return settings;
        }

        /// <summary>
        /// Sets the adapter's IPv4 DNS server to dns, or with no dns gives it back to DHCP (netsh).
        /// </summary>
        public static void SetDNS(string guid, string dns = default)
        {
            var adapter = FindAdapter(guid);
            if (adapter == null)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "NetAdapterHelper.SetDNS: no adapter " + guid);
                return;
            }
            var command = "netsh interface ipv4 set dnsservers name=\"" + adapter.Name + "\" "
                + (string.IsNullOrEmpty(dns) ? "source=dhcp" : "source=static address=" + dns + " register=primary validate=no");
            LogHelper.WriteLog(LogLevel.INFO, command + "\r\nresult: " + CMDHelper.RunCmd(command));
        }

        private static NetworkInterface FindAdapter(string guid)
        {
            return GetAdapters().FirstOrDefault(n => string.Equals(n.Id, guid, StringComparison.OrdinalIgnoreCase));
        }

        private static NetworkInterface[] GetAdapters()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, "NetAdapterHelper can't list the network adapters", ex);
                return new NetworkInterface[0];
            }
        }
    }

    public class TapSettings
    {
        public List<string> DNSData { get; set; }
    }
}
