// Stand-in for the phone (the Android/iOS platform that hosts the Xamarin.Forms app), which cannot run
// here: it does the platform's part and no more. It runs a UI thread with its SynchronizationContext,
// timers and an animation ticker, draws nothing, creates the app, hands it the device id as the push
// registration would, and gives the geolocator the device's position.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CarRadar.Host
{
    public class Phone : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _uiThread;

        private Phone()
        {
            _uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _uiThread.Start();
        }

        public App App { get; private set; }

        public bool IsUiThread => Thread.CurrentThread == _uiThread;

        /// <summary>
        /// Boots the app as the platform would, with the device at the given position (none: no fix).
        /// </summary>
        public static Phone Start(Position position)
        {
            var phone = new Phone();
            CrossGeolocator.Geolocator.Position = position;
            Device.PlatformServices = new PlatformServices(phone);
            Ticker.SetDefault(new PhoneTicker(phone));
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            phone.App = phone.Run(() => new App());
            App.SetDeviceId(App.MobileServiceClient.InstallationId);
            return phone;
        }

        /// <summary>
        /// Switches the phone off: nothing more runs on its UI thread.
        /// </summary>
        public void Stop() => _queue.CompleteAdding();

        public T Run<T>(Func<T> function)
        {
            var result = default(T);
            Send(_ => result = function(), null);
            return result;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!_queue.IsAddingCompleted)
                _queue.TryAdd((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            error?.Throw();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Unhandled exception on the UI thread: {e}");
                }
            }
        }

        public static void Main(string[] args)
        {
            var position = args.Length >= 2
                ? new Position(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture))
                : null;
            var phone = Start(position);
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.Wait();
            phone.Stop();
        }

        private class PlatformServices : IPlatformServices
        {
            private readonly Phone _phone;

            public PlatformServices(Phone phone) => _phone = phone;

            public bool IsInvokeRequired => !_phone.IsUiThread;

            /// <summary>
            /// Always Light here, whereas Android and iOS report the theme the user has set.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Android and iOS report "Android" and "iOS" here, so checks against Device.Android or
            /// Device.iOS are false on this host.
            /// </summary>
            public string RuntimePlatform => "Host";

            public void BeginInvokeOnMainThread(Action action) => _phone.Post(_ => action(), null);

            public Ticker CreateTicker() => new PhoneTicker(_phone);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// Every NamedSize gives 14 here; the Android and iOS services give each named size its
            /// own value.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            public Color GetNamedColor(string name) => Color.Default;

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => _phone.Post(__ =>
                {
                    if (!callback()) timer.Dispose();
                }, null), null, interval, interval);
            }

            /// <summary>
            /// This member and the others through OpenUriAction throw here, while the Android and
            /// iOS services hash, download, give isolated storage and open links.
            /// </summary>
            public string GetHash(string input) => throw new NotSupportedException();

            public string GetMD5Hash(string input) => throw new NotSupportedException();

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            public void QuitApplication() => throw new NotSupportedException();

            /// <summary>
            /// Every view measures as zero size here, because there is no native view to measure.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }

        private class PhoneTicker : Ticker
        {
            private readonly Phone _phone;
            private Timer _timer;

            public PhoneTicker(Phone phone) => _phone = phone;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _phone.Post(__ => SendSignals(), null), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
