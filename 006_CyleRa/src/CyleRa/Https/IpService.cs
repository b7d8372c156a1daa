/*
 * Finds an API server on the device's local IPv4 network by probing hosts 1 to 254 on port 5000 in
 * parallel. The search keeps the first three octets of the device's address. The first probe that
 * validates stores its URL and cancels the shared token source, which stops the pending probes.
 */
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using JaldaTo.Tasks;
using CyleRa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace CyleRa.Https
{
    public class IpService
    {
        public async Task<string> GetCurrentIpAdress()
        {
            // Takes the first IPv4 address on a Wi-Fi or Ethernet interface. The method has no
            // await, so it runs synchronously, and it returns "" when nothing matches.
            var host = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

            return host?.Address.ToString() ?? "";
        }

        public async Task<string> FindIpAdressServerAPI(CancellationTokenSource pCancellationToken = null)
        {
            string ipaddress = await GetCurrentIpAdress();

            if (ipaddress.IsEmpty())
                return "";

            int pos = ipaddress.LastIndexOf(".");

            string firstIp = ipaddress.Substring(0, pos);

            string url = "http://" + firstIp;

            string retorno = "";

            int finalIPFirst = 254;

            List<Task> tasks = new List<Task>();
            var cancelation = pCancellationToken ?? new CancellationTokenSource();

            for (int currentIp = 1; currentIp <= finalIPFirst; currentIp++)
            {
                string urlAdress = String.Format("{0}.{1}:5000", url, currentIp);

                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        await LibHttpApi.ValidaEnderecoAPI(urlAdress, cancelation.Token, TimeSpan.FromSeconds(15));
                        // The lock serializes successful probes while each one records its URL and
                        // cancels.
                        lock (cancelation)
                        {
                            retorno = urlAdress;
                            cancelation.Cancel();
                        }
                    }
                    catch (ValmelorException ex)
                    {
                        // A ValmelorException with Aviso set counts as a failed probe and is
                        // ignored. Any other exception is rethrown and surfaces through WhenAll.
                        if (ex.Aviso)
                            return;

                        throw;
                    }
                }, cancelation.Token));
            }

            try
            {
                // Cancellation after a success surfaces here as TaskCanceledException and is
                // swallowed. If no host answered, retorno stays "".
                await Task.WhenAll(tasks.ToArray()).WithAggregatedExceptions();
            }
            catch (TaskCanceledException) //Exceção lançada quando consegue o endereço
            {
            }

            return retorno;
        }
    }
}
