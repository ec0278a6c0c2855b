// Stand-in for the WinRT Windows.Networking types of the hotspot check: a connection profile for
// each network interface that is up (from .NET), and no tethering, since this stand-in OS shares no
// connection (stopping it is accepted).
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;

namespace Windows.Networking.Connectivity
{
    public class ConnectionProfile
    {
        internal ConnectionProfile()
        {
        }
    }

    public static class NetworkInformation
    {
        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up)
                .Select(adapter => new ConnectionProfile())
                .ToList();
        }
    }
}

namespace Windows.Networking.NetworkOperators
{
    public enum TetheringOperationalState
    {
        Off,
        On,
    }

    public class NetworkOperatorTetheringAccessPointConfiguration
    {
    }

    public class NetworkOperatorTetheringManager
    {
        private NetworkOperatorTetheringManager()
        {
        }

        public TetheringOperationalState TetheringOperationalState => TetheringOperationalState.Off;

        public static NetworkOperatorTetheringManager CreateFromConnectionProfile(ConnectionProfile profile)
        {
            return new NetworkOperatorTetheringManager();
        }

        public NetworkOperatorTetheringAccessPointConfiguration GetCurrentAccessPointConfiguration()
        {
            return new NetworkOperatorTetheringAccessPointConfiguration();
        }

        public Task StopTetheringAsync()
        {
            return Task.CompletedTask;
        }
    }
}
