/*
 * Describes one file: its name, creation time, size in bytes and version.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class ArquivoModel {
   public string Nome { get; set; } = "";
   public DateTime DataCriacao { get; set; }
   public decimal TamanhoBytes { get; set; }
   public string Versao { get; set; } = "";
}
