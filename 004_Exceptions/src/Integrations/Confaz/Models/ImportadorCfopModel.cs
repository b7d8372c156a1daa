/*
 * Holds one imported CFOP: its integer code and description text.
 */
namespace JaldaTo.Integrations.Confaz.Models
{
    public class ImportadorCfopModel
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; } = "";
    }
}
