// Stand-in for Xamarin.Essentials (Connectivity): the network state of this machine, read from its interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when an interface that is up has a gateway; Local when interfaces are up but none has one
        /// (the loopback counts: the app's servers may be on this machine); None when nothing is up.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            // This never gives Unknown or ConstrainedInternet. A gateway alone counts as Internet,
            // and a failed interface lookup gives None.
            get
            {
                var up = UpInterfaces().ToList();
                if (up.Count == 0) return NetworkAccess.None;
                if (up.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback && HasGateway(i))) return NetworkAccess.Internet;
                return NetworkAccess.Local;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
            => UpInterfaces()
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(i => i.NetworkInterfaceType switch
                {
                    NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
                    NetworkInterfaceType.Ethernet or NetworkInterfaceType.Ethernet3Megabit or NetworkInterfaceType.FastEthernetT
                        or NetworkInterfaceType.FastEthernetFx or NetworkInterfaceType.GigabitEthernet => ConnectionProfile.Ethernet,
                    NetworkInterfaceType.Ppp or NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
                    _ => ConnectionProfile.Unknown,
                })
                .Distinct()
                .ToList();

        static IEnumerable<NetworkInterface> UpInterfaces()
        {
            NetworkInterface[] all;
            try { all = NetworkInterface.GetAllNetworkInterfaces(); }
            catch (NetworkInformationException) { return Array.Empty<NetworkInterface>(); }
            return all.Where(i => i.OperationalStatus == OperationalStatus.Up
                                  || (i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus == OperationalStatus.Unknown));
        }

        static bool HasGateway(NetworkInterface i)
        {
            try { return i.GetIPProperties().GatewayAddresses.Count > 0; }
            catch (Exception) { return false; }
        }
    }
}
