/*
 * A named component with free-text information and child components, forming a tree.
 */
namespace JaldaTo.Exceptions.RegistraValmelor;

public class ComponenteModel {
   public string Nome { get; set; } = "";
   public string Informacoes { get; set; } = "";
   public List<ComponenteModel> Children { get; set; } = new List<ComponenteModel>();
}
