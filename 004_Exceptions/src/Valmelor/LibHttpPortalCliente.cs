using System.Net.Http;
using System.Threading.Tasks;

namespace JaldaTo.Valmelor
{
	public static class LibHttpPortalCliente
	{
		public static async Task<HttpClient> NewClient()
		{
			// The address is read again on every call, so a change to IP.txt applies to the next
			// client. A missing IP.txt throws here.
			string strIpPortal = await IpValmelor.GetIpValmelor();

			// The portal listens on http port 81. An address that already has a scheme or a port
			// (e.g. "http://127.0.0.1:5080" in IP.txt) is used as it is.
			string url = strIpPortal.Contains("://") ? strIpPortal
				: strIpPortal.Contains(':') ? $"http://{strIpPortal}"
				: $"http://{strIpPortal}:81";

			return LibHttp.NewClient
			(
				requestUri: url
			);
		}
	}
}
