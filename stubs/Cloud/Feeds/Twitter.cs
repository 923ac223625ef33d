// Stand-in for Twitter's API v2 (api.twitter.com): the OAuth 2 token endpoint, the signed-in user, and
// the user's tweets between start_time and end_time, newest first in pages of max_results, from
// DataDirectory/feeds/twitter/user.json ([{"id", "username", "name"}], the account) and tweets.json
// ([{"id", "text", "created_at"}]).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class Twitter
    {
        private const string Service = "twitter.com";

        internal static async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var path = request.RequestUri.AbsolutePath;
            if (path == "/2/oauth2/token")
            {
                return await FeedServer.Token(request, Service).ConfigureAwait(false);
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return FeedServer.Refused(request);
            }
            var user = FeedServer.Records<JsonObject>("twitter", "user").FirstOrDefault();
            if (path == "/2/users/me" && user != null)
            {
                return FeedServer.Json(request, new { data = user });
            }
            if (path != "/2/users/" + user?["id"] + "/tweets")
            {
                return Servers.Answer(request, HttpStatusCode.NotFound, null);
            }
            var query = FeedServer.Query(request);
            var from = FeedServer.Time(query["start_time"]);
            var to = FeedServer.Time(query["end_time"]);
            var tweets = FeedServer.Records<JsonObject>("twitter", "tweets").Where(t => FeedServer.Time(t["created_at"]) >= from && FeedServer.Time(t["created_at"]) < to)
                .OrderByDescending(t => FeedServer.Time(t["created_at"])).ToList();
            // The pagination token is where the next page starts.
            int start = int.Parse(query.GetValueOrDefault("pagination_token", "0")), size = int.Parse(query.GetValueOrDefault("max_results", "10"));
            var page = tweets.Skip(start).Take(size).ToList();
            return FeedServer.Json(request, new
            {
                data = page.Count > 0 ? page : null,
                meta = new { result_count = page.Count, next_token = tweets.Count > start + size ? (start + size).ToString() : null },
            });
        }
    }
}
