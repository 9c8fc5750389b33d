/*
 * Drives a map screen that shows nearby rental cars as pins, a radius circle around the user,
 * vendor filters and a server-side subscription tied to the device. On the first navigation it
 * waits for location permission and centers the map. It then loads cars, the current subscription
 * and the vendors, each through Retry, and starts a 10-second timer; later visits only reposition
 * the map and reload cars. Each timer tick runs on the main thread, ends an expired subscription
 * locally and reloads cars once the last load is over a minute old. Cars and Pins are handed to
 * every vendor item, which is asked to set pin visibility after each load. Circles[0] is
 * DistanceCircle, and any change to it writes its radius back to the radar settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Plugin.Geolocator.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using TK.CustomMap;
using TK.CustomMap.Overlays;
using Care.Mobile.Service;
using CarRadar.Api.Model;
using CarRadar.Resources;
using CarRadar.Services;
using CarRadar.ViewModels.Base;
using CarRadar.ViewModels.ChildViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CarRadar.Extensions;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Polly;
using System.ComponentModel;
using System.Timers;
using Position = Plugin.Geolocator.Abstractions.Position;

namespace CarRadar.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo on every visit, so the one-time setup is guarded by _initialized
    /// and messages for the user are queued in Alerts.
    /// </summary>
    public class MainPageViewModel: ViewModelBase, INavigatedAware, IAlertable
    {
        private readonly IPageDialogService _dialogService;
        public IRadarSettingsService RadarSettingsService { get; }
        /// <summary>
        /// Created by SetupMapTimer after a successful setup and null before that, hence the
        /// null-conditional calls in the navigation handlers.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Set only after SetupMapOnStart succeeds; until then each visit repeats the full setup.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Read when a timer tick finishes, so a tick already in flight cannot turn the timer back
        /// on after the page is left.
        /// </summary>
        private bool _isNavigatedFrom;
        private bool _isShowingSelectedCar;
        private bool _isLocationAllow;
        private bool _isBusy;
        private bool _isStartSubcriptionBusy;
        /// <summary>
        /// Starting at MinValue makes the one-minute age check in Timer_Elapsed pass until the
        /// first successful load.
        /// </summary>
        private DateTime _lastLoadCarsTime = DateTime.MinValue;
        private ObservableCollection<TKCircle> _circles = new ObservableCollection<TKCircle>();
        private TKCustomMapPin _selectedPin;
        private bool _isSubscriptionEnabled;
        private bool _isLoading;
        private Car _carSelected;
        /// <summary>
        /// Zero-sized span at 0,0 until SetMapPosition or LoadSubscription centers it on the user.
        /// </summary>
        private MapSpan _mapSpan = MapSpan.FromCenterAndRadius(new TK.CustomMap.Position(0, 0), Distance.FromMeters(0));
        private DelegateCommand _showVendorsCommand;
        private DelegateCommand _showInfoCommand;
        private readonly ILocationService _locationService;
        private readonly IFileService fileService;
        private bool _shouldShowVendors;
        private readonly IRestService _restService;
        private bool isConnected;
        private bool _isMenuOpened;
        private ObservableCollection<VendorListItemViewModel> _vendors = new ObservableCollection<VendorListItemViewModel>();

        /// <summary>
        /// This is the same object as Circles[0], which the rest of the class reads for the radius,
        /// so it must stay first in Circles.
        /// </summary>
        public TKCircle DistanceCircle { get; }
        public ObservableCollection<string> Alerts { get; } = new ObservableCollection<string>();

        public bool IsLocationAllow
        {
            get { return _isLocationAllow;}
            set
            {
                if (_isLocationAllow == value)
                    return;

                _isLocationAllow = value;

                OnPropertyChanged(nameof(IsLocationAllow));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;

                // The StartSubcriptionCommand getter builds a new command on every read, so
                // announcing it makes bindings fetch a fresh instance and re-run
                // CanStartSubscription with the new flag values.
                OnPropertyChanged(nameof(StartSubcriptionCommand));
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsStartSubcriptionBusy
        {
            get => _isStartSubcriptionBusy;
            set
            {
                if (_isStartSubcriptionBusy == value)
                    return;

                _isStartSubcriptionBusy = value;

                OnPropertyChanged(nameof(StartSubcriptionCommand));
                OnPropertyChanged(nameof(IsStartSubcriptionBusy));
            }
        }

        public DateTime LastLoadCarsTime
        {
            get => _lastLoadCarsTime;
            set
            {
                // DateTime.Equals compares ticks only, so two values that differ only in Kind
                // count as equal.
                if (DateTime.Equals(_lastLoadCarsTime, value))
                {
                    return;
                }

                _lastLoadCarsTime = value;

                OnPropertyChanged(nameof(LastLoadCarsTime));
            }
        }

        public ObservableCollection<TKCircle> Circles
        {
            get => _circles;
            set
            {
                if (Equals(_circles, value))
                {
                    return;
                }

                _circles = value;

                OnPropertyChanged(nameof(Circles));
            }
        }
        /// <summary>
        /// A new command is built on every read; it forwards the tapped pin to PinSelected.
        /// </summary>
        public DelegateCommand<TKCustomMapPin> PinSelectedCommand =>
            new DelegateCommand<TKCustomMapPin>(p =>
            {
                PinSelected(p);
            });
        public TKCustomMapPin SelectedPin
        {
            get => _selectedPin;
            set
            {
                if (Equals(_selectedPin, value))
                {
                    return;
                }

                _selectedPin = value;

                // IsShowingSelectedCar is computed from the selected car, so this only asks the
                // view to re-read it.
                OnPropertyChanged(nameof(IsShowingSelectedCar));
                OnPropertyChanged(nameof(SelectedPin));
            }
        }
        public ObservableCollection<TKCustomMapPin> Pins { get; } = new ObservableCollection<TKCustomMapPin>();

        public CarPopupViewModel SelectedCarPopupViewModel { get; set; } = new CarPopupViewModel();

        /// <summary>
        /// True whenever a car is selected; the pin alone does not count.
        /// </summary>
        public bool IsShowingSelectedCar => _carSelected != null;

        public DelegateCommand<object> MapClickCommand =>
            new DelegateCommand<object>(arg => MapClick(arg));
        /// <summary>
        /// Setting null also clears SelectedPin, so a map tap or a car disappearing after a reload
        /// hides both the popup and the pin highlight.
        /// </summary>
        public Car CarSelected
        {
            get { return _carSelected; }
            set
            {
                if (_carSelected == value)
                    return;
                _carSelected = value;

                if(_carSelected == null)
                    SelectedPin = null;

                // The popup model is replaced rather than edited, so its own change must be raised
                // for the view to rebind.
                SelectedCarPopupViewModel = GetSelectedCarPopupViewModel();
                RaisePropertyChanged(nameof(SelectedCarPopupViewModel));
                RaisePropertyChanged(nameof(IsShowingSelectedCar));
                RaisePropertyChanged(nameof(CarSelected));
            }
        }
      

        /// <summary>
        /// Builds the popup text from the selected car and returns an empty popup model when no car
        /// is selected. For example, with Range 250, an empty ModelName, Fuel 60 and Location "X",
        /// the result is ModelName set to the company name, RangeKm "Range(km): 250", FulePercetage
        /// 60 and Address "Address: X". A Range of 0 leaves RangeKm empty, and a null Fuel gives 0.
        /// </summary>
        private CarPopupViewModel GetSelectedCarPopupViewModel()
        {
            if (_carSelected == null)
                return new CarPopupViewModel();

            var range = "";

            if (_carSelected.CarType.Range > 0)
            {
                range = $"Range(km): {_carSelected.CarType?.Range}";
            }

            var address = "";

            if (!string.IsNullOrEmpty(_carSelected.Location))
            {
                address = string.Format("Address: {0}", _carSelected?.Location);
            }

            var model = _carSelected.CarType?.ModelName;

            if (string.IsNullOrEmpty(_carSelected.CarType?.ModelName))
            {
                model = _carSelected.CarRentCompany.Name;
            }

            return new CarPopupViewModel()
            {
                ModelName = model,
                RangeKm = range,
                VendorName = _carSelected.CarRentCompany.Name,
                FulePercetage = _carSelected.CarType?.Fuel ?? 0,
                Address = address
            };
        }

        public MapSpan MapSpan
        {
            get { return _mapSpan; }
            set
            {
                if (_mapSpan == value)
                    return;

                _mapSpan = value;

                OnPropertyChanged(nameof(MapSpan));
            }
        }
        /// <summary>
        /// Each read returns a new command whose CanExecute is CanStartSubscription.
        /// </summary>
        public DelegateCommand StartSubcriptionCommand =>
            new DelegateCommand(async () => { await StartSubcription(); }, CanStartSubscription);

        public bool IsSubscriptionEnabled
        {
            get { return _isSubscriptionEnabled; }
            set
            {
                if (_isSubscriptionEnabled == value)
                {
                    return;
                }

                _isSubscriptionEnabled = value;

                OnPropertyChanged(nameof(StartSubcriptionCommand));
                OnPropertyChanged(nameof(IsSubscriptionEnabled));
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;

                OnPropertyChanged(nameof(StartSubcriptionCommand));
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public DelegateCommand StopSubcriptionCommand =>
            new DelegateCommand(async () => { await StopSubcription(); });

        public DelegateCommand OpenMenuCommand => new DelegateCommand(OpenMenu);

        /// <summary>
        /// Assigned once in the constructor, so the view keeps binding to the same instance.
        /// </summary>
        public DelegateCommand ShowVendorsCommand
        {
            get
            {
                return _showVendorsCommand;
            }
            set
            {
                if (Equals(_showVendorsCommand, value))
                {
                    return;
                }

                _showVendorsCommand = value;

                OnPropertyChanged(nameof(ShowVendorsCommand));
            }
        }

        public DelegateCommand ShowInfoCommand
        {
            get
            {
                return _showInfoCommand;
            }
            set
            {
                if (Equals(_showInfoCommand, value))
                {
                    return;
                }

                _showInfoCommand = value;

                OnPropertyChanged(nameof(ShowInfoCommand));
            }

        }
        public DelegateCommand<TKCustomMapPin> SellectedCarDetailsCommand
        {
            get
            {
                return new DelegateCommand<TKCustomMapPin>(async args => { await SellectedCarDetails(args); });
            }

        }
        
        /// <summary>
        /// Pins carry the car's plates number as ID (set in LoadCars), which is how the car is
        /// found. A pin with no matching car does nothing. Otherwise the pin's coordinates are
        /// handed to the device's external maps app, labeled with the rental company name.
        /// </summary>
        private async Task SellectedCarDetails(TKCustomMapPin pin)
        {
            var car = Cars.FirstOrDefault(c => c.CarType.PlatesNumber == pin.ID);

            if (car == null)
                return;

           await CrossExternalMaps.Current.NavigateTo(car.CarRentCompany.Name, pin.Position.Latitude, pin.Position.Longitude, NavigationType.Default);

        }

        public bool ShouldShowVendors
        {
            get { return _shouldShowVendors; }
            set
            {
                if (_shouldShowVendors == value)
                {
                    return;
                }

                _shouldShowVendors = value;

                OnPropertyChanged(nameof(ShouldShowVendors));
            }
        }

        private void ShowVendors()
        {
            ShouldShowVendors = !ShouldShowVendors;
        }
        /// <summary>
        /// Returns true only when there are two or more vendors; for example, a count of 1 gives
        /// false.
        /// </summary>
        private bool CanShowVendors()
        {
            if (Vendors.Count > 1)
                return true;

            return false;
        }
        private void OpenMenu()
        {
            IsMenuOpened = !IsMenuOpened;
        }

        /// <summary>
        /// Sends a DELETE to the "Subscription" API with the installation id as deviceId. Local
        /// state is cleared only after the call returns, so a failure leaves the subscription shown
        /// as active; it queues an alert and reports the exception.
        /// </summary>
        private async Task StopSubcription()
        {
            try
            {
                var installationId =
                    App.MobileServiceClient.InstallationId; // uzywamy jako identyfikator urządzenia po stronie serwera

                await App.MobileServiceClient.InvokeApiAsync<SubscriptionGetResponse>("Subscription", HttpMethod.Delete,
                    new Dictionary<string, string>()
                    {
                        {"deviceId", installationId}
                    });

                IsSubscriptionEnabled = false;
                SubscriptionEndTime = null;
            }
            catch (Exception ex)
            {
                Alerts.Add("Wystąpił błąd podczas usuwania subskrybcji :(");
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Any tap on the map clears the selection, and through the CarSelected setter also clears
        /// SelectedPin.
        /// </summary>
        private void MapClick(object args)
        {
            CarSelected = null;
        }
        /// <summary>
        /// Blocks a start while cars or setup are loading, while offline, while a subscription is
        /// active or while a start is already running. For example, online with every other flag
        /// false gives true.
        /// </summary>
        private bool CanStartSubscription()
        {
            if (IsBusy || !IsConnected || IsSubscriptionEnabled || IsLoading || IsStartSubcriptionBusy)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Kept current from the connectivity plugin on first navigation, on each
        /// ConnectivityChanged event and on every timer tick.
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            private set
            {
                if (value == isConnected)
                {
                    return;
                }

                isConnected = value;

                OnPropertyChanged(nameof(StartSubcriptionCommand));
                OnPropertyChanged(nameof(IsConnected));
            }
        }
        public ObservableCollection<VendorListItemViewModel> Vendors
        {
            get => _vendors;
            private set
            {
                if (Equals(_vendors, value))
                {
                    return;
                }

                _vendors = value;

                OnPropertyChanged(nameof(Vendors));
            }
        }
        /// <summary>
        /// Tapping a vendor row flips whether that vendor is included; StartSubcription sends only
        /// enabled vendors. The command uses nothing but its argument, which is why it can be built
        /// in a property initializer.
        /// </summary>
        public DelegateCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs> VendorTapCommand { get; } = new DelegateCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs>(e =>
        {
            var viewmodel = e.ItemData as VendorListItemViewModel;
            viewmodel.IsEnabled = !viewmodel.IsEnabled;

            var status = viewmodel.IsEnabled ? "selected" : "unselected";

            Analytics.TrackEvent($"Vendor {viewmodel.Name} is {status}");
        });

        /// <summary>
        /// A tap anywhere else in the app closes the vendor panel.
        /// </summary>
        public DelegateCommand AppTapCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ShouldShowVendors = false;
                });
            }
        }

        public bool IsMenuOpened
        {
            get { return _isMenuOpened; }
            set
            {
                if (_isMenuOpened == value)
                    return;

                _isMenuOpened = value;
                // Raised together with the flag so bindings re-read the command whenever the menu
                // state changes.
                OnPropertyChanged(nameof(OpenMenuCommand));
                OnPropertyChanged(nameof(IsMenuOpened));
            }
        }

        /// <summary>
        /// Refilled in place by LoadCars; vendor items hold this same instance.
        /// </summary>
        public ObservableCollection<Car> Cars { get; } = new ObservableCollection<Car>();

        /// <summary>
        /// Only wires services and builds the circle and commands. Location, data and the timer are
        /// set up later in OnNavigatedTo.
        /// </summary>
        public MainPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IRadarSettingsService radarSettingsService,
            IRestService restService,
            ILocationService locationService,
            IFileService fileService) : base(navigationService)
        {
            _dialogService = dialogService;
            _restService = restService;
            _locationService = locationService;
            this.fileService = fileService;
            RadarSettingsService = radarSettingsService;

            Title = Lang.AppName_Title;
            // Starts at the last known position and the stored radius, before any fresh fix is
            // taken.
            DistanceCircle = new TKCircle()
            {
                Center = _locationService.LastKnownPosition.GetTkPosition(), 
                Radius = RadarSettingsService.Distance,
                Color = Color.Pink.MultiplyAlpha(0.4),
                StrokeWidth = 1

            };
            // Every property change on the circle, including Center moves, rewrites the stored
            // distance, so radius edits made on the map persist.
            DistanceCircle.PropertyChanged += DistanceCircle_PropertyChanged;
            Circles.Add(DistanceCircle);


            StartSubcriptionCommand.ObservesProperty(() => IsBusy)
                .ObservesProperty(() => IsConnected)
                .ObservesProperty(() => IsLoading)
                .ObservesProperty(() => IsSubscriptionEnabled);

            ShowVendorsCommand = new DelegateCommand(ShowVendors)
                .ObservesProperty(() => Vendors);

            // Captures the constructor's navigation service to open "InfoPage".
            ShowInfoCommand = new DelegateCommand(async () => { await navigationService.NavigateAsync("InfoPage"); });
        }

        /// <summary>
        /// The cast truncates, so a radius of 1500.7 m is stored as 1500.
        /// </summary>
        private void DistanceCircle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RadarSettingsService.Distance = (long) DistanceCircle.Radius;
        }

       
        /// <summary>
        /// Sets CarSelected to null when no car has a plates number equal to the pin ID, which
        /// hides the popup.
        /// </summary>
        private void PinSelected(TKCustomMapPin pin)
        {
           CarSelected = Cars.FirstOrDefault(c => c.CarType.PlatesNumber == pin.ID);
           Analytics.TrackEvent("Pin Selected!");
        }

        /// <summary>
        /// Takes a fresh position instead of the circle center and sends it with the enabled
        /// vendors, the circle radius and the configured duration. IsStartSubcriptionBusy blocks a
        /// second start through CanStartSubscription until finally resets it. Any failure,
        /// including an unparsable id, ends in the catch with an error alert, and the subscription
        /// flags stay unchanged.
        /// </summary>
        private async Task StartSubcription()
        {
            IsStartSubcriptionBusy = true;

            try
            {
                var pos = await _locationService.GetPosition();
                Analytics.TrackEvent("Subscrition starting...");

                // Guid.Parse throws a FormatException on a vendor id that is not a GUID, which
                // aborts the whole request.
                var vendorsIds = Vendors.Where(v => v.IsEnabled).Select(v => Guid.Parse(v.Id)).ToList();

                await _restService.PostSubscrition(new SubscriptionRequest()
                {
                    Lon = pos.Longitude,
                    Lat = pos.Latitude,
                    Range = (int) Circles[0].Radius,
                    Duration = TimeSpan.FromMinutes(RadarSettingsService.SubscriptionTime),
                    DeviceId = Guid.Parse(App.DeviceId), // uzywamy jako identyfikator urządzenia po stronie serwera
                    Vendors = vendorsIds
                });

                IsSubscriptionEnabled = true;
                // The end time is computed on the device from the current UTC time. For example, a
                // SubscriptionTime of 30 gives now plus 30 minutes, which Timer_Elapsed compares
                // against.
                SubscriptionEndTime = DateTime.UtcNow + TimeSpan.FromMinutes(RadarSettingsService.SubscriptionTime);

                Alerts.Add(Lang.Subscription_Added_Toast);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Alerts.Add(Lang.Subscription_Add_Error_Toast);
            }
            finally
            {
                IsStartSubcriptionBusy = false;
            }
        }

        private DateTime? _subscriptionEndTime;
        /// <summary>
        /// Held in UTC; null means no active subscription. Timer_Elapsed resets it to null once the
        /// time has passed.
        /// </summary>
        public DateTime? SubscriptionEndTime
        {
            get { return _subscriptionEndTime; }
            set
            {
                if (_subscriptionEndTime == value)
                    return;

                _subscriptionEndTime = value;
                OnPropertyChanged(nameof(SubscriptionEndTime));
            }
        }

        /// <summary>
        /// RetryAsync(3) allows one attempt plus three immediate retries with no delay. Each failed
        /// attempt is reported before it is rethrown, so an action that always fails produces four
        /// reports, and the last exception reaches the caller.
        /// </summary>
        private async Task Retry(Func<Task> action)
        {
            var retryPolicy = Policy
                .Handle<Exception>()
                .RetryAsync(3);

            await retryPolicy.ExecuteAsync(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    throw;
                }
            });
        }

        /// <summary>
        /// The flag matters because a tick that is already running re-enables the timer in its
        /// finally block unless the page has been left.
        /// </summary>
        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            _isNavigatedFrom = true;
            _timer?.Stop();
        }

        /// <summary>
        /// Once setup has succeeded, or while it is still loading, a visit only re-centers the map,
        /// reloads cars and restarts the timer. Otherwise it runs the full setup and waits for
        /// location permission.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            _isNavigatedFrom = false;

            if (_initialized || IsLoading)
            {
                var position = await _locationService.GetPosition();
                await SetMapPosition(position);
                await LoadCars(position);

                _timer?.Start();
            }
            else
            {
                IsConnected = CrossConnectivity.Current.IsConnected;
                // Unsubscribing first keeps repeated setup attempts from attaching the handler
                // more than once.
                CrossConnectivity.Current.ConnectivityChanged -= OnConnectivityChanged;
                CrossConnectivity.Current.ConnectivityChanged += OnConnectivityChanged;

                try
                {
                    if (await _locationService.IsAllowLoaction())
                    {
                        IsLocationAllow = true;
                        await SetupMapOnStart();
                    }
                    else
                    {
                        // Permission is polled every 400 ms until it is granted and SetupMapOnStart
                        // returns true. Any exception SetupMapOnStart rethrows leaves this loop for the
                        // catch below, and _initialized stays false.
                        while (true)
                        {
                            if (await _locationService.IsAllowLoaction() == false)
                            {
                                IsLocationAllow = false;
                                await Task.Delay(400);
                            }
                            else
                            {
                                var setupedMap = await SetupMapOnStart();

                                if (setupedMap)
                                    break;
                            }
                        }
                        IsLocationAllow = true;
                    }
                }
                catch (Exception)
                {
                    // SetupMapOnStart has reported the error; the next visit to the page tries again.
                    Alerts.Add(Lang.ErrorCommon_Toast);
                    return;
                }

                // Reached only when a setup run returned true without throwing.
                _initialized = true;
            }
        }

        /// <summary>
        /// Returns false without doing anything when permission is missing, because permission can
        /// change between the caller's check and this one. The order matters: the map is centered
        /// first. LoadSubscription may then resize the circle and re-zoom, and vendors come last
        /// because their items act on the pins that LoadCars built. IsLoading blocks starting a
        /// subscription for the whole run, and exceptions are reported and rethrown to
        /// OnNavigatedTo.
        /// </summary>
        private async Task<bool> SetupMapOnStart()
        {
            if(await _locationService.IsAllowLoaction())
            {
                try
                {
                    IsLoading = true;
                    var position = await _locationService.GetPosition();
                    await SetMapPosition(position);

                    await Retry(async () => { await LoadCars(position); });

                    await Retry(async () => { await LoadSubscription(); });
                    await Retry(async () => { await LoadVendors(); });

                    // The timer starts only after the data is loaded; any earlier timer is stopped
                    // first.
                    SetupMapTimer();
                    return true;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    throw;
                }
                finally
                {
                    IsLoading = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the "Vendor" API for vendors near a fresh position. The coordinates are formatted
        /// with the invariant culture, so 52.23 is always sent as "52.23" and never "52,23". The
        /// list is rebuilt sorted by VehicleType, and every vendor starts enabled.
        /// </summary>
        private async Task LoadVendors()
        {
            var position = await _locationService.GetPosition();
            var response = await App.MobileServiceClient.InvokeApiAsync<object, VendorGetResponse>("Vendor", null, HttpMethod.Get,
                new Dictionary<string, string>()
                {
                    {"lat", position.Latitude.ToString(CultureInfo.InvariantCulture)},
                    {"lon", position.Longitude.ToString(CultureInfo.InvariantCulture)}
                });

            // Clearing happens only after the response arrives, so a failed request keeps the
            // previous list.
            Vendors.Clear();
            foreach (var vendor in response.Vendors.OrderBy(v => v.VehicleType).ToList())
            {
                var viewmodel = new VendorListItemViewModel(Cars, Pins)
                {
                    Id = vendor.Id.ToString(),
                    Color = Color.FromHex(vendor.Color),
                    Name = vendor.Name,
                    IsEnabled = true,
                    VehicleType = vendor.VehicleType
                };

                Vendors.Add(viewmodel);
            }
        }
        /// <summary>
        /// Looks up the device's subscription by installation id; a null response changes nothing.
        /// Otherwise it restores the duration, radius, flags and end time. For example, a start of
        /// 10:00 UTC with 45 minutes gives an end of 10:45 UTC and a SubscriptionTime of 45. Every
        /// exception is reported and swallowed, so setup continues without subscription state.
        /// </summary>
        private async Task LoadSubscription()
        {
            try
            {
                // uzywane jako identyfikator urzadzenia - powinno byc unikalne
                var installationId = App.MobileServiceClient.InstallationId;

                var subscription = await App.MobileServiceClient.InvokeApiAsync<SubscriptionGetResponse>("Subscription", HttpMethod.Get,
                    new Dictionary<string, string>()
                    {
                        {"deviceId", installationId},
                    });

                if (subscription != null)
                {
                    // The cast drops fractional minutes, so 45.5 becomes 45.
                    RadarSettingsService.SubscriptionTime = (int) subscription.Duration.TotalMinutes;
                    // Assigning the radius fires DistanceCircle_PropertyChanged, which also stores
                    // it as the radar distance.
                    Circles[0].Radius = subscription.Range;
                    IsSubscriptionEnabled = true;
                    SubscriptionEndTime = subscription.StartTime.ToUniversalTime() + subscription.Duration;

                    var position = await _locationService.GetPosition();

                    // Zooms out by 100 m beyond the restored radius, so the whole circle fits on
                    // screen.
                    MapSpan = MapSpan.FromCenterAndRadius(position.GetTkPosition(), Distance.FromMeters(Circles[0].Radius + 100));
                }
            }
            catch (MobileServiceInvalidOperationException exception)
            {
                Crashes.TrackError(exception);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// The alert is queued only when the connection is lost; regaining it just updates
        /// IsConnected.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs args)
        {
            IsConnected = args.IsConnected;
            if (!IsConnected)
            {
                Alerts.Add(Lang.InternetAccessError_Toast);
            }
        }
        private void SetupMapTimer()
        {
            _timer?.Stop();
            // Ticks every 10 s with AutoReset; Timer_Elapsed disables it while a tick is being
            // handled.
            _timer = new Timer(10000)
            {
                AutoReset = true, Interval = 10000
            };

            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// Sends the position to the "Car" API and replaces Cars with the result. Pins are
        /// reconciled by exact coordinates rather than rebuilt. For example, old pins at A and B
        /// with cars now at B and C keep B, add C and remove A. Vendor visibility is then
        /// reapplied, and a selection whose plates number has no pin is cleared. Errors are
        /// reported and alerted, and IsBusy is always reset.
        /// </summary>
        private async Task LoadCars(Position pos)
        {
            var geoPosition = new GeoPosition()
            {
                Lat = pos.Latitude,
                Lon = pos.Longitude
            };

            try
            {
                // While IsBusy is set, CanStartSubscription returns false.
                IsBusy = true; 
             
                var response = await App.MobileServiceClient.InvokeApiAsync<GeoPosition, CarResponse>("Car", geoPosition, System.Threading.CancellationToken.None);

                Cars.Clear();
                response.Cars.ForEach(Cars.Add);
                // Rysowanie pinów

                var pinsToKeep = Pins.Where(p => response.Cars.Any(r => r.Coordinate.Latitude == p.Position.Latitude && r.Coordinate.Longitude == p.Position.Longitude))
                    .ToList();

                foreach (var car in response.Cars)
                {
                    if (!pinsToKeep.Any(p => car.Coordinate.Latitude == p.Position.Latitude && car.Coordinate.Longitude == p.Position.Longitude))
                    {
                        // Picks the marker image from the rental company id.
                        var imageFileName = GetImageFileName(car.CarRentCompany.Id);

                        var pin = new TKCustomMapPin()
                        {
                            Position = new TK.CustomMap.Position(car.Coordinate.Latitude, car.Coordinate.Longitude),
                            DefaultPinColor = Color.FromHex(car.CarRentCompany.Color),
                            ID = car.CarType.PlatesNumber,
                            IsCalloutClickable = false,
                            ShowCallout = false,
                            Image = ImageSource.FromFile(imageFileName)
                        };

                        Pins.Add(pin);
                    }
                }

                // Iterates over a copy, because removing items from Pins while enumerating it
                // directly would throw.
                Pins.ToList().ForEach(p =>
                {
                    if (!response.Cars.Any(r => r.Coordinate.Latitude == p.Position.Latitude && r.Coordinate.Longitude == p.Position.Longitude))
                    {
                        Pins.Remove(p);
                    }
                });

                // Runs after pins are settled, so newly added pins also respect the vendor
                // toggles.
                Vendors.ForEach(v => v.SetPinVisibility());

                LastLoadCarsTime = DateTime.UtcNow;

                if (CarSelected != null)
                {
                    // A pin ID is the car's plates number, so this checks whether the selected car
                    // is still on the map.
                    if (!Pins.Any(p => p.ID == CarSelected.CarType.PlatesNumber))
                    {
                        CarSelected = null;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Alerts.Add(Lang.ErrorCommon_Toast);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Joins the company name and model, a line break, then the model again; for example, "Acme
        /// Mini" on the first line and "Mini" on the second.
        /// </summary>
        private string GetPinTitle(Car car)
        {
            return car.CarRentCompany.Name + " " + car.CarType.ModelName + Environment.NewLine + car.CarType.ModelName;
        }

        /// <summary>
        /// Removes hyphens from the company id and uses "&lt;id&gt;.png" when the file service
        /// reports that the image exists; otherwise it returns the fixed fallback file name. For
        /// example, "a-b-c" becomes "abc.png" if that image exists.
        /// </summary>
        private string GetImageFileName(string id)
        {
            id = id.Replace("-", "");

            var fileName = $"{id}.png";

            // The existence check is given the id without the extension.
            if (!fileService.ImageExsist(id))
            {
                fileName = $"d62e032272494b189356cf7c7fd4bbb3.png";
            }

            return fileName;
        }

        /// <summary>
        /// Zooms to the circle radius plus 100 m, so a 1000 m radius gives a 1100 m span. Moving
        /// the circle center also triggers DistanceCircle_PropertyChanged.
        /// </summary>
        private async Task SetMapPosition(Position pos)
        {
            MapSpan = MapSpan.FromCenterAndRadius(pos.GetTkPosition(), Distance.FromMeters(Circles[0].Radius + 100));


            Circles[0].Center = pos.GetTkPosition();
        }
        /// <summary>
        /// Runs on a timer thread. The timer is disabled before the work is posted to the main
        /// thread, so a slow tick can never overlap the next one. The finally block turns it back
        /// on, and that also happens on the early return when location is denied, unless the page
        /// was left meanwhile.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Enabled = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {

                    // Expiry is decided locally. For example, with an end of 10:45 UTC, the first
                    // tick after that time turns the subscription off without asking the server.
                    if (SubscriptionEndTime != null && DateTime.UtcNow > SubscriptionEndTime)
                    {
                        SubscriptionEndTime = null;

                        IsSubscriptionEnabled = false;
                    }

                    // Connectivity is re-read on every tick, so the start command's state is
                    // corrected even if a ConnectivityChanged event was missed.
                    IsConnected = CrossConnectivity.Current.IsConnected;

                    if (await _locationService.IsAllowLoaction() == false)
                    {
                        IsLocationAllow = false;
                        return;
                    }
                    else
                    {
                        IsLocationAllow = true;
                    }

                    var pos = await _locationService.GetPosition();

                    // Ticks come about every 10 s, but cars reload only when the last load is over
                    // a minute old. For example, a load at 10:00:00 is repeated on the first tick
                    // after 10:01:00.
                    if (LastLoadCarsTime + TimeSpan.FromMinutes(1) < DateTime.UtcNow)
                    {
                        await LoadCars(pos);
                    }
                }
                catch (Exception exception)
                {
                    // Tick failures are only reported; no alert is shown, and the timer is still
                    // re-enabled below.
                    Crashes.TrackError(exception);
                }
                finally
                {
                    _timer.Enabled = !_isNavigatedFrom;
                }
            });
        }
    }
}
