/*
 * Wraps the Geolocator plugin to supply the device position with fallbacks. When geolocation is
 * available and enabled, GetPosition first refreshes LastKnownPosition from the cached fix, then
 * tries a fresh fix within 400 ms. If either step fails, it returns the cached position, or fixed
 * default coordinates when there is none. When geolocation is unavailable or disabled, it returns
 * LastKnownPosition unchanged. IsAllowLoaction asks for location permissions only in that
 * unavailable or disabled case.
 */
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;

namespace CarRadar.Services
{
    public class LocationService : ILocationService
    {
        private IGeolocator _provider;

        public LocationService()
        {
            _provider = CrossGeolocator.Current; 
        }

        public Position LastKnownPosition { get; private set; }

        /// <summary>
        /// Fixed fallback coordinates, built as a new instance on each read.
        /// </summary>
        private Position _defaultPosition { get => new Position(51.107, 17.038); }

        public async Task<Position> GetPosition()
        {
            if (_provider.IsGeolocationAvailable && _provider.IsGeolocationEnabled)
            {
                try
                {
                    // The ?? keeps the previous value when the plugin has no cached fix.
                    LastKnownPosition = await _provider.GetLastKnownLocationAsync() ?? LastKnownPosition;
                    try
                    {
                        // Any failure here, including the short timeout expiring, goes to the
                        // inner catch and is not reported.
                        LastKnownPosition = await _provider.GetPositionAsync(timeout: TimeSpan.FromMilliseconds(400));
                        return LastKnownPosition;
                    }
                    catch (Exception)
                    {
                        if (LastKnownPosition == null)
                        {
                            return _defaultPosition;
                        }
                        return LastKnownPosition;
                    }

                }
                catch (Exception ex)
                {
                    // Only failures outside the inner try, such as from GetLastKnownLocationAsync,
                    // are sent to App Center.
                    Crashes.TrackError(ex);

                    if (LastKnownPosition == null)
                    {
                        return _defaultPosition;
                    }
                    return LastKnownPosition;
                }
            }
            else
            {
                // May be null if no position was ever obtained.
                return LastKnownPosition;
            }
        }

        public async Task<bool> IsAllowLoaction()
        {
            try
            {
                if (!_provider.IsGeolocationAvailable || !_provider.IsGeolocationEnabled)
                {
                    // The permission result is not inspected. False is returned even when the user
                    // grants access, so callers must check again later.
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location, Permission.LocationWhenInUse);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and treated as location not allowed.
                Crashes.TrackError(ex);

                return false;
            }
        }
    }
}
