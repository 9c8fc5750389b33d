// Stand-in for Microsoft.AppCenter (analytics and crash reporting service), which is not rebuilt:
// each call writes one line to the console.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"AppCenter.Start: {string.Join(", ", Array.ConvertAll(services, s => s.Name))}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name) => Console.WriteLine($"Analytics.TrackEvent: {name}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception) => Console.WriteLine($"Crashes.TrackError: {exception}");
    }
}
