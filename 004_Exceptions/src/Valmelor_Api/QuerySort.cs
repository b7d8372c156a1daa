/*
 * Sort direction used by SortModel.Tipo, where Asc is the default.
 */
namespace JaldaTo.Valmelor_Api
{
    public enum TipoOrdenacaoEnum
    {
        Asc,
        Dsc
    }
}
