/*
 * Input for creating a subscription: a point, a range around it, the device, the chosen vendors
 * and a duration.
 */
namespace CarRadar.Api.Model
{
    using System;
    using System.Collections.Generic;

    public class SubscriptionRequest
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
        public int Range { get; set; }
        public Guid DeviceId { get; set; }
        /// <summary>
        /// Vendors are sent here as Guid ids, while SubscriptionGetResponse returns vendor ids as
        /// strings.
        /// </summary>
        public List<Guid> Vendors { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class PutSubscriptionRequest
    {
    }
}
