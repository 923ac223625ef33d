// Stand-in for the services' web hosts that the app reaches with plain HTTP rather than through an
// SDK: the Microsoft sign-in token endpoint, and the API hosts, which answer every request with their
// clock in the Date header, as any web server does. They are registered when the cloud stand-ins are
// first used; a host that starts the app calls Register so that they also answer a first request
// that comes before any SDK call (the To Do sign-in).
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Android.Net;

namespace Cloud
{
    public static class Servers
    {
        /// <summary>The cloud's folder; null: cloud/ in the device's data folder. A folder that cannot be used is a cloud out of reach.</summary>
        public static string Folder { get; set; }

        [ModuleInitializer]
        public static void Register()
        {
            lock (AndroidMessageHandler.Servers)
            {
                AndroidMessageHandler.Servers[MicrosoftAccount.Host] = MicrosoftAccount.HandleTokenRequestAsync;
                AndroidMessageHandler.Servers["graph.microsoft.com"] = AnswerNotFound;
                AndroidMessageHandler.Servers["api.dropboxapi.com"] = AnswerNotFound;
                // The feeds' web services (Feeds/), by the hosts that their clients call.
                AndroidMessageHandler.Servers["www.strava.com"] = Feeds.Strava.HandleAsync;
                AndroidMessageHandler.Servers["api.fitbit.com"] = Feeds.Fitbit.HandleAsync;
                AndroidMessageHandler.Servers["graph.facebook.com"] = Feeds.Facebook.HandleAsync;
                AndroidMessageHandler.Servers["api.twitter.com"] = Feeds.Twitter.HandleAsync;
                AndroidMessageHandler.Servers["api.instagram.com"] = Feeds.Instagram.HandleAsync;
                AndroidMessageHandler.Servers["graph.instagram.com"] = Feeds.Instagram.HandleAsync;
                AndroidMessageHandler.Servers["diary-app.example"] = Feeds.Instagram.HandleAsync;
                AndroidMessageHandler.Servers["untappd.com"] = Feeds.Untappd.HandleAsync;
                AndroidMessageHandler.Servers["api.untappd.com"] = Feeds.Untappd.HandleAsync;
                AndroidMessageHandler.Servers["oauth2.googleapis.com"] = Feeds.GoogleFit.HandleAsync;
                AndroidMessageHandler.Servers["www.googleapis.com"] = Feeds.GoogleFit.HandleAsync;
                AndroidMessageHandler.Servers["github.com"] = Feeds.GitHub.HandleAsync;
                AndroidMessageHandler.Servers["api.github.com"] = Feeds.GitHub.HandleAsync;
                AndroidMessageHandler.Servers[Feeds.Weather.Host] = Feeds.Weather.HandleAsync;
                AndroidMessageHandler.Servers[Feeds.DaysOfTheYear.Host] = Feeds.DaysOfTheYear.HandleAsync;
            }
        }

        private static Task<HttpResponseMessage> AnswerNotFound(HttpRequestMessage request)
        {
            return Task.FromResult(Answer(request, HttpStatusCode.NotFound, null));
        }

        internal static HttpResponseMessage Answer(HttpRequestMessage request, HttpStatusCode status, HttpContent content)
        {
            var response = new HttpResponseMessage(status) { RequestMessage = request, Content = content ?? new ByteArrayContent(Array.Empty<byte>()) };
            // The header carries whole seconds, as on the wire.
            response.Headers.Date = new DateTimeOffset(CloudFolder.ToSeconds(DateTime.UtcNow));
            return response;
        }
    }
}
