// Stand-in for Google's token endpoint (oauth2.googleapis.com) and the Fitness API (www.googleapis.com):
// the data aggregated in time buckets and the sessions that end in a time range, from
// DataDirectory/feeds/googlefit/points.json ([{"dataTypeName": "com.google.step_count.delta" (intVal),
// "com.google.distance.delta" (fpVal, m) or "com.google.calories.expended" (fpVal), "startTimeMillis",
// "endTimeMillis", "value": [{"intVal"} or {"fpVal"}]}]) and sessions.json ([{"id", "name",
// "activityType", "startTimeMillis", "endTimeMillis"}]).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    /// <summary>
    /// Points here carry only their type and summed value; the Fitness API's aggregate response
    /// also gives each point startTimeNanos, endTimeNanos and originDataSourceId, and each dataset
    /// its dataSourceId.
    /// </summary>
    internal static class GoogleFit
    {
        private const string Service = "accounts.google.com";

        internal static async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var path = request.RequestUri.AbsolutePath;
            if (request.RequestUri.Host == "oauth2.googleapis.com")
            {
                return await FeedServer.Token(request, Service).ConfigureAwait(false);
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return FeedServer.Refused(request);
            }
            long Millis(JsonNode node, string field) => long.Parse(node[field].ToString());
            if (path == "/fitness/v1/users/me/sessions")
            {
                var query = FeedServer.Query(request);
                long from = FeedServer.Time(query["startTime"]).ToUnixTimeMilliseconds(), to = FeedServer.Time(query["endTime"]).ToUnixTimeMilliseconds();
                return FeedServer.Json(request, new { session = FeedServer.Records<JsonObject>("googlefit", "sessions").Where(s => Millis(s, "endTimeMillis") >= from && Millis(s, "endTimeMillis") <= to) });
            }
            if (path != "/fitness/v1/users/me/dataset:aggregate")
            {
                return Servers.Answer(request, HttpStatusCode.NotFound, null);
            }
            var body = JsonNode.Parse(await request.Content.ReadAsStringAsync().ConfigureAwait(false));
            long start = Millis(body, "startTimeMillis"), end = Millis(body, "endTimeMillis"), size = Millis(body["bucketByTime"], "durationMillis");
            var points = FeedServer.Records<JsonObject>("googlefit", "points");
            var buckets = new List<object>();
            for (long from = start; from < end; from += size)
            {
                long to = System.Math.Min(from + size, end);
                buckets.Add(new
                {
                    startTimeMillis = from.ToString(),
                    endTimeMillis = to.ToString(),
                    // A data source names its type second: derived:com.google.step_count.delta:...
                    dataset = body["aggregateBy"].AsArray().Select(by => (string)by["dataTypeName"] ?? ((string)by["dataSourceId"]).Split(':')[1]).Select(type =>
                    {
                        var inBucket = points.Where(p => (string)p["dataTypeName"] == type && Millis(p, "startTimeMillis") >= from && Millis(p, "startTimeMillis") < to).ToList();
                        var values = inBucket.SelectMany(p => p["value"].AsArray()).ToList();
                        var sum = type == "com.google.step_count.delta"
                            ? new { intVal = values.Sum(v => (long)v["intVal"]) } as object
                            : new { fpVal = values.Sum(v => (double)v["fpVal"]) };
                        return new { point = inBucket.Count == 0 ? new object[0] : new[] { new { dataTypeName = type, value = new[] { sum } } } };
                    }).ToList(),
                });
            }
            return FeedServer.Json(request, new { bucket = buckets });
        }
    }
}
