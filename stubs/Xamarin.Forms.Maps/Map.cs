// Stand-in for Xamarin.Forms.Maps, which NuGet does not serve here: a map view that keeps its pins
// and the region it was last moved to, for a renderer to show.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }

        public event EventHandler Clicked;
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }
        public MapType MapType { get; set; }
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// In Xamarin.Forms.Maps, VisibleRegion is updated by the platform renderer after the map
        /// has moved; this stub sets it as soon as MoveToRegion is called.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(object activity, object bundle)
        {
        }
    }
}
