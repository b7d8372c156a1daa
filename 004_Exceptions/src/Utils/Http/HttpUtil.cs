using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;

namespace JaldaTo
{
    public static class HttpUtil
    {
        /// <summary>MAC addresses of this machine's working network interfaces (hex, no separators), loopback excluded.</summary>
        public static IEnumerable<string> BuscarMacAddress()
        {
            NetworkInterface[] nics;
            try { nics = NetworkInterface.GetAllNetworkInterfaces(); }
            catch (NetworkInformationException) { yield break; }
            foreach (var nic in nics.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if (!mac.IsEmpty() && mac.Trim('0').Length > 0)
                    yield return mac;
            }
        }

        /// <summary>
        /// This machine's IP address on its network (first IPv4 of an interface that is up, not loopback), or "" when none.
        /// Found from the machine itself: no outside "what is my IP" service is asked.
        /// </summary>
        public static Task<string> GetMyIpAddress()
        {
            try
            {
                var ip = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                return Task.FromResult(ip?.ToString() ?? "");
            }
            catch (NetworkInformationException)
            {
                return Task.FromResult("");
            }
        }

        /// <summary>Appends a path to the builder's path ("a/" + "/b" = "a/b").</summary>
        public static UriBuilder SetPath(UriBuilder pBuilder, string pPath)
        {
            var basePath = pBuilder.Path ?? "";
            pBuilder.Path = basePath.TrimEnd('/') + "/" + (pPath ?? "").TrimStart('/');
            return pBuilder;
        }

        /// <summary>Sets the query parameter <paramref name="pNome"/> to <paramref name="pValor"/> (escaped), replacing an existing one.</summary>
        public static UriBuilder SetParam(UriBuilder pBuilder, string? pValor, string pNome)
        {
            var query = HttpUtility.ParseQueryString(pBuilder.Query ?? "");
            query[pNome] = pValor ?? "";
            pBuilder.Query = string.Join("&", query.AllKeys.Where(k => k != null)
                .Select(k => Uri.EscapeDataString(k!) + "=" + Uri.EscapeDataString(query[k] ?? "")));
            return pBuilder;
        }
    }
}
