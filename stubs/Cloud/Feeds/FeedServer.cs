// What the feeds' web services (one file a service in this folder) share: each answers only the requests
// that its client in the app sends, from the user's records kept as JSON files in
// DataDirectory/feeds/<service>/, and refuses a request whose bearer token the sign-in stand-in did not
// issue for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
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

        /// <summary>A record's time as the service writes it (ISO 8601, or RFC 1123 as Untappd does).</summary>
        public static DateTimeOffset Time(JsonNode value) => Time(value.GetValue<string>());

        /// <summary>A time given as text, as in a request's parameters.</summary>
        public static DateTimeOffset Time(string value) => DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// A page of the Graph APIs (Facebook, Instagram): 25 of the records, newest first by the field,
        /// from the cursor in "after", with the address of the next page while more are left.
        /// </summary>
        public static HttpResponseMessage Page(HttpRequestMessage request, List<JsonObject> records, string timeField)
        {
            var query = Query(request);
            int after = int.Parse(query.GetValueOrDefault("after", "0"));
            query["after"] = (after + 25).ToString();
            var next = request.RequestUri.GetLeftPart(UriPartial.Path) + "?" + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            return Json(request, new
            {
                data = records.OrderByDescending(r => Time(r[timeField])).Skip(after).Take(25),
                paging = records.Count > after + 25 ? new { next } : null,
            });
        }

        public static HttpResponseMessage Json(HttpRequestMessage request, object body, HttpStatusCode status = HttpStatusCode.OK) =>
            Servers.Answer(request, status, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));

        /// <summary>A request without a valid token (the Graph APIs answer it with 400 rather than 401).</summary>
        public static HttpResponseMessage Refused(HttpRequestMessage request, HttpStatusCode status = HttpStatusCode.Unauthorized) =>
            Json(request, new Dictionary<string, object> { ["error"] = "invalid_token" }, status);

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
