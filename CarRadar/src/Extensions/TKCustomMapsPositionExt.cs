/*
 * Converts a Geolocator Position to a TK.CustomMap Position by copying latitude and longitude;
 * null input gives the default TK position.
 */
using Plugin.Geolocator.Abstractions;

namespace CarRadar.Extensions
{
    public static class TKCustomMapsPositionExt
    {
        public static TK.CustomMap.Position GetTkPosition(this Position position)
        {
            if (position == null)
            {
                return default;
            }

            return new TK.CustomMap.Position(position.Latitude, position.Longitude);
        }
    }
}
