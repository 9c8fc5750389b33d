// Stand-ins for the phone's device plugins (Xam.Plugin.Geolocator, Plugin.Permissions,
// Xam.Plugin.Connectivity, Xam.Plugin.ExternalMaps) and Xamarin.Essentials' screen metrics: the phone is
// not rebuilt, so these report what the host start hands them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetLastKnownLocationAsync();

        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current => Geolocator;

        public static DeviceGeolocator Geolocator { get; } = new DeviceGeolocator();
    }

    /// <summary>
    /// Reports the position the host start was given; enabled once location permission is granted.
    /// </summary>
    public class DeviceGeolocator : IGeolocator
    {
        public Position Position { get; set; }

        /// <summary>
        /// Always true here, while the plugin reports whether the device can provide a location.
        /// </summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => CrossPermissions.Current.Granted.Contains(Permission.Location);

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Position);

        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (Position != null) return Position;
            await Task.Delay(timeout ?? TimeSpan.FromSeconds(30));
            throw new TimeoutException("No location fix");
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location,
        LocationWhenInUse
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        public HashSet<Permission> Granted { get; } = new HashSet<Permission>();

        /// <summary>
        /// The user answers Allow to every permission asked for.
        /// </summary>
        public Task RequestPermissionsAsync(params Permission[] permissions)
        {
            // There is no prompt and no result here; Plugin.Permissions asks the user and returns
            // a status for each permission.
            Granted.UnionWith(permissions);
            return Task.CompletedTask;
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        private bool _isConnected = true;

        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Connected at start; a change raises ConnectivityChanged.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            // The plugin's IsConnected is read-only and follows the network, but here any code can
            // set it.
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }
    }
}

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default
    }
}

namespace Plugin.ExternalMaps
{
    public class CrossExternalMaps
    {
        public static CrossExternalMaps Current { get; } = new CrossExternalMaps();

        /// <summary>
        /// Stands in for the maps app: writes the destination to the console.
        /// </summary>
        public Task<bool> NavigateTo(string name, double latitude, double longitude, Abstractions.NavigationType navigationType)
        {
            Console.WriteLine($"ExternalMaps.NavigateTo: {name} {latitude} {longitude}");
            return Task.FromResult(true);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static ScreenMetrics ScreenMetrics { get; } = new ScreenMetrics();
    }

    public class ScreenMetrics
    {
        /// <summary>
        /// Fixed at 1920, whereas Xamarin.Essentials reports the device's real screen height.
        /// </summary>
        public double Height => 1920;
    }
}
