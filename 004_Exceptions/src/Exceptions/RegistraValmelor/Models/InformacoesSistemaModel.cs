
/*
 * Program and environment details carried in DadosExcecao.Sistema, such as versions, location, the
 * day's logs, OS user, architectures and process mode. VersaoPrograma and DataExecutavel also feed
 * the company key built before upload.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class InformacoesSistemaModel {
   public string NomePrograma { get; set; } = "";
   public string VersaoExecutavel { get; set; } = "";
   public string VersaoPrograma { get; set; } = "";

   public string VersaoBancoDados { get; set; } = "";

   public string VersaoDotNet { get; set; } = "";
   public string Localizacao { get; set; } = "";
   public string LogsDoDia { get; set; } = "";
   public string UsuarioSO { get; set; } = "";
   public Arquitetura? ProgramaArquitetura { get; set; }
   public Arquitetura? SOArquitetura { get; set; }
   public bool FormularioEmNovoProcesso { get; set; }

   /// <summary>
   /// Captura a informação de dentro do Valmelor.exe (Data, Horario)
   /// </summary>
   public DateTime? DataExecutavel { get; set; }
}
