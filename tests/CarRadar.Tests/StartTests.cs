/*
 * Drives the app's start-up end to end against the Backend shared by the "App" collection. Each
 * test boots the app through Booted and then checks the map pins, the vendor list or the view
 * model state. The cases are a start with location granted, a start with no location fix, and a
 * start while the server is stopped, which must recover once the server returns.
 */
using System.Linq;
using System.Threading.Tasks;
using CarRadar.Host;
using CarRadar.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.ListView.XForms;
using TK.CustomMap;
using Xamarin.Forms;
using Xunit;

namespace CarRadar.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly Backend _backend;

        public StartTests(Backend backend) => _backend = backend;

        [Fact]
        public async Task AppShowsCarsAndVendorsInRangeAfterAskingForLocation()
        {
            // Clearing the granted permissions first means the later Contains check proves the app
            // itself asked for Location during start-up.
            CrossPermissions.Current.Granted.Clear();
            // The mark limits the log check at the end to output printed after this point, so
            // output from earlier tests cannot affect it.
            var mark = Backend.Mark();
            using (var booted = await Booted.Start())
            {
                Assert.IsType<MainPage>(booted.Navigation.CurrentPage);
                Assert.Contains(Permission.Location, CrossPermissions.Current.Granted);
                var pins = booted.Phone.Run(() => booted.Find<FlatTKCustomMap>("Map").Pins.Cast<TKCustomMapPin>().Select(p => p.ID).ToList());
                // Pin IDs are sorted before the comparison, so the check does not depend on the
                // order in which the map received them.
                Assert.Equal(new[] { "DW 1001A", "DW 1002A", "DW 2001V", "DW 3001P", "SC 0001" }, pins.OrderBy(p => p));
                var vendors = booted.Phone.Run(() => booted.Find<SfListView>("VendorList").Children.Count);
                Assert.Equal(4, vendors);
                Assert.DoesNotContain("Crashes.TrackError", Backend.Printed(mark));
            }
        }

        [Fact]
        public async Task WithoutALocationFixTheAppSearchesAroundItsDefaultPosition()
        {
            using (var booted = await Booted.Start(fix: false))
            {
                Assert.Equal(5, booted.Phone.Run(() => booted.Vm.Pins.Count));
                var center = booted.Phone.Run(() => booted.Vm.DistanceCircle.Center);
                // With fix: false the search circle must be centered on (51.107, 17.038), the same
                // point the offline test below passes as its position.
                Assert.Equal((51.107, 17.038), (center.Latitude, center.Longitude));
            }
        }

        [Fact]
        public async Task OfflineStartDoesNotCrashAndTheNextVisitLoadsTheMap()
        {
            var mark = Backend.Mark();
            // The server is restarted in finally, so a start that throws still leaves it running
            // for the other tests in the collection.
            await _backend.StopServer();
            Booted booted;
            try
            {
                // A start that fails has no state to wait for, so the test uses Phone.Start
                // directly and waits a fixed two seconds instead of calling Booted.Start.
                booted = new Booted(Phone.Start(new Plugin.Geolocator.Abstractions.Position(51.107, 17.038)));
                await Task.Delay(2000);
            }
            finally
            {
                await _backend.StartServer();
            }
            using (booted)
            {
                Assert.DoesNotContain("Unhandled exception", Backend.Printed(mark));
                Assert.Empty(booted.Phone.Run(() => booted.Vm.Vendors));

                // Opening InfoPage and popping back is the next visit: with the server up again,
                // returning to the main page must load all 4 vendors and 5 pins.
                booted.Tap(booted.Find<Button>("InfoButton"));
                await booted.Until(() => booted.Navigation.CurrentPage is InfoPage);
                await booted.Phone.Run(() => booted.Navigation.PopAsync());
                await booted.Until(() => booted.Vm.Vendors.Count == 4 && booted.Vm.Pins.Count == 5);
            }
        }
    }
}
