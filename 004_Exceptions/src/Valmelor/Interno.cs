using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Win32;
using JaldaTo.Applications;
using JaldaTo.Files;
using JaldaTo.Utils;

namespace JaldaTo.Valmelor
{
	public static class Interno
	{
		private static bool? _isInternoConfirmed;

		/// <summary>
		/// Busca se o computador é interno a empresa seguindo algumas condicões.
		/// A busca é realizada apenas para plataforma Desktop.
		/// O resultado dessa função é salvo na memória para ser usado nas próximas chamadas.
		/// </summary>
		/// <returns><c>true</c> caso seja interno e <c>false</c> caso não seja</returns>
		/// <remarks>
		/// Algumas condições:
		/// 1 -  Caso exista no HKCU do Registro a chave "Valmelor\\interno" e o valor no formato string == "1".
		///		Se não entrar nessa condição chama outra condição:
		///
		/// 2 -  Caso o computador tenha um MAC Address igual a um MAC do arquivo lista_mac_computadores_programacao.txt.
		///		Se não entrar nessa condição chama outra condição:
		///
		/// 3 -  Caso o programa seja "Valmelor Simples"
		///		Comprova se a variável SIMPLES_PRODUCAO não está cadastrada no ambiente
		/// </remarks>
		public static async Task<bool> IsInterno()
		{
			// Decided once; later calls return the cached result.
			if (_isInternoConfirmed == null)
			{
				bool interno_Fox = InternoFox();
				bool interno_Suremo = false;
				bool interno_Simples = false;

				// The MAC check does not run in the browser.
				if (!OperatingSystemLib.IsBrowser())
					interno_Suremo = await InternoSupremo();

				if (ProgramUtil.GetCurrentProgramEnum() == ProgramasEnum.VALMELOR_SIMPLES)
				{
					interno_Simples = !Environment.GetEnvironmentVariable("SIMPLES_PRODUCAO").To<bool>();
				}

				// Any one condition makes the computer internal.
				_isInternoConfirmed = interno_Fox || interno_Suremo || interno_Simples;
			}

			return _isInternoConfirmed.GetValueOrDefault();
		}

		[UnsupportedOSPlatform("browser")]
		private static async Task<bool> InternoSupremo()
		{
			// Captura os MacAddress da maquina procurando por MAC de Maquinas de Programação
			foreach (string sMac in HttpUtil.BuscarMacAddress())
			{
				// Buscando a lista de MAC dos Computadores de Programação do arquivo
				string[] lItensComputadorProgramador = await BuscarComputadorProgramadorArquivo();
				// Empty MACs never match; the comparison is exact and case-sensitive.
				if (!string.IsNullOrEmpty(sMac) && lItensComputadorProgramador.Contains(sMac))
					return true;
			}

			return false;
		}

		private static bool InternoFox()
		{
			string value = null;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				try
				{
					// Only a string value "1" counts. A missing key gives null, and a non-string
					// value fails the cast, is swallowed and counts as not internal.
					value = (string) Registry.GetValue("HKEY_CURRENT_USER\\Software\\Valmelor", "interno", "0");
				}
				catch (Exception)
				{
					// ignored
				}
			}

			// Always false outside Windows.
			return value == "1";
		}

		private static async Task<string[]> BuscarComputadorProgramadorArquivo()
		{
			string[] listaMacPcProgramacao = Array.Empty<string>();

			string sNomeArquivo = System.IO.Path.Combine(ProgramUtil.GetPathProgram(), "lista_mac_computadores_programacao.txt");
			if (await FileAsync.ExistsAsync(System.IO.Path.Combine(ProgramUtil.GetPathProgram(), sNomeArquivo)))
			{
				listaMacPcProgramacao = await FileAsync.ReadAllLinesAsync(sNomeArquivo);
				for (int i = 0; i < listaMacPcProgramacao.Count(); i++)
				{
					if (!listaMacPcProgramacao[i].IsEmpty())
					{
						// A line may be "MAC,description"; only the part before the first comma is
						// compared. With no file the list is empty and nothing matches.
						int posicaoVirgula = listaMacPcProgramacao[i].IndexOf(",");
						if (posicaoVirgula >= 0)
							listaMacPcProgramacao[i] = listaMacPcProgramacao[i].Substring(0, posicaoVirgula);
					}
				}
			}

			return listaMacPcProgramacao;
		}
	}
}
