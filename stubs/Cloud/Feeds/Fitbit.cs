// Stand-in for Fitbit's web API (api.fitbit.com), which takes the tokens of Fitbit's sign-in page
// (implicit grant): a day's activity summary and logged activities, and the nights of a date range, from
// DataDirectory/feeds/fitbit/days.json ([{"date": "2024-05-03", "steps", "restingHeartRate",
// "caloriesOut", "distance" (km)}]), activities.json ([{"logId", "name", "startDate", "startTime":
// "07:30", "hasStartTime", "duration" (ms), "distance"}]) and sleep.json ([{"logId", "dateOfSleep",
// "startTime", "endTime", "minutesAsleep"}]).
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class Fitbit
    {
        internal static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            if (!FeedServer.Authorized(request, "www.fitbit.com"))
            {
                return Task.FromResult(FeedServer.Refused(request));
            }
            var path = request.RequestUri.AbsolutePath;
            var day = Regex.Match(path, @"^/1/user/-/activities/date/(\d{4}-\d\d-\d\d)\.json$").Groups[1].Value;
            var range = Regex.Match(path, @"^/1\.2/user/-/sleep/date/(\d{4}-\d\d-\d\d)/(\d{4}-\d\d-\d\d)\.json$").Groups;
            if (day != string.Empty)
            {
                var summary = FeedServer.Records<JsonObject>("fitbit", "days").FirstOrDefault(d => (string)d["date"] == day);
                return Task.FromResult(FeedServer.Json(request, new
                {
                    activities = FeedServer.Records<JsonObject>("fitbit", "activities").Where(a => (string)a["startDate"] == day),
                    summary = new
                    {
                        steps = summary?["steps"] ?? 0,
                        restingHeartRate = summary?["restingHeartRate"] ?? 0,
                        caloriesOut = summary?["caloriesOut"] ?? 0,
                        distances = new[] { new { activity = "total", distance = summary?["distance"] ?? 0 } },
                    },
                }));
            }
            if (range[0].Success)
            {
                // The dates are yyyy-MM-dd, so they compare as text.
                return Task.FromResult(FeedServer.Json(request, new
                {
                    sleep = FeedServer.Records<JsonObject>("fitbit", "sleep")
                        .Where(s => string.CompareOrdinal((string)s["dateOfSleep"], range[1].Value) >= 0 && string.CompareOrdinal((string)s["dateOfSleep"], range[2].Value) <= 0),
                }));
            }
            return Task.FromResult(Servers.Answer(request, HttpStatusCode.NotFound, null));
        }
    }
}
