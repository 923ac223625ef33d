// Stand-in for Strava's web API (www.strava.com): the token endpoint, the athlete's activities between
// two times (after/before, per_page) and one activity, from DataDirectory/feeds/strava/activities.json
// ([{"id", "name", "distance" (m), "start_date" (UTC), "start_date_local", "map": {"summary_polyline"},
// "total_photo_count", "photos": {"primary": {"urls": {"600"}}}}]).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class Strava
    {
        private const string Service = "www.strava.com";

        internal static async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var path = request.RequestUri.AbsolutePath;
            if (path == "/oauth/token")
            {
                return await FeedServer.Token(request, Service).ConfigureAwait(false);
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return FeedServer.Refused(request);
            }
            var activities = FeedServer.Records<JsonObject>("strava", "activities");
            if (path == "/api/v3/athlete/activities")
            {
                var query = FeedServer.Query(request);
                long after = long.Parse(query.GetValueOrDefault("after", "0")), before = long.Parse(query.GetValueOrDefault("before", long.MaxValue.ToString()));
                // Strava's page parameter is ignored here, so a caller only ever gets the first
                // per_page matching activities, oldest first.
                return FeedServer.Json(request, activities.Where(a => FeedServer.Time(a["start_date"]).ToUnixTimeSeconds() is long t && t > after && t < before)
                    .OrderBy(a => FeedServer.Time(a["start_date"])).Take(int.Parse(query.GetValueOrDefault("per_page", "30"))));
            }
            var one = activities.FirstOrDefault(a => path == "/api/v3/activities/" + a["id"]);
            return one != null ? FeedServer.Json(request, one) : Servers.Answer(request, HttpStatusCode.NotFound, null);
        }
    }
}
