using System.Threading.Tasks;

namespace CyleRa.Services
{
    /// <summary>Estado do GPS do aparelho, implementado pela plataforma.</summary>
    public interface IGeolocationService
    {
        /// <summary>
        /// Implemented per platform. GeolocationService forwards to both members.
        /// </summary>
        Task<bool> VerificarLocalizacaoAtiva();

        Task AbrirConfiguracaoLocalizacao();
    }
}
