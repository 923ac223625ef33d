// Stand-in for GitHub (github.com: the OAuth token endpoint; api.github.com: the signed-in user, and the
// commit search by author and author-date range, sorted and paged), from DataDirectory/feeds/github/
// user.json ([{"login"}], the account) and commits.json ([{"sha", "html_url", "author": {"login"},
// "repository": {"full_name"}, "commit": {"message", "author": {"date"}}}]).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class GitHub
    {
        private const string Service = "github.com";

        internal static async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var path = request.RequestUri.AbsolutePath;
            if (request.RequestUri.Host == Service)
            {
                return await FeedServer.Token(request, Service).ConfigureAwait(false);
            }
            if (!FeedServer.Authorized(request, Service))
            {
                return FeedServer.Json(request, new { message = "Bad credentials" }, HttpStatusCode.Unauthorized);
            }
            var user = FeedServer.Records<JsonObject>("github", "user").FirstOrDefault();
            if (path == "/user" && user != null)
            {
                return FeedServer.Json(request, user);
            }
            if (path != "/search/commits")
            {
                return Servers.Answer(request, HttpStatusCode.NotFound, null);
            }
            var query = FeedServer.Query(request);
            var q = query["q"];
            var author = Regex.Match(q, @"author:(\S+)").Groups[1].Value;
            var range = Regex.Match(q, @"author-date:(\S+)\.\.(\S+)").Groups;
            // Only the author and author-date qualifiers of q are applied, whereas GitHub also
            // matches any other terms in the query.
            var found = FeedServer.Records<JsonObject>("github", "commits").Where(c => (string)c["author"]?["login"] == author
                && (!range[0].Success || FeedServer.Time(c["commit"]["author"]["date"]) >= FeedServer.Time(range[1].Value) && FeedServer.Time(c["commit"]["author"]["date"]) <= FeedServer.Time(range[2].Value)))
                .OrderBy(c => FeedServer.Time(c["commit"]["author"]["date"])).ToList();
            // The results are always sorted by author date, whereas GitHub does so only when
            // sort=author-date is given and otherwise sorts by best match.
            if (query.GetValueOrDefault("order") != "asc")
            {
                found.Reverse();
            }
            int page = int.Parse(query.GetValueOrDefault("page", "1")), size = int.Parse(query.GetValueOrDefault("per_page", "30"));
            return FeedServer.Json(request, new { total_count = found.Count, items = found.Skip((page - 1) * size).Take(size) });
        }
    }
}
