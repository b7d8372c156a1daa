/*
 * Holds the machine's external IP address as text, empty by default.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class InformacoesInternetModel {
   public string IpExterno { get; set; } = "";
}
