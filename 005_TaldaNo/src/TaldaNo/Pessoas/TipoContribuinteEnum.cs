/*
 * Values 0 to 2 in order, so an unset value reads as Revendedor.
 */
namespace TaldaNo.Pessoas
{
    public enum TipoContribuinteEnum { Revendedor, Consumidor, NÃO_CONTRIBUINTE }
}
