/*
 * Pairs an ILocation with its map Position. Both are set only by the internal constructor and can
 * only be read from outside afterwards.
 */
using Galdevio.Mobile.GTO.Interfaces;
using Galdevio.Mobile.GTO.Models;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace Galdevio.Mobile.GTO.Helpers
{
    internal class Map
    {
        internal ILocation Location { get; private set; }
        internal Position Position { get; private set; }

        internal Map(ILocation location, Position position)
        {
            Location = location;
            Position = position;
        }
    }

}
