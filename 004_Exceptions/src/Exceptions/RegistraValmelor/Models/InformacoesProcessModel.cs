/*
 * Machine and process snapshot carried in DadosExcecao.Processo. It covers computer and OS, the
 * processor with overall and program usage, free disk space, RAM totals, paging state, and GUI
 * resource counts and limits kept as text.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class InformacoesProcessModel {
   public string ComputerName { get; set; } = "";

   public string SOInformation { get; set; } = "";

   public string InformacoesProcessador { get; set; } = "";
   public double ProcessadorUtilizado { get; set; }
   public double ProcessadorUtilizadoPrograma { get; set; }

   public string EspacoLivreDisco { get; set; } = "";
   public double RamTotalMB { get; set; }
   public double RamDisponivelMB { get; set; }
   public bool? IsMemoryPagingEnabled { get; set; } = false;
   public string GuiResourcesGDICount { get; set; } = "";
   public string GuiResourcesUserCount { get; set; } = "";
   public string GuiResourcesGDIMax { get; set; } = "";
   public string GuiResourcesUserMax { get; set; } = "";
}
