/*
 * UI tests of the main page: each boots the app through Booted.Start, drives controls found by
 * x:Name on the phone and checks the page, the view model and the console lines written after
 * Backend.Mark. They cover the car popup, the vendor list filtering pins, menu settings that
 * survive a restart, lost connectivity, the alert queue and the car timer pausing while the info
 * page is shown. Pin IDs, names, addresses and counts must match the data the test server serves
 * near the boot position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CarRadar.Behaviors;
using CarRadar.ViewModels.ChildViewModels;
using Plugin.Connectivity;
using Syncfusion.ListView.XForms;
using TK.CustomMap;
using Xamarin.Forms;
using Xunit;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CarRadar.Tests
{
    [Collection("App")]
    public class MainPageTests
    {
        /// <summary>
        /// Only the direct Label children, in layout order.
        /// </summary>
        private static List<string> Texts(Layout<View> layout) =>
            layout.Children.OfType<Label>().Select(l => l.Text).ToList();

        [Fact]
        public async Task SelectedPinOpensCarPopupWhichNavigatesAndClosesOnMapTap()
        {
            using (var booted = await Booted.Start())
            {
                var map = booted.Find<FlatTKCustomMap>("Map");
                var popup = booted.Find<Frame>("CarPopup");
                Assert.False(booted.Phone.Run(() => popup.IsVisible));

                // Sets the selected pin as a tap on the map would, picking it by its ID.
                booted.Phone.Run(() => map.SelectedPin = map.Pins.Cast<TKCustomMapPin>().Single(p => p.ID == "DW 1001A"));

                // Visible alone is not enough: the popup must also be back at TranslationY 0
                // before its labels are read.
                await booted.Until(() => popup.IsVisible && popup.TranslationY == 0);
                var texts = booted.Phone.Run(() => Texts((StackLayout)popup.Content));
                Assert.Equal(new[] { "Toyota Yaris", "Address: Rynek 1", "80 %", "Range(km): 450", "Traficar" }, texts);

                var mark = Backend.Mark();
                booted.Tap(booted.Find<Button>("CarDetailsButton"));
                // The details button is checked by the console line it leads to, which names the
                // vendor and the car's coordinates.
                await booted.Until(() => Backend.Printed(mark).Contains("ExternalMaps.NavigateTo: Traficar 51.11 17.033"));

                // A click anywhere on the map must hide the popup and clear the selected pin.
                booted.Phone.Run(() => { map.MapClickedCommand.Execute(new Position(51.1, 17.0)); return 0; });
                await booted.Until(() => !popup.IsVisible);
                Assert.Null(booted.Phone.Run(() => map.SelectedPin));
            }
        }

        [Fact]
        public async Task VendorTapTogglesItsPinsAndAppTapHidesTheList()
        {
            using (var booted = await Booted.Start())
            {
                var list = booted.Find<SfListView>("VendorList");
                booted.Tap(booted.Find<Button>("VendorsButton"));
                Assert.True(booted.Phone.Run(() => list.IsVisible));
                // Each list row is a Grid whose second child is the name label and whose first
                // child carries the colour; all four rows start with the same colour.
                var items = booted.Phone.Run(() => list.Children.Cast<Grid>()
                    .Select(g => (((Label)g.Children[1]).Text, g.Children[0].BackgroundColor)).ToList());
                Assert.Equal(new[] { "Traficar", "Vozilla", "Panek", "Scooty" }, items.Select(i => i.Item1));
                Assert.All(items, i => Assert.Equal(Color.FromHex("#097DFF"), i.Item2));

                var mark = Backend.Mark();
                var traficar = booted.Phone.Run(() => list.ItemsSource.Cast<VendorListItemViewModel>().First());
                // Executing TapCommand stands in for a tap on the row; one tap hides both Traficar
                // pins and logs the unselect event, a second tap shows every pin again.
                booted.Phone.Run(() => { list.TapCommand.Execute(new ItemTappedEventArgs(traficar)); return 0; });

                var hidden = booted.Phone.Run(() => booted.Vm.Pins.Where(p => !p.IsVisible).Select(p => p.ID).ToList());
                Assert.Equal(new[] { "DW 1001A", "DW 1002A" }, hidden.OrderBy(p => p));
                Assert.Contains("Analytics.TrackEvent: Vendor Traficar is unselected", Backend.Printed(mark));

                booted.Phone.Run(() => { list.TapCommand.Execute(new ItemTappedEventArgs(traficar)); return 0; });
                Assert.True(booted.Phone.Run(() => booted.Vm.Pins.All(p => p.IsVisible)));

                // The page-wide tap gesture closes the vendor list.
                booted.Phone.Run(() => { booted.Find<TapGestureRecognizer>("AppTap").Command.Execute(null); return 0; });
                Assert.False(booted.Phone.Run(() => list.IsVisible));
            }
        }

        [Fact]
        public async Task MenuSavesDistanceAndWaitingTimeForTheNextStart()
        {
            using (var booted = await Booted.Start())
            {
                booted.Tap(booted.Find<Button>("MenuButton"));
                Assert.True(booted.Phone.Run(() => booted.Find<StackLayout>("Menu").IsVisible));
                // The default distance before any change.
                Assert.Equal("350 m", booted.Phone.Run(() => booted.Find<Label>("DistanceLabel").Text));

                booted.Phone.Run(() => booted.Find<Slider>("DistanceSlider").Value = 1500);
                booted.Phone.Run(() => booted.Find<Slider>("TimeSlider").Value = 150);

                Assert.Equal("1 km 500 m", booted.Phone.Run(() => booted.Find<Label>("DistanceLabel").Text));
                Assert.Equal("2 H 30 M", booted.Phone.Run(() => booted.Find<Label>("TimeLabel").Text));
            }
            // restart: true keeps settings.json, so the values set by the sliders must come back
            // in the next start.
            using (var restarted = await Booted.Start(restart: true))
            {
                Assert.Equal(1500, restarted.Phone.Run(() => restarted.Vm.DistanceCircle.Radius));
                Assert.Equal("2 H 30 M", restarted.Phone.Run(() => restarted.Find<Label>("TimeLabel").Text));
            }
        }

        [Fact]
        public async Task LostConnectionIsAlertedAndDisablesTheStart()
        {
            using (var booted = await Booted.Start())
            {
                var start = booted.Find<Button>("StartButton");
                try
                {
                    // Going offline must show the alert and disable Start; the finally restores
                    // the connection so later tests are not left offline.
                    booted.Phone.Run(() => CrossConnectivity.Current.IsConnected = false);
                    await booted.Until(() => booted.Alerted("No internet connection"));
                    Assert.False(booted.Phone.Run(() => start.IsEnabled));
                }
                finally
                {
                    booted.Phone.Run(() => CrossConnectivity.Current.IsConnected = true);
                }
                Assert.True(booted.Phone.Run(() => start.IsEnabled));
            }
        }

        [Fact]
        public async Task AlertsAreShownInTurnAndRemovedOnceShown()
        {
            using (var booted = await Booted.Start())
            {
                var grid = booted.Find<Grid>("AlertsGrid");
                var shown = new List<string>();
                booted.Phone.Run(() =>
                {
                    // Records the label text of each alert grid as it is added, giving the order
                    // in which alerts were shown.
                    grid.ChildAdded += (sender, e) => shown.Add(((Label)((Grid)e.Element).Children[0]).Text);
                    booted.Vm.Alerts.Add("first");
                    return 0;
                });
                await booted.Until(() => shown.Count == 1);
                booted.Phone.Run(() => { booted.Vm.Alerts.Add("second"); return 0; });
                // While "first" is still shown, "second" waits in the queue: the grid holds one
                // child only.
                Assert.Single(booted.Phone.Run(() => grid.Children.ToList()));

                // Once shown, each alert leaves both the view model's list and the grid.
                await booted.Until(() => !booted.Vm.Alerts.Any() && !grid.Children.Any());
                Assert.Equal(new[] { "first", "second" }, shown);

                // A grid that already has its BindingContext when the behavior is attached must
                // still show an alert added afterwards; the children are counted after the
                // behavior is removed, so the added child is expected to stay.
                var early = booted.Phone.Run(() =>
                {
                    var alreadyBound = new Grid { BindingContext = booted.Vm };
                    var behavior = new AlertBehavior();
                    alreadyBound.Behaviors.Add(behavior);
                    booted.Vm.Alerts.Add("third");
                    alreadyBound.Behaviors.Remove(behavior);
                    return alreadyBound.Children.Count;
                });
                Assert.Equal(1, early);
            }
        }

        [Fact]
        public async Task LeavingForInfoStopsTheTimerAndComingBackRefreshesCars()
        {
            using (var booted = await Booted.Start())
            {
                booted.Tap(booted.Find<Button>("InfoButton"));
                await booted.Until(() => booted.Navigation.CurrentPage is Views.InfoPage);

                // A reload time two minutes old, set while the info page is on top, must survive
                // the wait unchanged, so no reload runs while the main page is hidden.
                var old = DateTime.UtcNow.AddMinutes(-2);
                booted.Phone.Run(() => booted.Vm.LastLoadCarsTime = old);
                await Task.Delay(11000);
                Assert.Equal(old, booted.Phone.Run(() => booted.Vm.LastLoadCarsTime));

                // Popping back to the main page must reload the cars within the wait and bring
                // back all five pins.
                await booted.Phone.Run(() => booted.Navigation.PopAsync());
                await booted.Until(() => booted.Vm.LastLoadCarsTime > DateTime.UtcNow.AddSeconds(-5));
                Assert.Equal(5, booted.Phone.Run(() => booted.Vm.Pins.Count));
            }
        }
    }
}
