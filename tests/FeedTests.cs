using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Diarium;
using Xamarin.Essentials;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The feed clients' paging, against the services' stand-ins: a day several pages back is
    /// reached, and a day whose records fall on both sides of a page boundary comes whole.
    /// </summary>
    [Collection("device")]
    public class FeedTests
    {
        static readonly DateTime Today = DateTime.Today;

        public FeedTests()
        {
            Android.Host.DataDirectory = Path.Combine(Path.GetTempPath(), "feed-tests-" + Guid.NewGuid().ToString("N"));
            Cloud.Servers.Register();
        }

        /// <summary>Writes the service's records; i runs over 0..count-1, newest first.</summary>
        static void Records(string service, string name, int count, Func<int, string> record)
        {
            Directory.CreateDirectory(Path.Combine(Android.Host.DataDirectory, "feeds", service));
            File.WriteAllText(Path.Combine(Android.Host.DataDirectory, "feeds", service, name + ".json"), "[" + string.Join(",", Enumerable.Range(0, count).Select(record)) + "]");
        }

        /// <summary>A client signed in with a token that the sign-in stand-in issued for the service.</summary>
        static T SignedIn<T>(string vault, string service, string suffix = "") where T : FeedClient, new()
        {
            SecureStorage.SetAsync(vault, Xamarin.Android.Net.SignIn.IssueToken(service) + suffix).Wait();
            var client = new T();
            Assert.True(SpinWait.SpinUntil(() => client.IsLoggedIn, 5000));
            return client;
        }

        /// <summary>The local time, daysAgo days back at the hour, as ISO 8601 with its offset.</summary>
        static string Iso(int daysAgo, int hour) => new DateTimeOffset(Today.AddDays(-daysAgo).AddHours(hour)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

        [Fact]
        public void InstagramPagesBackToTheDayAndServesNewerDaysFromItsCache()
        {
            // One post a day at noon, and the 26th newest (page two) on the same day as the 25th.
            Records("instagram", "media", 60, i => $@"{{""id"": ""{i}"", ""media_type"": ""IMAGE"", ""caption"": ""post {i}"", ""timestamp"": ""{Iso(i < 25 ? i + 1 : i, i == 25 ? 11 : 12)}""}}");
            var client = SignedIn<InstagramClient>("Instagram_v2", "api.instagram.com", "   |   " + DateTime.UtcNow.AddDays(50).Ticks);

            Assert.Equal(new[] { "post 24", "post 25" }, client.GetPictures(Today.AddDays(-25)).Result.Select(p => p.caption).OrderBy(c => c));
            Assert.Equal("post 3", client.GetPictures(Today.AddDays(-4)).Result.Single().caption);
            Assert.Equal("post 55", client.GetPictures(Today.AddDays(-55)).Result.Single().caption);
            Assert.Empty(client.GetPictures(Today.AddDays(-90)).Result);
        }

        [Fact]
        public void UntappdFollowsMaxIdAcrossPagesOfFifty()
        {
            // Check-ins 1..120, one a day, newest the highest; the 50th and 51st newest share a day.
            Records("untappd", "checkins", 120, i => $@"{{""checkin_id"": {120 - i}, ""created_at"": ""{DateTimeOffset.Parse(Iso(i == 50 ? 49 : i, i == 50 ? 9 : 20), CultureInfo.InvariantCulture):R}"", ""beer"": {{""beer_name"": ""beer {120 - i}""}}, ""brewery"": {{""brewery_name"": ""b""}}}}");
            var client = SignedIn<UntappdClient>("Untappd", "untappd.com");

            Assert.Equal(new[] { "beer 70", "beer 71" }, client.GetCheckins(Today.AddDays(-49)).Result.Select(c => c.beer.beer_name));
            Assert.Equal("beer 10", client.GetCheckins(Today.AddDays(-110)).Result.Single().beer.beer_name);
        }

        [Fact]
        public void GitHubGathersADaysCommitsOverPagesOfAHundredAndOnlyTheUsers()
        {
            Records("github", "user", 1, i => @"{""login"": ""anna""}");
            Records("github", "commits", 250, i => $@"{{""sha"": ""{i}"", ""author"": {{""login"": ""{(i % 50 == 0 ? "bob" : "anna")}""}}, ""repository"": {{""full_name"": ""anna/notes""}},
                ""commit"": {{""message"": ""change {i}"", ""author"": {{""date"": ""{Iso(i < 130 ? 2 : 3, i % 24)}""}}}}}}");
            var client = SignedIn<GitHubClient>("GitHub", "github.com", "   |   anna");

            Assert.Equal(127, client.GetCommits(Today.AddDays(-2)).Result.Count);
            Assert.Equal(118, client.GetCommits(Today.AddDays(-3)).Result.Count);
            Assert.Empty(client.GetCommits(Today.AddDays(-4)).Result);
        }

        [Fact]
        public void ToDoRenewsItsExpiredAccessTokenWithTheRefreshTokenAndGetsTheDaysTasks()
        {
            var day = Today.AddDays(-2);
            Directory.CreateDirectory(Path.Combine(Android.Host.DataDirectory, "cloud", "todo"));
            File.WriteAllText(Path.Combine(Android.Host.DataDirectory, "cloud", "todo", "lists.json"), $@"[{{""id"": ""L"", ""tasks"": [
                {{""id"": ""1"", ""title"": ""Buy bread"", ""completedDateTime"": {{""dateTime"": ""{day.AddHours(10).ToUniversalTime():s}"", ""timeZone"": ""UTC""}}}},
                {{""id"": ""2"", ""title"": ""Call mum"", ""completedDateTime"": {{""dateTime"": ""{day.AddHours(30).ToUniversalTime():s}"", ""timeZone"": ""UTC""}}}}]}}]");
            var code = Xamarin.Android.Net.SignIn.Answer(Android.Net.Uri.Parse("https://login.microsoftonline.com/common/oauth2/v2.0/authorize?response_type=code&redirect_uri=todo%3A%2F%2Fauth"), true).GetQueryParameter("code");
            var answer = MeltaRo.Tools.HttpClient.PostAsync("https://login.microsoftonline.com/common/oauth2/v2.0/token",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code })).Result.Content.ReadAsStringAsync().Result;
            // Signed in two hours ago: the access token has run out, the refresh token has not.
            SecureStorage.SetAsync("MsToDo", "expired   |   " + JsonDocument.Parse(answer).RootElement.GetProperty("refresh_token").GetString() + "   |   " + DateTime.Now.AddHours(-1).Ticks).Wait();
            var client = new TodoClient();
            Assert.True(SpinWait.SpinUntil(() => client.IsLoggedIn, 5000));

            Assert.Equal("Buy bread", client.GetTasks(day).Result.Single().Title);
        }
    }
}
