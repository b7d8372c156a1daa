namespace Valmelor_Authentication_Interfaces
{
    /// <summary>A work area offered at login.</summary>
    public class AreaApiModel
    {
        public string Area { get; set; }
        public string Descricao { get; set; }
    }
}
