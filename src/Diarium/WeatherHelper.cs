using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MeltaRo;

namespace Diarium
{
	/// <summary>
	/// Weather, sunrise and sunset, and new and full moon for an entry with a location. The
	/// weather of a day is fetched once from Visual Crossing and stored with the entry (among its
	/// Events, which DatabaseHelper.AddUpdateEntry saves); sun and moon are worked out on the
	/// device each time and never stored.
	/// </summary>
	public static class WeatherHelper
	{
		const string ApiKey = "YOUR_VISUALCROSSING_API_KEY";

		/// <summary>
		/// Entries whose weather is being fetched, so a second call while the first is under way
		/// (the screen is rotated, say) does not fetch it twice.
		/// </summary>
		static readonly HashSet<DiaryEntry> pending = new HashSet<DiaryEntry>();

		/// <summary>
		/// Called on the UI thread whenever the entry's location is shown. Adds what the settings
		/// ask for and the entry does not have yet; the weather comes later, fire-and-forget.
		/// </summary>
		public static void GetWeather(DiaryEntry entry)
		{
			if (!entry.HasLocation)
				return;

			if (Settings.SunriseSunset && !entry.AllEvents.Any(x => x.Type == EventType.Sun))
			{
				var sun = GetSunEvent(entry);
				if (sun != null)
					entry.AllEvents.Add(sun);
			}

			if (Settings.Lunarphase && !entry.AllEvents.Any(x => x.Type == EventType.Moon))
			{
				var moon = GetMoonEvent(entry.DiaryEntryId.Date);
				if (moon != null)
					entry.AllEvents.Add(moon);
			}

			if (!Settings.IntegrateWeather || entry.AllEvents.Any(x => x.Type == EventType.Weather))
				return;

			// Weather stored earlier is shown as it is, without asking again.
			var stored = entry.Events.Find(x => x.Type == EventType.Weather);
			if (stored != null)
			{
				entry.AllEvents.Add(stored);
				return;
			}

			// A day still to come has no weather yet, only a forecast, which is not kept.
			if (entry.DiaryEntryId.Date > DateTime.Today)
				return;

			lock (pending)
			{
				if (!pending.Add(entry))
					return;
			}

			double latitude = entry.Latitude, longitude = entry.Longitude;

			Tools.Forget(Task.Run(async () =>
			{
				try
				{
					var weather = await FetchWeather(entry.DiaryEntryId.Date, latitude, longitude).ConfigureAwait(false);
					if (weather == null)
						return;

					Tools.RunOnUiThread(() =>
					{
						// The location may have changed, or the weather been added, while the
						// request was under way.
						if (entry.Latitude != latitude || entry.Longitude != longitude || entry.Events.Any(x => x.Type == EventType.Weather) || entry.Deleted)
							return;

						// Kept with the entry: the next save stores events that have no id yet.
						weather.DiaryEntryId = entry.DiaryEntryId;
						entry.Events.Add(weather);
						entry.AllEvents.Add(weather);
					});
				}
				finally
				{
					lock (pending)
						pending.Remove(entry);
				}
			}));
		}

		/// <summary>
		/// The day's weather at the place as a Weather event, its Tag the icon name that
		/// DiaryEvent.Drawable maps; null when the service has nothing for the day.
		/// </summary>
		static async Task<DiaryEvent> FetchWeather(DateTime date, double latitude, double longitude)
		{
			// "us" gives °F, "metric" °C.
			string units = Settings.WeatherUnits == "us" ? "us" : "metric";

			string url = "https://weather.visualcrossing.com/VisualCrossingWebServices/rest/services/timeline/" +
				latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture) + "/" +
				date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) +
				"?unitGroup=" + units +
				"&include=days&elements=datetime,tempmax,tempmin,temp,conditions,icon" +
				"&lang=" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName +
				"&contentType=json&key=" + ApiKey;

