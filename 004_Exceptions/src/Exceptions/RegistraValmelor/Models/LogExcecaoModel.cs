/*
 * Flat record of one exception occurrence: company, versions, OS, .NET and architecture, user,
 * error codes, type, stack, image and XML as text.
 */
using JaldaTo.Applications;

namespace JaldaTo.Exceptions.RegistraValmelor;
public class LogExcecaoModel {
   /// <summary>
   /// Stamps the local creation time; an object initializer runs after this and may overwrite it.
   /// </summary>
   public LogExcecaoModel() {
      this.DataOcorrencia = DateTime.Now;
   }



   public ProgramasEnum Id_Programa { get; set; }
   public string? Empresa { get; set; }
   public string? Versao { get; set; }
   public string? VersaoOs { get; set; }
   public string? VersaoDotNet { get; set; }
   public string? Arquitetura { get; set; }
   public string? Usuario { get; set; }
   public string? Email { get; set; }
   public int HResult { get; set; }
   public int Win32Code { get; set; }
   public string? Tipo { get; set; }
   public string? StackTrace { get; set; }
   public string? Imagem { get; set; }
   public string? Xml { get; set; }
   public string? InformacaoExcecao { get; set; }
   public DateTime DataOcorrencia { get; set; }
   public string? CNPJ { get; set; }
}
