/*
 * Data sent to the portal for one machine; string fields start empty rather than null, and
 * DataColetada records the local time the object was created.
 */
using System;
using System.Text.Json.Serialization;

namespace JaldaTo.Valmelor.PcInformations
{
	public class PcInformation
	{
		public Applications.ProgramasEnum IdPrograma { get; set; }

		/// <summary>
		/// Write-only integer entry point that converts to ProgramasEnum; JsonIgnore keeps it out
		/// of the JSON, where IdPrograma is sent instead.
		/// </summary>
		[JsonIgnore]
		public int nIdPrograma
		{
			set { IdPrograma = value.To<Applications.ProgramasEnum>();}
		}

		public string Mac { get; set; } = "";
		public DateTime DataColetada { get; set; } = DateTime.Now;
		public string CnpjEmpresa { get; set; } = "";
		public string NomeEmpresa { get; set; } = "";
		public string NomeComputador { get; set; } = "";
		public string NomeUsuarioWindows { get; set; } = "";
		public string VersaoWindows { get; set; } = "";
		public string WindowsFriendlyName { get; set; } = "";
		public string VersaoBD { get; set; } = "";
		public string VersaoPrograma { get; set; } = "";
		public string VersaoDotNet { get; set; } = "";
		public string DotNetFriendlyName { get; set; } = "";
	}
}
