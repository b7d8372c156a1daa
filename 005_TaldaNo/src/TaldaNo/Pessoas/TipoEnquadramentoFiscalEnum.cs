/*
 * Values 0 to 2 in order, so an unset value reads as Normal.
 */
namespace TaldaNo.Pessoas
{
    public enum TipoEnquadramentoFiscalEnum { Normal, SIMPLES_NACIONAL, MEI }
}
