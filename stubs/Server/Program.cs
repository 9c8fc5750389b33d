// Stand-in for CarRadar's backend (the custom APIs of its mobile app service), which cannot be had: a
// small ASP.NET Core minimal API over a JSON data file (data.json beside it, or --data PATH), bound where
// --urls says. It answers the Car, Vendor, Subscription and Feedback calls the app makes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CarRadar.Api.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace CarRadar.Server
{
    public static class Program
    {
        /// <summary>
        /// Cars farther than this from the position asked about are left out.
        /// </summary>
        public const double RadiusMeters = 2000;

        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var data = JsonSerializer.Deserialize<Data>(
                File.ReadAllText(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")),
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var subscriptions = new ConcurrentDictionary<Guid, (SubscriptionRequest Request, DateTime StartTime)>();

            List<Car> CarsInRange(double lat, double lon) =>
                data.Cars.Where(c => Meters(lat, lon, c.Coordinate.Latitude, c.Coordinate.Longitude) <= RadiusMeters).ToList();

            SubscriptionGetResponse Answer((SubscriptionRequest Request, DateTime StartTime) s) => new SubscriptionGetResponse
            {
                Range = s.Request.Range,
                Duration = s.Request.Duration,
                StartTime = s.StartTime,
                Vendors = data.Vendors.Where(v => s.Request.Vendors.Contains(v.Id))
                    .Select(v => new SubscriptionGetResponse.Vendor { Id = v.Id.ToString(), Name = v.Name, Color = v.Color }).ToList()
            };

            app.Use(async (context, next) =>
            {
                Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
                if (!IsKey(context.Request.Headers["X-AUTH"]))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });

            app.MapPost("/api/Car", (GeoPosition position) => new CarResponse { Cars = CarsInRange(position.Lat, position.Lon) });

            app.MapGet("/api/Vendor", (double lat, double lon) =>
            {
                var ids = CarsInRange(lat, lon).Select(c => c.CarRentCompany.Id).ToList();
                return new VendorGetResponse { Vendors = data.Vendors.Where(v => ids.Contains(v.Id.ToString())).ToList() };
            });

            app.MapPost("/api/Subscription", (SubscriptionRequest request) =>
            {
                subscriptions[request.DeviceId] = (request, DateTime.UtcNow);
                return Results.Ok();
            });

            app.MapGet("/api/Subscription", (Guid deviceId) =>
                subscriptions.TryGetValue(deviceId, out var s) && s.StartTime + s.Request.Duration > DateTime.UtcNow
                    ? Results.Ok(Answer(s))
                    : Results.NoContent());

            app.MapDelete("/api/Subscription", (Guid deviceId) =>
                subscriptions.TryRemove(deviceId, out var s) ? Results.Ok(Answer(s)) : Results.NoContent());

            app.MapPost("/api/Feedback", (FeedbackRequest request) =>
            {
                Console.WriteLine($"Feedback from {request.Email}: {request.Content}");
                return Results.Ok();
            });

            return app;
        }

        /// <summary>
        /// The app's keys are GUIDs whose every byte is odd.
        /// </summary>
        private static bool IsKey(string key) =>
            Guid.TryParse(key, out var guid) && guid.ToByteArray().All(b => b % 2 == 1);

        private static double Meters(double lat1, double lon1, double lat2, double lon2)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2) +
                    Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lon2 - lon1) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        private class Data
        {
            public List<VendorGetResponse.Vendor> Vendors { get; set; }
            public List<Car> Cars { get; set; }
        }

        private class GeoPosition
        {
            public double Lat { get; set; }
            public double Lon { get; set; }
        }
    }
}
