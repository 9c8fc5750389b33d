/*
 * Checks the subscription flow against the shared Backend. Start must post a subscription that the
 * server then reports, and Stop must delete it. When the server is down, both must leave the view
 * model and buttons in a consistent state. ServerSubscription reads the server's record for this
 * installation, and Subscribe posts one directly through RestService without the UI, so the
 * restart tests can check that a booted app restores it. Every test that stops the server starts
 * it again in finally, so later tests in the collection find it running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CarRadar.Api.Model;
using Xamarin.Forms;
using Xunit;

namespace CarRadar.Tests
{
    [Collection("App")]
    public class SubscriptionTests
    {
        private readonly Backend _backend;

        public SubscriptionTests(Backend backend) => _backend = backend;

        /// <summary>
        /// Queries the Subscription API by this installation's id. A null result means the server
        /// holds no subscription for the device, which the Stop test relies on.
        /// </summary>
        private static Task<SubscriptionGetResponse> ServerSubscription() =>
            App.MobileServiceClient.InvokeApiAsync<SubscriptionGetResponse>("Subscription", HttpMethod.Get,
                new Dictionary<string, string> { { "deviceId", App.MobileServiceClient.InstallationId } });

        [Fact]
        public async Task StartSendsTheSubscriptionAndShowsItsEndTime()
        {
            using (var booted = await Booted.Start())
            {
                booted.Tap(booted.Find<Button>("StartButton"));

                await booted.Until(() => booted.Alerted("New preference added to subscription list."));
                var subscription = await ServerSubscription();
                // Without touching any control, Start must send a range of 350, a duration of 90
                // minutes and all four vendors.
                Assert.Equal(350, subscription.Range);
                Assert.Equal(TimeSpan.FromMinutes(90), subscription.Duration);
                Assert.Equal(new[] { "Panek", "Scooty", "Traficar", "Vozilla" }, subscription.Vendors.Select(v => v.Name).OrderBy(n => n));
                Assert.True(booted.Phone.Run(() => booted.Find<Label>("EndTimeLabel").IsVisible));
                Assert.False(booted.Phone.Run(() => booted.Find<Button>("StartButton").IsEnabled));
            }
        }

        [Fact]
        public async Task StartWithTheServerDownAlertsAndStaysUnsubscribed()
        {
            using (var booted = await Booted.Start())
            {
                await _backend.StopServer();
                try
                {
                    booted.Tap(booted.Find<Button>("StartButton"));
                    await booted.Until(() => booted.Alerted("Sorry, something goes wrong during add new preference. Please try again."));
                    // A failed request must leave the app unsubscribed with Start still enabled,
                    // so the user can retry.
                    Assert.False(booted.Phone.Run(() => booted.Vm.IsSubscriptionEnabled));
                    Assert.True(booted.Phone.Run(() => booted.Find<Button>("StartButton").IsEnabled));
                }
                finally
                {
                    await _backend.StartServer();
                }
            }
        }

        [Fact]
        public async Task StopRemovesTheSubscriptionAndKeepsItWhenTheServerIsDown()
        {
            using (var booted = await Booted.Start())
            {
                booted.Tap(booted.Find<Button>("StartButton"));
                await booted.Until(() => booted.Vm.IsSubscriptionEnabled);

                // The server is stopped only after the subscription is confirmed, so the failed
                // Stop proves the app keeps IsSubscriptionEnabled true rather than clearing it
                // locally.
                await _backend.StopServer();
                try
                {
                    booted.Tap(booted.Find<Button>("StopButton"));
                    await booted.Until(() => booted.Alerted("Wystąpił błąd podczas usuwania subskrybcji :("));
                    Assert.True(booted.Phone.Run(() => booted.Vm.IsSubscriptionEnabled));
                }
                finally
                {
                    await _backend.StartServer();
                }

                // With the server back, a second Stop must clear both the flag and the end time,
                // and the server must then return null.
                booted.Tap(booted.Find<Button>("StopButton"));
                await booted.Until(() => !booted.Vm.IsSubscriptionEnabled && booted.Vm.SubscriptionEndTime == null);
                Assert.Null(await ServerSubscription());
                Assert.False(booted.Phone.Run(() => booted.Find<Label>("EndTimeLabel").IsVisible));
            }
        }

        /// <summary>
        /// Range 1200 and a single vendor differ from what Start sends, so the state restored on
        /// restart can only come from this request.
        /// </summary>
        private static Task Subscribe(TimeSpan duration) =>
            new Services.RestService().PostSubscrition(new SubscriptionRequest
            {
                Lat = 51.107,
                Lon = 17.038,
                Range = 1200,
                DeviceId = Guid.Parse(App.MobileServiceClient.InstallationId),
                Vendors = new List<Guid> { Guid.Parse(Api.Model.VendorConfiguration.TraficarId) },
                Duration = duration
            });

        [Fact]
        public async Task RestartRestoresTheRunningSubscription()
        {
            (await Booted.Start()).Dispose();
            // The disposed first boot runs before Subscribe, so the restart: true boot below
            // follows a run that already happened.
            await Subscribe(TimeSpan.FromMinutes(30));

            using (var booted = await Booted.Start(restart: true))
            {
                await booted.Until(() => booted.Vm.IsSubscriptionEnabled);
                Assert.Equal(1200, booted.Phone.Run(() => booted.Vm.DistanceCircle.Radius));
                Assert.Equal("30 M", booted.Phone.Run(() => booted.Find<Label>("TimeLabel").Text));
                var end = booted.Phone.Run(() => booted.Vm.SubscriptionEndTime.Value);
                // Some time passes after Subscribe, so the remaining time must fall between 29 and
                // 30 minutes, while TimeLabel still shows the full "30 M".
                Assert.InRange(end - DateTime.UtcNow, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));
                Assert.True(booted.Phone.Run(() => booted.Find<Button>("StopButton").IsVisible));
            }
        }

        [Fact]
        public async Task TimerEndsAnExpiredSubscriptionAndReloadsCarsAtMostOnceAMinute()
        {
            (await Booted.Start()).Dispose();
            // A 4-second duration lets the app's timer end the subscription well inside the
            // 15-second wait below.
            await Subscribe(TimeSpan.FromSeconds(4));

            using (var booted = await Booted.Start(restart: true))
            {
                Assert.True(booted.Phone.Run(() => booted.Vm.IsSubscriptionEnabled));
                // 30 seconds ago is less than a minute old, so ending the subscription must not
                // reload cars. The one-second pause followed by the equality check confirms the
                // value stayed unchanged.
                var recent = DateTime.UtcNow.AddSeconds(-30);
                booted.Phone.Run(() => booted.Vm.LastLoadCarsTime = recent);

                await booted.Until(() => booted.Vm.SubscriptionEndTime == null && !booted.Vm.IsSubscriptionEnabled, 15);
                await Task.Delay(1000);
                Assert.Equal(recent, booted.Phone.Run(() => booted.Vm.LastLoadCarsTime));

                // Two minutes ago is more than a minute old, so the timer must now reload cars and
                // move LastLoadCarsTime past recent.
                booted.Phone.Run(() => booted.Vm.LastLoadCarsTime = DateTime.UtcNow.AddMinutes(-2));
                await booted.Until(() => booted.Vm.LastLoadCarsTime > recent, 15);
            }
        }
    }
}
