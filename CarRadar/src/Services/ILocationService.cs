/*
 * Declares location access: last known position, a fresh position and a permission check.
 */
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;

namespace CarRadar.Services
{
    public interface ILocationService
    {
        Position LastKnownPosition { get; }

        Task<Position> GetPosition();

        Task<bool> IsAllowLoaction();
    }
}
