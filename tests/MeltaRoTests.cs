using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using AndroidX.Core.Util;
using MeltaRo;
using Xunit;

namespace Tests
{
    /// <summary>The rules of the helper library that the date pickers, the database, files and the licence rest on.</summary>
    [Collection("device")]
    public class MeltaRoTests
    {
        public MeltaRoTests()
        {
            // xUnit builds a new instance for every test, so each test starts with empty prefs and
            // settings.
            Android.Host.DataDirectory = Path.Combine(Path.GetTempPath(), "meltaro-tests-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void DatePickerMillisGiveBackTheSameCalendarDates()
        {
            // Late evening local time must still be the same day for the picker.
            var start = new DateTime(2024, 3, 5, 23, 30, 0, DateTimeKind.Local);
            var end = new DateTime(2024, 3, 10, 0, 15, 0, DateTimeKind.Local);
            // ToAndroidMillis keeps only the local calendar date and returns UTC midnight of it,
            // so 23:30 local on the 5th still gives midnight UTC on the 5th, whatever the offset.
            Assert.Equal(new DateTimeOffset(2024, 3, 5, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), start.ToAndroidMillis());

            DateTime from = default, to = default;
            var listener = new DatePickerResultListener((a, b) => { from = a; to = b; });
            // A Pair of two millis is a range pick, and both ends come back as dates with no time
            // part and an Unspecified kind.
            listener.OnPositiveButtonClick(new Pair(start.ToAndroidMillis(), end.ToAndroidMillis()));
            Assert.Equal(new DateTime(2024, 3, 5), from);
            Assert.Equal(new DateTime(2024, 3, 10), to);
            Assert.Equal(DateTimeKind.Unspecified, from.Kind);

            // A single value is a one-day pick, so it fills the first date and leaves the second
            // at default.
            listener.OnPositiveButtonClick(end.ToAndroidMillis());
            Assert.Equal(new DateTime(2024, 3, 10), from);
            Assert.Equal(default, to);
        }

        [Fact]
        public void UnixTimesRespectTheKindAndMonthsStartOnTheFirst()
        {
            var utc = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
            Assert.Equal(1709640000000, utc.ToUnixTimeMilliseconds());
            Assert.Equal(1709640000, utc.ToUnixTimeSeconds());
            var local = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Local);
            // A Local time is moved to UTC by the local offset, so a zone ahead of UTC gives a
            // smaller number.
            Assert.Equal(1709640000000 - (long)TimeZoneInfo.Local.GetUtcOffset(local).TotalMilliseconds, local.ToUnixTimeMilliseconds());
            Assert.Equal(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31, 18, 5, 0).StartOfMonth());
        }

        [Fact]
        public void FileNamesSplitOffTheLastExtension()
        {
            // Only the last dot splits the name, and the extension keeps its case.
            Assert.Equal("holiday.final", Tools.GetFileName("holiday.final.JPG", out var ext));
            Assert.Equal(".JPG", ext);
            Assert.Equal("notes", Tools.GetFileName("notes", out ext));
            Assert.Equal(string.Empty, ext);

            Assert.Equal("b", IOUtil.GetFileName(Android.Net.Uri.Parse("file:///x/a/b.png"), out ext));
            Assert.Equal(".png", ext);
            // A picked image whose uri has no extension is named as a jpg.
            Assert.Equal("42", IOUtil.GetFileName(Android.Net.Uri.Parse("content://media/external/images/media/42"), out ext));
            Assert.Equal(".jpg", ext);
        }

        [Fact]
        public void HexColoursReadAlphaFirstAndRoundTrip()
        {
            // Each digit of the three-digit form is doubled, so f80 becomes FF, 88, 00, with alpha
            // 255.
            var shortForm = ColorConverters.FromHex("#f80");
            Assert.Equal((255, 255, 136, 0), (shortForm.A, shortForm.R, shortForm.G, shortForm.B));
            // Eight digits are read as alpha, red, green, blue.
            var withAlpha = ColorConverters.FromHex("80FF0000");
            Assert.Equal((0x80, 255, 0, 0), ((int)withAlpha.A, (int)withAlpha.R, (int)withAlpha.G, (int)withAlpha.B));
            Assert.Throws<ArgumentException>(() => ColorConverters.FromHex("#12345"));

            // With true, ToHex puts alpha first.
            Assert.Equal("#80FF0000", withAlpha.ToHex(true), ignoreCase: true);
            Assert.Equal("#FF8800", shortForm.ToHex(false), ignoreCase: true);
            Assert.Equal(Android.Graphics.Color.White, Tools.GetColor("#FFF"));
            Assert.Equal(withAlpha, Tools.GetColor("#80FF0000").ToSystemColor());
        }

        [Fact]
        public void SettingsKeepTheirTypeAndCheckSettingKeepsAStoredValue()
        {
            var cache = new Dictionary<string, object>();
            var when = new DateTimeOffset(2024, 3, 5, 8, 0, 0, TimeSpan.Zero);
            // The value is written to storage even when a cache is passed, so reading it back with
            // a null cache still finds it.
            SettingsHelper.SetSetting("when", when, cache);
            SettingsHelper.SetSetting("names", new[] { "a", "b" }, null);
            Assert.Equal(when, SettingsHelper.GetSetting<DateTimeOffset>("when", null));
            // The array is sorted before the check, so the test asserts only which names come
            // back, not their order.
            Assert.Equal(new[] { "a", "b" }, SettingsHelper.GetSetting<string[]>("names", null).OrderBy(x => x));

            // CheckSetting writes its default only when the key is missing, so the stored time
            // stays.
            SettingsHelper.CheckSetting("when", DateTimeOffset.MinValue, cache);
            Assert.Equal(when, SettingsHelper.GetSetting<DateTimeOffset>("when", cache));
            SettingsHelper.CheckSetting("count", 3, null);
            Assert.Equal(3, SettingsHelper.GetSetting<int>("count", null));
            // Reading an int key as a Guid must throw exactly Exception, because Assert.Throws
            // does not accept subclasses.
            Assert.Throws<Exception>(() => SettingsHelper.GetSetting<Guid>("count", null));
        }

        [Fact]
        public async Task LicenceKeysAreRefusedAndTheStoreOwnsNothing()
        {
            GumroadHelper.GumroadId = "diarium_android";
            GumroadHelper.ProVersionKey = "isAppBought";

            Assert.False(await GumroadHelper.CheckLicense("abcd-1234"));
            Assert.Contains(Xamarin.Android.Net.LicenceServer.Requests, r => r.Contains("license_key=ABCD-1234"));
            Assert.False(Tools.Prefs.GetBoolean("isAppBought", false));
            // The toast is posted to the looper, so the test waits for the looper to go idle
            // before reading the toast list.
            Looper.WaitIdle();
            Assert.Contains("That license does not exist for the provided product.", Android.Host.Toasts);

            Assert.False(await GoogleBillingHelper.HasPurchase("pro_version"));
        }
    }
}
