/*
 * Builds a company key as nine caret-separated fields; each optional parameter left null is filled
 * from the machine, the program or the external IP lookup.
 */
using System;
using System.Threading.Tasks;
using JaldaTo.Applications;
using JaldaTo.Utils;

namespace JaldaTo.Valmelor
{
	public static class PortalCliente
	{
		public static async Task<string> GenerateChaveEmpresa(ProgramasEnum pProgID, string pCnpjEmpresa, string pNomeEmpresa, string pArea, int pNumeroLicencas = 0,
			string pUsuarioSo = null, string pVersaoPrograma = null, DateTime? pProgramData = null, string ?pIpExterno = null)
		{
			// Non-digits are stripped before masking, so "12.345.678/0001-90" and "12345678000190"
			// give the same text.
			string strCnpj = pCnpjEmpresa.ApenasNumeros().ApplyMask("##.###.###/####-##");
			string strIpExterno = pIpExterno ?? await HttpUtil.GetMyIpAddress();
			string strUsuarioSo = pUsuarioSo ?? Environment.MachineName + " # " + Environment.UserName;
			string strNomeEmpresa = pNomeEmpresa;
			string strIdPrograma = ((int)pProgID).ToString("D");
			string strVersaoPrograma = pVersaoPrograma ?? ProgramUtil.GetProgramVersion();
			// The "s" format gives sortable year-month-dayThour:minute:second text with no time
			// zone.
			string strProgramData = (pProgramData ?? ProgramUtil.GetProgramData()).ToString("s");
			string strNumeroLicencas = pNumeroLicencas.ToString();
			// A caret inside any field would shift every field after it.
			return strCnpj + "^"
				+ strIpExterno + "^"
				+ strUsuarioSo + "^"
				+ strNomeEmpresa + "^"
				+ strIdPrograma + "^"
				+ strVersaoPrograma + "^"
				+ strProgramData + "^"
				+ pArea + "^"
				+ strNumeroLicencas;
		}
	}
}
