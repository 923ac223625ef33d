// Stand-in for Visual Crossing's timeline weather API (weather.visualcrossing.com), which the weather feed
// asks for a day at a place: /VisualCrossingWebServices/rest/services/timeline/{lat},{lon}/{yyyy-MM-dd}. It
// answers from the user's weather records, DataDirectory/feeds/weather/days.json, a JSON array of
// {"latitude": 47.07, "longitude": 15.44, "date": "2026-12-10", "tempmax": 5, "tempmin": -1, "temp": 2,
//  "conditions": "Partly cloudy", "icon": "partly-cloudy-day"} in °C: the record of that day nearest the place
// (within 50 km), in °F for unitGroup=us. A request without a key is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class Weather
    {
        public const string Host = "weather.visualcrossing.com";

        private sealed class Day
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string Date { get; set; }
            public double TempMax { get; set; }
            public double TempMin { get; set; }
            public double Temp { get; set; }
            public string Conditions { get; set; }
            public string Icon { get; set; }
        }

        public static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var query = FeedServer.Query(request);
            var parts = request.RequestUri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (string.IsNullOrEmpty(query.GetValueOrDefault("key")))
            {
                return Task.FromResult(FeedServer.Refused(request));
            }
            if (parts.Length != 6 || parts[3] != "timeline")
            {
                return Task.FromResult(Servers.Answer(request, HttpStatusCode.NotFound, null));
            }
            var place = parts[4].Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            var day = FeedServer.Records<Day>("weather", "days").Where(d => d.Date == parts[5])
                .Select(d => (Day: d, Km: Android.Locations.Places.Distance(new Android.Locations.Address { Latitude = d.Latitude, Longitude = d.Longitude }, place[0], place[1]) / 1000)).Where(d => d.Km <= 50)
                .OrderBy(d => d.Km).Select(d => d.Day).FirstOrDefault();
            Func<double, double> unit = query.GetValueOrDefault("unitGroup") == "us" ? c => c * 9 / 5 + 32 : c => c;
            var days = day == null ? new object[0] : new object[]
            {
                new Dictionary<string, object> { ["datetime"] = day.Date, ["tempmax"] = unit(day.TempMax), ["tempmin"] = unit(day.TempMin), ["temp"] = unit(day.Temp), ["conditions"] = day.Conditions, ["icon"] = day.Icon },
            };
            return Task.FromResult(FeedServer.Json(request, new Dictionary<string, object> { ["days"] = days }));
        }
    }
}
