/*
 * Sets up the Prism application. It keeps one shared MobileServiceClient whose requests go through
 * ApiHttpHandler. On first use of the class it hooks a global certificate check and loads the
 * device id from saved settings. At startup it starts App Center, adds a hash-pinning check to a
 * web request, reports unobserved task exceptions and navigates to the main page. RegisterTypes
 * wires the pages and services into the container.
 */
using Plugin.Settings;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Net.Http;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Care.Mobile.Service;
using CarRadar.Services;
using CarRadar.ViewModels;
using CarRadar.Views;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace CarRadar
{
	public partial class App : PrismApplication
	{
		/// <summary>
		/// Accepts a server certificate only when the platform found no SSL policy errors.
		/// </summary>
		public static bool ServicePointManager_ServerCertificateValidationCallback(
			object sender,
			X509Certificate certificate,
			X509Chain chain,
			System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Built once for the whole app. The base address comes from CARRADAR_API_URL when that
		/// variable is set and otherwise from the fixed URL.
		/// </summary>
		public static MobileServiceClient MobileServiceClient { get; } =
			new MobileServiceClient(
				Environment.GetEnvironmentVariable("CARRADAR_API_URL") ?? "https://rest-api.example/",
				new ApiHttpHandler());

		public static string DeviceId { get; private set; }

		public App() : this(null) { }

		public App(IPlatformInitializer initializer) : base(initializer) { }

		/// <summary>
		/// Field initializers, including MobileServiceClient, run before this body. The device id
		/// is an empty string until one has been saved under "DeviceId".
		/// </summary>
		static App()
		{
			ServicePointManager.ServerCertificateValidationCallback +=
				ServicePointManager_ServerCertificateValidationCallback;
			DeviceId = CrossSettings.Current.GetValueOrDefault("DeviceId", string.Empty);
		}

		/// <summary>
		/// Changes only the in-memory value and writes nothing back to settings.
		/// </summary>
		public static async Task SetDeviceId(string deviceId)
		{
			DeviceId = deviceId;
		}

		protected override async void OnInitialized()
		{
			try
			{
				Microsoft.AppCenter.AppCenter.Start("android=<app-secret>;" +
						"uwp=<app-secret>;" +
						"ios=<app-secret>;",
						typeof(Analytics), typeof(Crashes));

                var webReq = WebRequest.Create("https://rest-api.example/") as HttpWebRequest;
				// Compares the SHA-1 hash string of the server certificate with a fixed value. On
				// a mismatch it logs an event and an error and throws instead of returning false.
				webReq.ServerCertificateValidationCallback += (sender, certificate, chain, error) =>
				{
					string serverCertificateHash = "3AB0B1C27F746FD90C34F0D6A960CF73A4229DE8".ToUpper();

					if (certificate.GetCertHashString() != serverCertificateHash)
					{
						// Handle error
						Analytics.TrackEvent("SSL broke!");
						var exp = new Exception();
						Crashes.TrackError(exp);
						throw exp;
					}
					return true;
				};

				// Register Sync Fusion license
				Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("<syncfusion-license-key>");

				// Log Unhandled Exceptions
				TaskScheduler.UnobservedTaskException += (sender, e) =>
				{
					Crashes.TrackError(e.Exception);
				};

				// Loads the XAML before navigating, because navigation needs the application
				// resources in place.
				InitializeComponent();

				await NavigationService.NavigateAsync("NavigationPage/MainPage");
            }
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
        }

		/// <summary>
		/// ILocationService is a singleton, so every resolve shares one instance. The other
		/// services are built anew for each resolve.
		/// </summary>
		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterForNavigation<NavigationPage>();
			containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
			containerRegistry.RegisterForNavigation<InfoPage, InfoPageViewModel>();

			containerRegistry.Register<IRadarSettingsService, RadarSettingsSettings>();
			containerRegistry.Register<IRestService, RestService>();
			containerRegistry.RegisterSingleton<ILocationService, LocationService>();
			containerRegistry.Register<IFileService, FileService>();
		}

		protected override void OnSleep()
		{
			base.OnSleep();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}
	}
}
