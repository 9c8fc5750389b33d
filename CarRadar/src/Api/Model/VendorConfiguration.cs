/*
 * Holds a fixed GUID-format string identifier for each car-sharing vendor as compile-time
 * constants, so they can be used wherever a constant expression is required.
 */
namespace CarRadar.Api.Model
{
    public class VendorConfiguration
    {
        public const string TraficarId = "b01d54be-7345-4a1d-8a17-c440879ef217";
        public const string VozillaId = "df7aecf7-8a5e-4e65-bc33-f96fe2a1bc9e";
        public const string PanekId = "d62e0322-7249-4b18-9356-cf7c7fd4bbb3";
        public const string Car2GoId = "d62e0322-7249-4b18-9356-cf7c7fd4bbb4";
        public const string EnjoyId = "d62e0322-7249-4b18-9356-cf7c7fd4bbb5";
        public const string ZipCar = "d62e0322-7249-4b18-9356-cf7c7fd4bbb6";

    }
}
