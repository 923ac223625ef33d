// Stand-in for Facebook's Graph API (graph.facebook.com), which takes the tokens of Facebook's sign-in
// page (implicit grant): the long-lived token exchange and the user's feed in pages, newest first, from
// DataDirectory/feeds/facebook/posts.json ([{"id": "pageId_postId", "message", "story", "created_time"}]).
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xamarin.Android.Net;

namespace Cloud.Feeds
{
    internal static class Facebook
    {
        private const string Service = "www.facebook.com";

        internal static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var exchange = FeedServer.Query(request).GetValueOrDefault("fb_exchange_token");
            if (exchange != null ? !SignIn.IsValid(Service, exchange) : !FeedServer.Authorized(request, Service))
            {
                return Task.FromResult(FeedServer.Refused(request, HttpStatusCode.BadRequest));
            }
            if (exchange != null)
            {
                return Task.FromResult(FeedServer.Json(request, new { access_token = SignIn.IssueToken(Service), token_type = "bearer", expires_in = 5184000 }));
            }
            return Task.FromResult(request.RequestUri.AbsolutePath == "/v14.0/me/feed" ? FeedServer.Page(request, FeedServer.Records<JsonObject>("facebook", "posts"), "created_time")
                : Servers.Answer(request, HttpStatusCode.NotFound, null));
        }
    }
}
