/*
 * Handles device location for the app. It checks and requests the when-in-use location permission
 * through Xamarin.Essentials on the main thread, and it reads one position at the best accuracy.
 * It hands the location-enabled check and the settings screen to an injected platform service.
 * GetLocation turns each Essentials failure into a ValmelorException with a Portuguese message, so
 * callers catch only one exception type. SolicitarPermissaoLocalizacao calls
 * VerificarPossuiPermissaoLocalizacao first, so the prompt appears only when the status is not
 * already Granted.
 */
using JaldaTo.Exceptions;
using TaldaNo.Pessoas;
using CyleRa.Util;
using System;
using Xamarin.Essentials;

using System.Threading.Tasks;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace CyleRa.Services.GeolocationService
{
    public class GeolocationService
    {
        /// <summary>
        /// Platform-specific implementation that the last two methods of this class pass their work
        /// to.
        /// </summary>
        private readonly IGeolocationService IGeolocationService;
        public GeolocationService(IGeolocationService pGeolocationService)
        {
            IGeolocationService = pGeolocationService;
        }

        public async Task SolicitarPermissaoLocalizacao()
        {
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                var possuiPermissao = await VerificarPossuiPermissaoLocalizacao();

                if (!possuiPermissao)
                {
                    // The result of the request is ignored, so callers must call
                    // VerificarPossuiPermissaoLocalizacao again to learn what the user chose.
                    await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                }

            });
        }

        public async Task<bool> VerificarPossuiPermissaoLocalizacao()
        {
            // The lambda below assigns this variable. Any status other than Granted gives false,
            // including Denied, Restricted and this Unknown default.
            var statusPermissao = Xamarin.Essentials.PermissionStatus.Unknown;

            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                statusPermissao = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
            });

            return statusPermissao == PermissionStatus.Granted;
        }

        public async Task<Location> GetLocation()
        {
            Location location = null;

            try
            {
                // Asks for the best accuracy and allows up to 10 seconds for the position.
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));

                var cancelTokenSource = new System.Threading.CancellationTokenSource();

                location = await Geolocation.GetLocationAsync(request, cancelTokenSource.Token);

            }
            catch (FeatureNotSupportedException) {
                throw new ValmelorException("Dispositivo não suportado para consultar geolocalização");
            }
            catch (FeatureNotEnabledException) {
                throw new ValmelorException("Recurso de gps do dispositivo não está habilitado.");
            }
            catch (PermissionException) {
                throw new ValmelorException("Permissão para obter a localização atual não foi concedida");
            }
            catch (Exception ex)
            {
                throw new ValmelorException(ex.Message);
            }

            return location;
        }

        public async Task<bool> VerificarLocalizacaoAtiva()
        {
            return await IGeolocationService.VerificarLocalizacaoAtiva();
        }

        public async Task AbrirConfiguracaoLocalizacao()
        {
            // Runs on the main thread, unlike VerificarLocalizacaoAtiva, which runs on the
            // caller's thread.
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                await IGeolocationService.AbrirConfiguracaoLocalizacao();
            });
        }
    }
}
