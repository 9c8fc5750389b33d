/*
 * Plain data types that describe one shared car: where it stands, which rental company offers it,
 * and its model, fuel, range and plates.
 */
namespace CarRadar.Api.Model {
    public class Car {
        public GeoCoordinate Coordinate { get; set; }
        public CarRentCompany CarRentCompany { get; set; }
        public CarType        CarType { get; set; }
        public string         Location { get; set; }
    }

    public class CarRentCompany
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Color { get; set; }
    }

    public class GeoCoordinate
    {
        /// <summary>
        /// Longitude is declared before Latitude, so code that maps coordinate pairs must match
        /// them by name, not by position.
        /// </summary>
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    public class CarType
    {
        /// <summary>
        /// These two hold resource keys, not display text, for the type name and the colour.
        /// </summary>
        public string TypeNameResourceKey { get; set; }
        public string ColorResourceKey { get; set; }
        public string ModelName { get; set; }
        public double Fuel { get; set; }
        public long Range { get; set; }
        public string PlatesNumber { get; set; }
        public string SideNumber { get; set; }
    }
}
