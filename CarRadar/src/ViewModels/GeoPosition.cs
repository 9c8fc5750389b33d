/*
 * Plain mutable pair of latitude and longitude values.
 */
namespace CarRadar.ViewModels
{
    public class GeoPosition
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
