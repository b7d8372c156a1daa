/*
 * Company and user details, all defaulting to empty; several of them feed the key built before
 * upload.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class EmpresaModel {
   public string Cnpj { get; set; } = "";
   public string Nome { get; set; } = "";
   public string Usuario { get; set; } = "";
   public string Email { get; set; } = "";
   public string Area { get; set; } = "";
}
