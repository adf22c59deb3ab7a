// Stands in for Plugin.Geolocator (Xam.Plugin.Geolocator, which can't be had here): the phone's own GPS position and
// the great-circle distance between two map positions. This machine has no GPS: the phone's position is the one the
// GUARDIAN_PHONE_LOCATION setting gives ("latitude,longitude", read here only); unset, geolocation is unavailable.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message) { }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    class GeolocatorImplementation : IGeolocator
    {
        static double[] Fix()
        {
            var parts = (Environment.GetEnvironmentVariable("GUARDIAN_PHONE_LOCATION") ?? "").Split(',');
            var values = new double[2];
            return parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out values[0])
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[1]) ? values : null;
        }

        public bool IsGeolocationAvailable => Fix() != null;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var fix = Fix() ?? throw new GeolocationException("Geolocation is not available on this device");
            return Task.FromResult(new Position { Latitude = fix[0], Longitude = fix[1], Timestamp = DateTimeOffset.Now });
        }
    }

    public static class GeolocatorUtils
    {
        public enum DistanceUnits { Kilometers, Miles }

        const double EarthRadiusKm = 6371.0;

        // haversine formula over the mean Earth radius
        public static double CalculateDistance(Xamarin.Forms.Maps.Position from, Xamarin.Forms.Maps.Position to, DistanceUnits units = DistanceUnits.Kilometers)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(to.Latitude - from.Latitude) / 2), 2)
                + Math.Cos(Rad(from.Latitude)) * Math.Cos(Rad(to.Latitude)) * Math.Pow(Math.Sin(Rad(to.Longitude - from.Longitude) / 2), 2);
            var km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }
}
