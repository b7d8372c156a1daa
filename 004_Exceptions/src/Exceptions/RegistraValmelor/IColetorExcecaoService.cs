namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <summary>Collects what a crash report carries.</summary>
    public interface IColetorExcecaoService
    {
        /// <summary>
        /// Gathers the report data for pEx. The result is awaited, so collecting can do I/O.
        /// </summary>
        Task<DadosExcecao> GetDadosExcecao(Exception pEx);
    }
}
