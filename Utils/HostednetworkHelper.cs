using System;

namespace Utils
{
    /// <summary>
    /// The Windows hosted network (Wi-Fi hotspot), as netsh reports it.
    /// </summary>
    public static class HostednetworkHelper
    {
        public enum HotSpotState
        {
            off,
            on,
        }

        /// <summary>
        /// On when "netsh wlan show hostednetwork" gives the status Started; off otherwise, also
        /// when netsh can't be run.
        /// </summary>
        public static HotSpotState GetHotSpotState()
        {
            foreach (var line in CMDHelper.RunCmd("netsh wlan show hostednetwork").Split('\n'))
            {
                var parts = line.Split(new[] { ':' }, 2);
                if (parts.Length == 2 && parts[0].Trim() == "Status" && parts[1].Trim() == "Started")
                {
                    return HotSpotState.on;
                }
            }
            return HotSpotState.off;
        }
    }
}
