namespace Valmelor_Authentication_Interfaces
{
    /// <summary>Which app or module is logging in / asking whether the device is released.</summary>
    public enum ModulosApiEnum { Mobile, Representante, AppSincronizacao, valmelorAdministrativo }
}
