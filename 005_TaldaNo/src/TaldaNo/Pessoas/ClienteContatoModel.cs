/*
 * Makes a contact model whose Id_PessoaNavigation is typed as a ClienteModel.
 */
namespace TaldaNo.Pessoas
{
    public class ClienteContatoModel : ContatoModel<ClienteModel>
    {
    }
}
