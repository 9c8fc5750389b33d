/*
 * Harness shared by all tests. Backend, the collection fixture, picks a free loopback port, points
 * the app at it through CARRADAR_API_URL, sends Console into one synchronized StringWriter and
 * starts the server before the collection and stops it after; tests read the console by Mark and
 * Printed. Booted starts the app on a Phone at a fixed position, waits for the main page to load
 * and offers finding, tapping and polling on it. Parallel runs are off since all tests share the
 * console, the variable, the settings file and one server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CarRadar.Host;
using CarRadar.ViewModels;
using CarRadar.Views;
using Microsoft.AspNetCore.Builder;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarRadar.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, which the app is pointed at, and the console,
    /// where the stand-ins write what they are asked.
    /// </summary>
    public sealed class Backend : IAsyncLifetime
    {
        public static readonly StringWriter Console = new StringWriter();
        private static readonly TextWriter Synchronized = TextWriter.Synchronized(Console);
        private readonly string _url;
        private WebApplication _server;

        public Backend()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Environment.SetEnvironmentVariable("CARRADAR_API_URL", _url);
            // TextWriter.Synchronized locks on the returned writer for each write, and Mark and
            // Printed lock that same object, so a read never sees a line half written by the
            // server or the app.
            System.Console.SetOut(Synchronized);
        }

        /// <summary>
        /// Text written since the mark; for example, Mark returns 120, a line is printed, and
        /// Printed(120) gives only that line.
        /// </summary>
        public static string Printed(int from) { lock (Synchronized) return Console.ToString().Substring(from); }

        public static int Mark() { lock (Synchronized) return Console.GetStringBuilder().Length; }

        public async Task StartServer()
        {
            // StopServer disposes the app, so each start builds a fresh one from the same
            // arguments.
            _server = Server.Program.Create(new[] { "--urls", _url, "--Logging:LogLevel:Default=Warning" });
            await _server.StartAsync();
        }

        public async Task StopServer()
        {
            await _server.StopAsync();
            await _server.DisposeAsync();
        }

        public Task InitializeAsync() => StartServer();

        public Task DisposeAsync() => StopServer();
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<Backend>
    {
    }

    /// <summary>
    /// The app booted through the phone stand-in at 51.107, 17.038 (or with no fix), its main page loaded.
    /// </summary>
    public sealed class Booted : IDisposable
    {
        public readonly Phone Phone;

        public Booted(Phone phone) => Phone = phone;

        public static async Task<Booted> Start(bool restart = false, bool fix = true)
        {
            if (!restart)
            {
                // A fresh start deletes the saved settings and the device's subscription on the
                // server; restart keeps both, which the menu test needs.
                File.Delete(Path.Combine(AppContext.BaseDirectory, "settings.json"));
                await App.MobileServiceClient.InvokeApiAsync<object>("Subscription", HttpMethod.Delete,
                    new Dictionary<string, string> { { "deviceId", App.MobileServiceClient.InstallationId } });
            }
            var booted = new Booted(Phone.Start(fix ? new Position(51.107, 17.038) : null));
            // Loaded means the main page's view model has vendors and is no longer loading.
            await booted.Until(() => booted.Page?.BindingContext is MainPageViewModel vm && vm.Vendors.Any() && !vm.IsLoading);
            return booted;
        }

        public NavigationPage Navigation => Phone.Run(() => Phone.App.MainPage as NavigationPage);

        public MainPage Page => Navigation?.RootPage as MainPage;

        public MainPageViewModel Vm => (MainPageViewModel)Page.BindingContext;

        public T Find<T>(string name) where T : Element => Phone.Run(() => Page.FindByName<T>(name));

        public void Tap(Button button) => Phone.Run(() =>
        {
            // A disabled button fails here, as a user could not tap it.
            Assert.True(button.IsEnabled);
            ((IButtonController)button).SendClicked();
            return 0;
        });

        public bool Alerted(string text) => Phone.Run(() =>
            Find<Grid>("AlertsGrid").Children.OfType<Grid>().Any(g => ((Label)g.Children[0]).Text == text));

        public async Task Until(Func<bool> condition, int seconds = 10)
        {
            // The condition is checked before each 50 ms pause, so one already true returns at
            // once; past the limit the assert fails with "timed out".
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !Phone.Run(condition); await Task.Delay(50))
                Assert.True(DateTime.UtcNow < end, "timed out");
        }

        public void Dispose()
        {
            // The same call made when the main page is left, which stops its car timer before the
            // phone stops.
            Phone.Run(() => { Vm.OnNavigatedFrom(null); return 0; });
            Phone.Stop();
        }
    }
}
