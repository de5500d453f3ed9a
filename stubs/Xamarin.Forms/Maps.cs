// Stands in for Xamarin.Forms.Maps: map, pins, positions and spans as data; the geocoder stands in for a service this machine can't reach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees) { Center = center; LatitudeDegrees = latitudeDegrees; LongitudeDegrees = longitudeDegrees; }
        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var degrees = radius.Meters / 111320.0;
            return new MapSpan(center, 2 * degrees, 2 * degrees / Math.Max(0.01, Math.Cos(center.Latitude * Math.PI / 180)));
        }
    }

    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public Map() { Pins = new ElementCollection<Pin>(this); }
        public Map(MapSpan region) : this() { VisibleRegion = region; }
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; }
        public MapSpan VisibleRegion { get; private set; }
        /// <summary>
        /// The region changes at once in this stub, whereas in Xamarin.Forms the call asks the
        /// platform map to move and VisibleRegion follows when the renderer reports it.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }

    // No geocoding service is reachable here: an address has no known position.
    public class Geocoder
    {
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address) => Task.FromResult(Enumerable.Empty<Position>());
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) => Task.FromResult(Enumerable.Empty<string>());
    }
}
