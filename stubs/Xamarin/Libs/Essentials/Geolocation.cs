// Stand-in for Xamarin.Essentials (Geolocation, Geocoding, Location, Placemark). This machine has no GPS and
// no geocoder: the person at the screen says where the phone is, or where an address lies, as "latitude, longitude".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Libs.Phone;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);

        /// <summary>Reads "latitude, longitude" (also "lat;long" or "lat long"), decimal point.</summary>
        internal static Location Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var parts = text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
                && lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180)
                return new Location(lat, lon);
            return null;
        }

        /// <summary>Asks the person until they give a position or cancel (null).</summary>
        internal static async Task<Location> AskAsync(string kind, string title, string message, CancellationToken token = default)
        {
            while (true)
            {
                var answer = await Screen.AskText(kind, title, message, "latitude, longitude", token);
                if (answer == null) return null;
                var location = Parse(answer);
                if (location != null) return location;
                message = "Not a position: \"" + answer + "\". Answer as latitude, longitude (for example -25.43, -49.27)";
            }
        }
    }

    public class Placemark
    {
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
        public string Locality { get; set; }
        public string Thoroughfare { get; set; }

        public override string ToString()
            => string.Join(", ", new[] { Thoroughfare, Locality, AdminArea, CountryName }).Replace(", , ", ", ").Trim(',', ' ');
    }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// Only positions answered to GetLocationAsync in this run are remembered, whereas
        /// Xamarin.Essentials reads the platform's cached fix.
        /// </summary>
        static Location _last;

        /// <summary>The last position the person gave, or null when they never gave one.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(_last);

        /// <summary>
        /// The request's Timeout is ignored, so the prompt waits until answered or cancelled,
        /// whereas Xamarin.Essentials stops waiting after it.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            var location = await Location.AskAsync("gps", "Location",
                "The app asks where the phone is (accuracy " + (request?.DesiredAccuracy ?? GeolocationAccuracy.Default) + "): answer latitude, longitude",
                cancelToken);
            if (location != null) _last = location;
            return location;
        }
    }

    public static class Geocoding
    {
        /// <summary>
        /// Gives at most one location, or an empty sequence on cancel, whereas Xamarin.Essentials
        /// may return several matches.
        /// </summary>
        public static async Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var location = await Location.AskAsync("geocoding", "Geocoding",
                "Where is \"" + address + "\"? Answer latitude, longitude");
            return location == null ? Array.Empty<Location>() : new[] { location };
        }
    }
}
