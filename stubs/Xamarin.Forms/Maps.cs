// Stand-in for Xamarin.Forms.Maps (the real library can't be had here): a map that keeps its pins and the
// region shown, and a geocoder that answers with the coordinates themselves (no address data here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps;

public struct Position
{
    public Position(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    public double Latitude { get; }
    public double Longitude { get; }

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
}

public struct Distance
{
    internal readonly double Kilometers;

    Distance(double kilometers)
    {
        Kilometers = kilometers;
    }

    public static Distance FromKilometers(double kilometers) => new Distance(kilometers);
}

public sealed class MapSpan
{
    internal Position Center;
    internal Distance Radius;

    public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan { Center = center, Radius = radius };

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.###} km)", Center, Radius.Kilometers);
}

public enum PinType { Generic, Place }

public class Pin : Element
{
    public Position Position { get; set; }
    public string Label { get; set; }
    public string Address { get; set; }
    public PinType Type { get; set; }
    public object MarkerId { get; set; }
}

public class Map : View
{
    public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
    public bool IsShowingUser { get => Get<bool>(); set => Set(value); }
    internal MapSpan Region { get; private set; }

    public void MoveToRegion(MapSpan mapSpan) => Region = mapSpan;
}

public sealed class Geocoder
{
    public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
    {
        return Task.FromResult<IEnumerable<string>>(new[] { position.ToString() });
    }
}
