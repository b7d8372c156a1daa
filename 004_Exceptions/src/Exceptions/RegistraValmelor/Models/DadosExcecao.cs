/*
 * Gathers everything collected about one exception into the object that RegistraExcecao serializes
 * and posts. This covers exception details, company, network, system, process, component stack,
 * folder files, running processes, SQL text, extra data and a screenshot. Every nested model and
 * list starts non-null, so callers can fill sub-fields without checks. DataOcorrencia starts at
 * the local creation time.
 */
using System.Data;
using System.Text.Json.Serialization;
using JaldaTo.Applications;
using JaldaTo.Exceptions.RegistraValmelor.Models;
using JaldaTo.Utils.OS;

namespace JaldaTo.Exceptions.RegistraValmelor;

public class DadosExcecao {
   public ProgramasEnum Id_Programa { get; set; }
   public DateTime DataOcorrencia { get; set; } = DateTime.Now;
   public ExceptionModel Exception { get; set; } = new ExceptionModel();
   public EmpresaModel Empresa { get; set; } = new EmpresaModel();
   public InformacoesInternetModel Internet { get; set; } = new InformacoesInternetModel();
   public InformacoesSistemaModel Sistema { get; set; } = new InformacoesSistemaModel();
   public InformacoesProcessModel Processo { get; set; } = new InformacoesProcessModel();
   public List<ComponenteModel> PilhaComponentes { get; set; } = new List<ComponenteModel>();
   public List<ArquivoModel> ArquivosNaPasta { get; set; } = new List<ArquivoModel>();
   public List<ProcessoModel> ProcessosEmExecucao { get; set; } = new List<ProcessoModel>();
   [JsonIgnore]
   public DataTable ProcessosAbertosBanco { get; set; } = new DataTable();

   public string SqlsUsuario { get; set; } = "";
   public string SqlsGeral { get; set; } = "";

 


   /// <summary>
   /// Preencha o campo 'DadosExtras' ao invés do 'DadosColetados'
   /// </summary>
   [Obsolete("Preencha o campo 'DadosExtras' ao invés do 'DadosColetados'", false)]
   public string DadosColetados { get; set; } = "";
   public Dictionary<string, object?> DadosExtras { get; set; } = new();


   /// <summary>
   /// JsonIgnore keeps the stream out of the JSON; RegistraExcecao sends it as the image part when
   /// no other image is given.
   /// </summary>
   [JsonIgnore]
   public Stream? Screenshot { get; set; }
   public string ScreenshotError { get; set; } = "";




   /// <summary>
   /// Marked obsolete as an error, so code that reads or sets it fails to compile. The setter would
   /// fill this object through ColetorExcecaoJaldaTo.PreencheDadosExcecao.
   /// </summary>
   [Obsolete("Esta propriedade não é mais utilizada", true)]
   [JsonIgnore]
   public Exception Excecao {
      get {
         return new Exception();
      }
      set {
         ColetorExcecaoJaldaTo.PreencheDadosExcecao(this, value);
      }
   }

   [Obsolete("Esta propriedade não é mais utilizada", true)]
   [JsonIgnore]
   public string ExcecaoHtml { get; set; } = "";
   [Obsolete("Esta propriedade não é mais utilizada", true)]
   [JsonIgnore]
   public string ExcecaoJson { get; set; } = "";

}
