/*
 * Describes a stored subscription: its range, its chosen vendors, how long it lasts and when it
 * started.
 */
namespace CarRadar.Api.Model
{
    using System;
    using System.Collections.Generic;

    public class SubscriptionGetResponse
    {
        public int Range { get; set; }
        public List<Vendor> Vendors { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Repeats the Id, Name and Color fields of CarRentCompany as its own nested type.
        /// </summary>
        public class Vendor
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Color { get; set; }
        }
    }
}
