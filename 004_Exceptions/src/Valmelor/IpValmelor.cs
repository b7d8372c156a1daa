using System;
using System.IO;
using System.Threading.Tasks;
using JaldaTo.Files;

namespace JaldaTo.Valmelor
{
	public static class IpValmelor
	{
		/// <summary>
		/// Whether the fixed addresses (the vendor's lookup host, its fallback and the internal private IP) may be used when
		/// there is no IP.txt. Off here: this workplace never sends to them, so the portal is named only by IP.txt.
		/// </summary>
		public static bool UsarEnderecosFixos { get; set; }

		/// <summary>
		/// With UsarEnderecosFixos off, only the trimmed IP.txt content is returned, and a missing
		/// or blank file throws ValmelorException. With it on, IP.txt wins, then the internal
		/// check, then the lookup.
		/// </summary>
		public static async Task<string> GetIpValmelor()
		{
			string sIP = string.Empty;
			bool blError = false;

			if (!UsarEnderecosFixos)
			{
				string sArquivo = await ArquivoIPValmelor();
				if (string.IsNullOrEmpty(sArquivo))
					throw new JaldaTo.Exceptions.ValmelorException("Endereço do portal do fornecedor não configurado: crie o arquivo IP.txt na pasta do programa.");
				return sArquivo;
			}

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
				// Any failure of the file read, the internal check or the lookup only sets this
				// flag, so the fallback below is used.
				blError = true;
			}


			// The fallback is a host name like the other answers: the portal client adds the scheme and port.
			if (blError || string.IsNullOrEmpty(sIP))
				sIP = "fornecedor-adm.example";

			// This trims the lookup answer; the file content is already trimmed.
			return sIP.Trim();

		}

		/// <summary>
		/// Returns an empty string when IP.txt is absent.
		/// </summary>
		public static async Task<string> ArquivoIPValmelor()
		{
			string sIPLocal = "";
			// IP.txt sits in the program folder.
			string sArqLocal = System.IO.Path.Combine(JaldaTo.Utils.ProgramUtil.GetPathProgram(), "IP.txt");

			if (await FileAsync.ExistsAsync(sArqLocal))
			{
				sIPLocal = (await FileAsync.ReadAllTextAsync(sArqLocal)).Trim();
			}
			return sIPLocal;
		}
	}
}
