using CyleRa.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObsaRio.Droid
{
    /// <summary>
    /// The phone's location switch and settings. The stand-in phone keeps its location on: the person at the screen
    /// answers where it is when the app asks (Xamarin.Essentials.Geolocation).
    /// </summary>
    public class AndroidGeolocationService : IGeolocationService
    {
        public Task<bool> VerificarLocalizacaoAtiva()
        {
            return Task.FromResult(true);
        }

        /// <summary>Opens the phone's location settings (android.settings.LOCATION_SOURCE_SETTINGS).</summary>
        public async Task AbrirConfiguracaoLocalizacao()
        {
            await Launcher.OpenAsync("android.settings.LOCATION_SOURCE_SETTINGS");
        }
    }
}
