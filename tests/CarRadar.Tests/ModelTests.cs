/*
 * Tests of helpers that need no page: the URL key encoding, the value converters, and
 * RadarSettingsSettings, which must save values across instances and announce only real changes.
 * The class joins the App collection, so the Backend fixture is set up before it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using CarRadar.Api.Model.Extensions;
using CarRadar.Converters;
using Care.Mobile.Service;
using Xunit;

namespace CarRadar.Tests
{
    [Collection("App")]
    public class ModelTests
    {
        [Fact]
        public void UrlKeyRoundTripsAndRejectsWhatIsNotBase64()
        {
            // The key must hold no '/' and at least one '_', must decode back to the URL, and text
            // that is not Base64 must throw FormatException.
            const string url = "https://host/a?b=>>>";
            var key = url.EncodeUrlInKey();

            Assert.DoesNotContain("/", key);
            Assert.Contains("_", key);
            Assert.Equal(url, key.DecodeUrlInKey());
            Assert.Throws<FormatException>(() => "no-base64!".DecodeUrlInKey());
        }

        /// <summary>
        /// Takes int and double alike; 999.5 rounds to 1000 and is then shown as "1 km 0 m", so
        /// rounding happens before the split into kilometres and metres.
        /// </summary>
        [Theory]
        [InlineData(null, "0 m")]
        [InlineData(999, "999 m")]
        [InlineData(1500.0, "1 km 500 m")]
        [InlineData(999.5, "1 km 0 m")]
        public void DistanceIsShownInMetresAndKilometres(object value, string shown) =>
            Assert.Equal(shown, new DistanceValueConverter().Convert(value, typeof(string), null, CultureInfo.InvariantCulture));

        /// <summary>
        /// 60 minutes still shows as "60 M"; hours appear only above that, 150 giving 2 hours and
        /// 30 minutes.
        /// </summary>
        [Theory]
        [InlineData(null, "0 M")]
        [InlineData(60, "60 M")]
        [InlineData(150, "2 H 30 M")]
        public void TimeIsShownInHoursAndMinutes(object value, string shown) =>
            Assert.Equal(shown, new TimeValueConverter().Convert(value, typeof(string), null, CultureInfo.InvariantCulture));

        [Fact]
        public void ConvertersFollowTheirRules()
        {
            var culture = CultureInfo.InvariantCulture;
            var nullToBool = new NullToBoolConverter();
            // An empty string counts as null, while 0 counts as a value.
            Assert.Equal(false, nullToBool.Convert("", typeof(bool), null, culture));
            Assert.Equal(false, nullToBool.Convert(null, typeof(bool), null, culture));
            Assert.Equal(true, nullToBool.Convert(0, typeof(bool), null, culture));

            var negate = new NegateConverter();
            Assert.Equal(false, negate.Convert(true, typeof(bool), null, culture));
            Assert.Null(negate.Convert(null, typeof(bool), null, culture));

            // Item count times the row height given as parameter: 3 × 48 = 144.
            Assert.Equal(144.0, new HeightListViewConverter().Convert(new List<object> { 1, 2, 3 }, typeof(double), "48", culture));

            var resource = new ResourceConverter();
            Assert.Equal("No internet connection", resource.Convert(null, typeof(string), "InternetAccessError_Toast", culture));
            Assert.Null(resource.Convert(null, typeof(string), "NoSuchKey", culture));
        }

        [Fact]
        public void RadarSettingsAreSavedAndAnnouncedOnlyWhenChanged()
        {
            var settings = new RadarSettingsSettings();
            var changes = new List<string>();
            settings.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            settings.Distance = 1200;
            settings.SubscriptionTime = 45;
            // Setting the same distance again must raise no PropertyChanged, so changes lists each
            // name once.
            settings.Distance = 1200;

            // A new instance reads what the first one saved.
            var read = new RadarSettingsSettings();
            Assert.Equal(1200, read.Distance);
            Assert.Equal(45, read.SubscriptionTime);
            Assert.Equal(new[] { "Distance", "SubscriptionTime" }, changes);
        }
    }
}
