using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using JaldaTo.Files;
using JaldaTo.Utils.HttpClients;
using JaldaTo.Utils.LibHttps;

namespace JaldaTo.Valmelor
{
	public static class IpValmelor
	{
		public static async Task<string> GetIpValmelor()
		{
			string sIP = string.Empty;
			bool blError = false;

			try
			{
				//Se existir o arquivo prioriza as informações internas.
				string sArquivoIp = await ArquivoIPValmelor();

				if (!string.IsNullOrEmpty(sArquivoIp))
					sIP = sArquivoIp;
				else if (await Interno.IsInterno())
					sIP = "192.168.0.100";
				else
				{
					var client = LibHttp.NewClient("https://www.fornecedor-sistemas.example");
					var resposta = await client.GetAsync("servidor.ip");
					sIP = await resposta.ReadStringResponse();
				}

				
			}
			catch
			{
				blError = true;
			}


			if (blError || string.IsNullOrEmpty(sIP))
				sIP = @"http://fornecedor-adm.example";

			return sIP;
		}

		public static async Task<string> ArquivoIPValmelor()
		{
			string sIPLocal = "";
			string? sPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
			string sArqLocal = sPath + @"\IP.txt";

			if (await FileAsync.ExistsAsync(sArqLocal))
			{
				sIPLocal = await FileAsync.ReadAllTextAsync(sArqLocal);
			}
			return sIPLocal;
		}
	}
}
