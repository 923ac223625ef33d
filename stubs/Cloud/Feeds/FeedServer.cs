// What the feeds' web services (one file a service in this folder) share: each answers only the requests
// that its client in the app sends, from the user's records kept as JSON files in
// DataDirectory/feeds/<service>/, and refuses a request whose bearer token the sign-in stand-in did not
// issue for it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Android.Net;

namespace Cloud.Feeds
{
    internal static class FeedServer
    {
        /// <summary>The records of a service, from DataDirectory/feeds/service/name.json (none when it is missing).</summary>
        public static List<T> Records<T>(string service, string name)
        {
            var path = Path.Combine(Android.Host.DataDirectory, "feeds", service, name + ".json");
            return File.Exists(path) ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : new List<T>();
        }

        /// <summary>The request's query parameters.</summary>
        public static Dictionary<string, string> Query(HttpRequestMessage request) => Parse(request.RequestUri.Query.TrimStart('?'));

        /// <summary>The parameters of a form body.</summary>
        public static async Task<Dictionary<string, string>> Form(HttpRequestMessage request) =>
            Parse(request.Content == null ? string.Empty : await request.Content.ReadAsStringAsync().ConfigureAwait(false));

        private static Dictionary<string, string> Parse(string pairs) =>
            pairs.Split('&', System.StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .GroupBy(p => WebUtility.UrlDecode(p[0])).ToDictionary(g => g.Key, g => g.First().Length > 1 ? WebUtility.UrlDecode(g.First()[1]) : string.Empty);

        /// <summary>Whether the request carries a bearer token (header, or access_token in the query) that was issued for the service.</summary>
        public static bool Authorized(HttpRequestMessage request, string service) =>
            SignIn.IsValid(service, request.Headers.Authorization?.Parameter ?? Query(request).GetValueOrDefault("access_token"));

        public static HttpResponseMessage Json(HttpRequestMessage request, object body, HttpStatusCode status = HttpStatusCode.OK) =>
            Servers.Answer(request, status, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));

        public static HttpResponseMessage Refused(HttpRequestMessage request) =>
            Json(request, new Dictionary<string, object> { ["error"] = "invalid_token" }, HttpStatusCode.Unauthorized);

        /// <summary>
        /// An OAuth 2 token endpoint: a code that the sign-in stand-in issued for the service (or a refresh
        /// token this endpoint handed out) gets a new access token; anything else is an invalid grant.
        /// </summary>
        public static async Task<HttpResponseMessage> Token(HttpRequestMessage request, string service)
        {
            var form = request.Content == null ? Query(request) : await Form(request).ConfigureAwait(false);
            bool granted = form.GetValueOrDefault("grant_type") == "refresh_token"
                ? SignIn.IsValid(service + "#refresh", form.GetValueOrDefault("refresh_token"))
                : SignIn.Redeem(service, form.GetValueOrDefault("code"));
            if (!granted)
            {
                return Json(request, new Dictionary<string, object> { ["error"] = "invalid_grant" }, HttpStatusCode.BadRequest);
            }
            return Json(request, new Dictionary<string, object>
            {
                ["access_token"] = SignIn.IssueToken(service),
                ["refresh_token"] = SignIn.IssueToken(service + "#refresh"),
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
            });
        }
    }
}
