/*
 * Rectangular map area given by two opposite corner locations.
 */
namespace Dalrilor.Common
{
    public class GeoMapBounds
    {
        public GeoLocation BottomLeft { get; set; }

        public GeoLocation TopRight { get; set; }
    }
}
