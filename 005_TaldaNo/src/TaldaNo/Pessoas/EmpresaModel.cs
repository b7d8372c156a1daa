/*
 * Declares a company as a plain PessoaModel with no extra members.
 */
namespace TaldaNo.Pessoas
{
    public class EmpresaModel: PessoaModel
    {
        public EmpresaModel()
        {
        }
    }
}
