/*
 * Stores two radar settings, Distance and SubscriptionTime, through the base class's value store
 * and raises PropertyChanged only when a setter actually changes the stored value.
 */
using System.ComponentModel;
using Plugin.Settings.Abstractions;

namespace Care.Mobile.Service {
    /// <summary>
    /// Persisted radar settings with change notification.
    /// </summary>
    public class RadarSettingsSettings : SettingsServiceBase, IRadarSettingsService, INotifyPropertyChanged {
        #region Setting Constants

        /// <summary>
        /// Returned by Distance until a value has been stored.
        /// </summary>
        private const long DistanceKeyDefault = 350;

        private const int SubscriptionTimeKeyDefault = 90;

        #endregion


        public long Distance {
            get => GetValueOrDefault(() => Distance, DistanceKeyDefault);
            set {
                // Setting the same value skips both the write and the notification, so assigning
                // 350 before anything is stored raises no event.
                if (Distance == value) {
                    return;
                }

                AddOrUpdate(() => Distance, value);
                // Raised after AddOrUpdate, so handlers reading Distance already get the new
                // value.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Distance)));
            }
        }

        public int SubscriptionTime {
            get => GetValueOrDefault(() => SubscriptionTime, SubscriptionTimeKeyDefault);
            set {
                if (SubscriptionTime == value) {
                    return;
                }

                AddOrUpdate(() => SubscriptionTime, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionTime)));
            }
        }


        #region PropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
