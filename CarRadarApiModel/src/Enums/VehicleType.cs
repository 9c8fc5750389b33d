/*
 * Names the vehicle kinds, numbered from 1 so that Scooter is 2 and Bike is 3.
 */
namespace CarRadar.Api.Model.Enums
{
    public enum VehicleType
    {
        Car = 1,
        Scooter,
        Bike
    }
}
