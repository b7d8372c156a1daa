/*
 * Gathers machine details into PcInformation objects and posts them to the vendor portal.
 * PreencheInformations fills the MAC unless it is already set or the code runs in a browser, then
 * the .NET versions and the program, OS, machine and user names; each lookup that throws stores
 * the exception text in its field instead of failing. EnviarInformacoes then overwrites the
 * company fields with fixed placeholder values on internal machines, wraps the array under the
 * JSON key listaPcInformations and posts it to RegistraPcInfo through the portal client whose
 * address comes from IpValmelor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JaldaTo.Utils;
using JaldaTo.Utils.OS;

namespace JaldaTo.Valmelor.PcInformations
{
	public class ColetaPcInformation
	{
		public static void PreencheInformations(PcInformation oInformation)
		{
			// Browser não pode capturar o MAC
			if (oInformation.Mac.IsEmpty() && !OperatingSystemLib.IsBrowser())
				oInformation.Mac = HttpUtil.BuscarMacAddress().FirstOrDefault()?.Trim() ?? "";

			PreencheDotNet(oInformation);
			ColetaInformacoesMaquina(oInformation);
		}

		private static void PreencheDotNet(PcInformation oInformation)
		{
			oInformation.VersaoDotNet = ProgramUtil.GetDotnetVersion();
			oInformation.DotNetFriendlyName = ProgramUtil.GetDotnetFriendlyName();
		}
		 
		private static void ColetaInformacoesMaquina(PcInformation oInformation)
		{
			oInformation.VersaoPrograma = ProgramUtil.GetProgramVersion();
			oInformation.WindowsFriendlyName = OSUtil.GetOSFriendlyName();

			try
			{
				IHardwareInfo hardwareInfo = HardwareInfoFactory.NewHardwareInfo();
				oInformation.VersaoWindows = hardwareInfo.GetWindowsVersions();
			}
			catch (Exception e)
			{
				oInformation.VersaoWindows = e.ToString();
			}

			try
			{
				oInformation.NomeComputador = Environment.MachineName;
			}
			catch (Exception e)
			{
				oInformation.NomeComputador = e.ToString();
			}

			try
			{
				oInformation.NomeUsuarioWindows = Environment.UserName;
			}
			catch (Exception e)
			{
				oInformation.NomeUsuarioWindows = e.ToString();
			}
		}

		public static async Task EnviarInformacoes(params PcInformation[] pcInformations)
		{
			// IsInterno caches its answer, so repeated sends check the machine only once.
			bool interno = await Interno.IsInterno();
			if (interno)
			{
				pcInformations.ForEach(info =>
				{
					info.CnpjEmpresa = "00.000.000/0001-00";
					info.NomeEmpresa = "EMPRESA EXEMPLO S/A";
				});
			}

			var toEncode = new Dictionary<string, object>
			{
				{ "listaPcInformations", pcInformations }
			};
			var propriedadesSerializadas = toEncode.JsonSerialize();

			var httpClient = await LibHttpPortalCliente.NewClient();

			var response = await httpClient.PostAsync
			(
				"portalcliente/webcontrole.asmx/RegistraPcInfo",
				new StringContent(propriedadesSerializadas, null, "application/json")
			);

			// Necessário ler a resposta para chamar lançar as exceções do retorno!
			await response.ReadStringResponse();
		}
	}
}
