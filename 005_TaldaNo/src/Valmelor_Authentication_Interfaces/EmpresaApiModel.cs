namespace Valmelor_Authentication_Interfaces
{
    /// <summary>The company the login belongs to.</summary>
    public class EmpresaApiModel
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public string Cnpj { get; set; }
    }
}
