using System.Net.Http;
using System.Threading.Tasks;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Utils.LibHttps;
using JaldaTo.Utils.LibHttps.Overrides;

namespace JaldaTo.Valmelor
{
	public static class LibHttpPortalCliente
	{
		public static async Task<HttpClient> NewClient()
		{
			string strIpOfertasNuvemShop = await IpValmelor.GetIpValmelor();

			return LibHttp.NewClient
			(
				requestUri: $"http://{strIpOfertasNuvemShop}:81"
			);
		}
	}
}
