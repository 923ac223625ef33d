// Stand-in for Instagram's basic display API (api.instagram.com: the token endpoint; graph.instagram.com:
// the long-lived token exchange and refresh, and the user's media in pages, newest first) and for the app
// maker's callback server (diary-app.example/instagram_callback), which sends the sign-in's code on to the
// app's own scheme. The media come from DataDirectory/feeds/instagram/media.json ([{"id", "media_type":
// "IMAGE" or "VIDEO", "media_url", "thumbnail_url", "caption", "permalink", "timestamp"}]).
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class Instagram
    {
        private const string Service = "api.instagram.com";

        internal static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var uri = request.RequestUri;
            if (uri.Host == "diary-app.example")
            {
                var back = Servers.Answer(request, HttpStatusCode.Found, null);
                back.Headers.Location = new Uri("igyourfacebookappid://authorize/" + uri.Query);
                return Task.FromResult(back);
            }
            if (uri.Host == Service)
            {
                return FeedServer.Token(request, Service);
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return Task.FromResult(FeedServer.Refused(request, HttpStatusCode.BadRequest));
            }
            if (uri.AbsolutePath.EndsWith("access_token"))
            {
                return Task.FromResult(FeedServer.Json(request, new { access_token = Xamarin.Android.Net.SignIn.IssueToken(Service), token_type = "bearer", expires_in = 5184000 }));
            }
            return Task.FromResult(uri.AbsolutePath == "/v14.0/me/media/" ? FeedServer.Page(request, FeedServer.Records<JsonObject>("instagram", "media"), "timestamp")
                : Servers.Answer(request, HttpStatusCode.NotFound, null));
        }
    }
}