			using (var stream = await Tools.HttpClient.GetStreamAsync(url).ConfigureAwait(false))
			{
				var data = await JsonSerializer.DeserializeAsync<VisualCrossingData>(stream).ConfigureAwait(false);
				var day = data?.days?.FirstOrDefault();
				if (day == null || day.conditions == null)
					return null;

				string unit = units == "us" ? "°F" : "°C";

				return new DiaryEvent(EventType.Weather)
				{
					// For example "Partly cloudy, 21° / 12 °C".
					Content = $"{day.conditions}, {Math.Round(day.tempmax)}° / {Math.Round(day.tempmin)} {unit}",
					Tag = day.icon
				};
			}
		}

		/// <summary>
		/// Sunrise and sunset of the entry's day at its location, in the device's time; null
		/// where the sun does not rise or does not set that day.
		/// </summary>
		public static DiaryEvent GetSunEvent(DiaryEntry entry)
		{
			var times = GetSunriseSunset(entry.DiaryEntryId.Date, entry.Latitude, entry.Longitude);
			if (times == null)
				return null;

			return new DiaryEvent(EventType.Sun)
			{
				DiaryEntryId = entry.DiaryEntryId,
				Tag = "☀",
				Content = Tools.GetString("Sunrise") + " " + Tools.ToShortTimeStringFixed(times.Value.sunrise) + ", " + Tools.GetString("Sunset") + " " + Tools.ToShortTimeStringFixed(times.Value.sunset)
			};
		}

		/// <summary>
		/// A Moon event when a new or full moon falls on the day (device time); null on other
		/// days.
		/// </summary>
		public static DiaryEvent GetMoonEvent(DateTime date)
		{
			DateTime start = date.Date, end = date.Date.AddDays(1);

			if (GetMoonPhaseTimes(start, end, 0).Any())
				return new DiaryEvent(EventType.Moon) { Tag = "🌑", Content = Tools.GetString("NewMoon") };

			if (GetMoonPhaseTimes(start, end, 0.5).Any())
				return new DiaryEvent(EventType.Moon) { Tag = "🌕", Content = Tools.GetString("FullMoon") };

			return null;
		}

		const double J2000 = 2451545.0;
		static readonly DateTime J2000Utc = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

		static double ToJulian(DateTime utc) => J2000 + (utc - J2000Utc).TotalDays;

		static DateTime FromJulian(double julian) => J2000Utc.AddDays(julian - J2000);

		static double Sin(double degrees) => Math.Sin(degrees * Math.PI / 180);

		static double Cos(double degrees) => Math.Cos(degrees * Math.PI / 180);

		/// <summary>
		/// The sunrise equation: solar noon from the mean anomaly and the equation of centre, the
		/// sun's declination, then the hour angle at which its upper edge (-0.833° with
		/// refraction) crosses the horizon. Good to a minute or two.
		/// </summary>
		static (DateTime sunrise, DateTime sunset)? GetSunriseSunset(DateTime date, double latitude, double longitude)
		{
			// Days since J2000 to the day's noon, then moved to the mean solar noon at this
			// longitude (east positive).
			double n = Math.Round(ToJulian(DateTime.SpecifyKind(date.Date.AddHours(12), DateTimeKind.Utc)) - J2000 + 0.0008);
			double meanNoon = n - longitude / 360;

			double m = (357.5291 + 0.98560028 * meanNoon) % 360;
			double c = 1.9148 * Sin(m) + 0.0200 * Sin(2 * m) + 0.0003 * Sin(3 * m);
			double lambda = (m + c + 180 + 102.9372) % 360;
			double transit = J2000 + meanNoon + 0.0053 * Sin(m) - 0.0069 * Sin(2 * lambda);

			double sinDeclination = Sin(lambda) * Sin(23.4397);
			double cosDeclination = Math.Cos(Math.Asin(sinDeclination));
			double cosHourAngle = (Sin(-0.833) - Sin(latitude) * sinDeclination) / (Cos(latitude) * cosDeclination);

			// Polar day or polar night.
			if (cosHourAngle < -1 || cosHourAngle > 1)
				return null;

			double hourAngle = Math.Acos(cosHourAngle) * 180 / Math.PI;

			return (FromJulian(transit - hourAngle / 360).ToLocalTime(), FromJulian(transit + hourAngle / 360).ToLocalTime());
		}

		/// <summary>
		/// Moments of new moon (phase 0) or full moon (phase 0.5) between start and end, local
		/// times, after Meeus, Astronomical Algorithms, chapter 49: the mean phase corrected by the
		/// larger periodic terms, good to a few minutes.
		/// </summary>
		static IEnumerable<DateTime> GetMoonPhaseTimes(DateTime start, DateTime end, double phase)
		{
			double years = start.Year + (start.DayOfYear - 1) / 365.25 - 2000;
			double k0 = Math.Floor(years * 12.3685);

			for (double k = k0 - 2 + phase; k <= k0 + 2 + phase; k++)
			{
				DateTime time = FromJulian(GetMoonPhaseJulian(k, phase == 0)).ToLocalTime();
				if (time >= start && time < end)
					yield return time;
			}
		}

		static double GetMoonPhaseJulian(double k, bool newMoon)
		{
			double t = k / 1236.85;
			double jde = 2451550.09766 + 29.530588861 * k + 0.00015437 * t * t - 0.000000150 * t * t * t + 0.00000000073 * t * t * t * t;

			double e = 1 - 0.002516 * t - 0.0000074 * t * t;
			double m = 2.5534 + 29.10535670 * k - 0.0000014 * t * t - 0.00000011 * t * t * t;
			double mm = 201.5643 + 385.81693528 * k + 0.0107582 * t * t + 0.00001238 * t * t * t - 0.000000058 * t * t * t * t;
			double f = 160.7108 + 390.67050284 * k - 0.0016118 * t * t - 0.00000227 * t * t * t + 0.000000011 * t * t * t * t;
			double omega = 124.7746 - 1.56375588 * k + 0.0020672 * t * t + 0.00000215 * t * t * t;

			jde += (newMoon ? -0.40720 : -0.40614) * Sin(mm)
				+ (newMoon ? 0.17241 : 0.17302) * e * Sin(m)
				+ (newMoon ? 0.01608 : 0.01614) * Sin(2 * mm)
				+ (newMoon ? 0.01039 : 0.01043) * Sin(2 * f)
				+ (newMoon ? 0.00739 : 0.00734) * e * Sin(mm - m)
				- (newMoon ? 0.00514 : 0.00515) * e * Sin(mm + m)
				+ (newMoon ? 0.00208 : 0.00209) * e * e * Sin(2 * m)
				- 0.00111 * Sin(mm - 2 * f)
				- 0.00057 * Sin(mm + 2 * f)
				+ 0.00056 * e * Sin(2 * mm + m)
				- 0.00042 * Sin(3 * mm)
				+ 0.00042 * e * Sin(m + 2 * f)
				+ 0.00038 * e * Sin(m - 2 * f)
				- 0.00024 * e * Sin(2 * mm - m)
				- 0.00017 * Sin(omega);

			// Dynamical time runs about a minute ahead of UTC in these years.
			return jde - 69.0 / 86400;
		}
	}

	[SQLite.PreserveAttribute(AllMembers = true)]
	public class VisualCrossingDay
	{
		/// <summary>
		/// The day as "yyyy-MM-dd" in the place's own time.
		/// </summary>
		public string datetime { get; set; }
		public double tempmax { get; set; }
		public double tempmin { get; set; }
		public double temp { get; set; }
		/// <summary>
		/// A short summary such as "Partly cloudy", in the language asked for.
		/// </summary>
		public string conditions { get; set; }
		/// <summary>
		/// One of clear-day, clear-night, partly-cloudy-day, partly-cloudy-night, cloudy, rain,
		/// snow, wind, fog.
		/// </summary>
		public string icon { get; set; }
	}
}
