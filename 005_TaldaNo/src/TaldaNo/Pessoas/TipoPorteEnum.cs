/*
 * Six values from 0, so an unset value reads as NaoInformado.
 */
namespace TaldaNo.Pessoas
{
    public enum TipoPorteEnum { NaoInformado, MEI, ME, EPP, Medio, Grande }
}
