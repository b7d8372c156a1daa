/*
 * Exposes ColetorExcecaoJaldaTo.GetDadosExcecao through IColetorExcecaoService as an injectable
 * class whose method subclasses can override.
 */
using JaldaTo.Utils.DI;
using System;
using System.Threading.Tasks;

namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <inheritdoc />
    [Injectable]
    public class LibColetorExcecao : IColetorExcecaoService
    {
        /// <inheritdoc />
        public virtual async Task<DadosExcecao> GetDadosExcecao(Exception pEx)
        {
            return await ColetorExcecaoJaldaTo.GetDadosExcecao(pEx);
        }
    }
}
