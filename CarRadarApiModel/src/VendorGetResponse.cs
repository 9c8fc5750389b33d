/*
 * Vendor list response from the API; each vendor has a Guid Id, a name, a color string and a
 * vehicle type.
 */
namespace CarRadar.Api.Model
{
    using System;
    using System.Collections.Generic;
    using CarRadar.Api.Model.Enums;

    public class VendorGetResponse
    {
        public List<Vendor> Vendors { get; set; }

        public class Vendor
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Color { get; set; }
            public VehicleType VehicleType { get; set; }
        }
    }
}
