// Stand-in for Untappd (untappd.com: the code exchange; api.untappd.com: the user's check-ins, newest
// first, in pages of up to 50 that start at max_id), from DataDirectory/feeds/untappd/checkins.json
// ([{"checkin_id", "created_at": "Fri, 03 May 2024 18:02:57 +0000", "beer": {"beer_name"}, "brewery":
// {"brewery_name"}, "user": {"user_name"}, "media": {"items": [{"photo": {"photo_img_md"}}]}}]).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xamarin.Android.Net;

namespace Cloud.Feeds
{
    internal static class Untappd
    {
        private const string Service = "untappd.com";

        internal static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var uri = request.RequestUri;
            var query = FeedServer.Query(request);
            if (uri.Host == Service)
            {
                return Task.FromResult(uri.AbsolutePath == "/oauth/authorize/" && SignIn.Redeem(Service, query.GetValueOrDefault("code"))
                    ? FeedServer.Json(request, new { response = new { access_token = SignIn.IssueToken(Service) } })
                    : FeedServer.Json(request, new { meta = new { code = 400, error_type = "invalid_param" } }, HttpStatusCode.BadRequest));
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return Task.FromResult(FeedServer.Refused(request));
            }
            if (uri.AbsolutePath != "/v4/user/checkins")
            {
                return Task.FromResult(Servers.Answer(request, HttpStatusCode.NotFound, null));
            }
            long maxId = long.Parse(query.GetValueOrDefault("max_id", long.MaxValue.ToString()));
            int limit = Math.Min(50, int.Parse(query.GetValueOrDefault("limit", "25")));
            var checkins = FeedServer.Records<JsonObject>("untappd", "checkins").Where(c => (long)c["checkin_id"] <= maxId).OrderByDescending(c => (long)c["checkin_id"]).ToList();
            var items = checkins.Take(limit).ToList();
            return Task.FromResult(FeedServer.Json(request, new
            {
                response = new
                {
                    // The next page starts at the first check-in left out.
                    pagination = new { max_id = checkins.Count > limit ? checkins[limit]["checkin_id"] : "" },
                    checkins = new { count = items.Count, items },
                },
            }));
        }
    }
}
