/*
 * Holds one activity line of the card: a code and its text, both empty by default.
 */
namespace ObsaRio.Views.Cliente
{
    public class CartaoCnpjAtividade
    {
        public string code { get; set; } = "";
        public string text { get; set; } = "";
    }
}
