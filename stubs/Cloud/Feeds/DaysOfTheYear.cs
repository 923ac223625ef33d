// Stand-in for the Days of the Year API (www.daysoftheyear.com/api/v1/date/yyyy/MM/dd/), which lists a day's
// observances. It answers from DataDirectory/feeds/daysoftheyear/days.json, a JSON array of
// {"date": "12-10", "name": "Human Rights Day", "url": "https://www.daysoftheyear.com/days/human-rights-day/"}
// where the date is "MM-dd" (every year) or "yyyy-MM-dd" (that year only). A request without an API key is
// refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cloud.Feeds
{
    internal static class DaysOfTheYear
    {
        public const string Host = "www.daysoftheyear.com";

        private sealed class Day
        {
            public string Date { get; set; }
            public string Name { get; set; }
            public string Url { get; set; }
        }

        public static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var parts = request.RequestUri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (!request.Headers.Contains("X-Api-Key"))
            {
                return Task.FromResult(FeedServer.Refused(request));
            }
            if (parts.Length != 6 || parts[2] != "date")
            {
                return Task.FromResult(Servers.Answer(request, HttpStatusCode.NotFound, null));
            }
            var day = parts[4] + "-" + parts[5];
            var data = FeedServer.Records<Day>("daysoftheyear", "days").Where(d => d.Date == day || d.Date == parts[3] + "-" + day)
                .Select(d => new Dictionary<string, object> { ["name"] = WebUtility.HtmlEncode(d.Name), ["url"] = d.Url });
            return Task.FromResult(FeedServer.Json(request, new Dictionary<string, object> { ["data"] = data }));
        }
    }
}
