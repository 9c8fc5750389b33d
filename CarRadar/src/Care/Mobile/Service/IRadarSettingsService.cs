/*
 * Declares read-write radar settings: a long Distance and an int SubscriptionTime.
 */
namespace Care.Mobile.Service
{
    public interface IRadarSettingsService
    {
        long Distance { get; set; }

        int SubscriptionTime { get; set; }
    }
}
