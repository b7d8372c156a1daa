namespace Valmelor_Authentication_Interfaces
{
    /// <summary>A permission of the logged user.</summary>
    public class PermissaoApiModel
    {
        public string Id { get; set; }
        public string Descricao { get; set; }
        public bool Permitido { get; set; }
    }
}
