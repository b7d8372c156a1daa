/*
 * Links address records to coordinates and opens external map apps for them. Geocoding and the
 * last known GPS fix fill Latitude and Longitude on the given EnderecoModel and return that same
 * instance. The Open methods build either coordinates, a platform map URL or a Placemark, and
 * launch the map on the main thread through DeviceUtil.InvokeOnMainThreadAsync.
 */
using TaldaNo.Enderecos;
using CyleRa.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyleRa.Services
{
    public class GeoLocalizacao
    {
        public async Task<EnderecoModel> SetLatitudeLongitudeFromAddress(EnderecoModel endereco)
        {
            // The query is Logradouro, a comma, Numero, then Id_Cidade and Estado separated by
            // spaces, for example "Rua A,10 7 SP". Only the first geocoding result is used, and
            // with no result the address is returned unchanged.
            var location = (await Geocoding.GetLocationsAsync(endereco.Logradouro + "," + endereco.Numero + " " + endereco.Id_Cidade + " " + endereco.Estado))?.FirstOrDefault();
            if (location != null)
            {
                endereco.Latitude = Convert.ToDecimal(location.Latitude);
                endereco.Longitude = Convert.ToDecimal(location.Longitude);
            }
            return endereco;
        }

        public async Task<EnderecoModel> SetLatitudeLongitudeFromGPS(EnderecoModel endereco)
        {
            // Uses the cached last known fix rather than requesting a new reading, so the
            // coordinates can be absent and then stay unchanged.
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                endereco.Latitude = Convert.ToDecimal(location.Latitude);
                endereco.Longitude = Convert.ToDecimal(location.Longitude);
            }
            return endereco;
        }

        public async Task OpenMapLatitudeLongitude(EnderecoModel endereco, string nome_destino="")
        {
            // A zero in either coordinate is treated as unset, and nothing is opened.
            if (endereco.Latitude == 0 || endereco.Longitude == 0)
            {
                return;
            }

            // Invariant culture keeps a dot as the decimal separator, for example "-23.5", so the
            // comma in the q parameter still separates latitude from longitude under pt-BR
            // formatting.
            var latitude = endereco.Latitude.ToString(CultureInfo.InvariantCulture);
            var longitude = endereco.Longitude.ToString(CultureInfo.InvariantCulture);
            var placeName = nome_destino;
            await DeviceUtil.InvokeOnMainThreadAsync(async () => 
            {
                // Opens the comgooglemaps scheme when something can handle it, and falls back to
                // the platform map with driving navigation otherwise.
                if (await Launcher.CanOpenAsync("comgooglemaps://"))
                {
                    await Launcher.OpenAsync("comgooglemaps://?q=" + latitude + "," + longitude + "(" + placeName + ")");
                }
                else
                {
                    var location = new Location(Convert.ToDouble(endereco.Latitude), Convert.ToDouble(endereco.Longitude));
                    var options = new MapLaunchOptions { Name = nome_destino, NavigationMode = NavigationMode.Driving };
                    await Map.OpenAsync(location, options);
                }
            });
        }


        /// <summary>
        /// Geocodes the same address string as SetLatitudeLongitudeFromAddress without storing the
        /// result. It does nothing when no location is found.
        /// </summary>
        public async Task OpenMapByGeo(EnderecoModel endereco, string nome_destino = "")
        {
            var locations = await Geocoding.GetLocationsAsync(endereco.Logradouro + "," + endereco.Numero + " " + endereco.Id_Cidade + " " + endereco.Estado);
            var location = locations?.FirstOrDefault();
            if (location == null)
            {
                return;
            }
            var options = new MapLaunchOptions { Name = nome_destino, NavigationMode = NavigationMode.Driving };
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                await Map.OpenAsync(location, options);
            });
        }

        public async Task OpenMapByAddress2(EnderecoModel endereco, string nome_destino="")
        {
            string url = "";
            // The address text is placed into the URL as built, with no escaping.
            string ender = endereco.Logradouro + "," + endereco.Numero + " " + endereco.Id_Cidade + " " + endereco.Estado;

            if (Device.RuntimePlatform == Device.iOS)
            {
                url = $"http://maps.apple.com/?q={ender}";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                url = $"geo:0,0?q={ender}";
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                url = $"bingmaps:?where={ender}";
            }

            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                await Launcher.OpenAsync(url);
            });
        }

        public async Task OpenMapByAddress(string pLogradouro, string pNumero, string pCidade, string pEstado, string nome_destino="")
        {
            // The country is fixed as "Brasil". The street and number are combined into
            // Thoroughfare, and no navigation mode is set, unlike the other Open methods.
            var locations = new Placemark
            {
                CountryName = "Brasil",
                AdminArea = pEstado,
                Thoroughfare = pLogradouro + "," + pNumero,
                Locality = pCidade
            };

            var options = new MapLaunchOptions { Name = nome_destino };
            await DeviceUtil.InvokeOnMainThreadAsync(async () =>
            {
                await Map.OpenAsync(locations, options);
            });
        }
    }
}
