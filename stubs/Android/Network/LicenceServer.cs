// Stand-in for the licence-key server that GumroadHelper asks (api.gumroad.com): it knows no licence,
// so it refuses every key it is asked to verify.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public static class LicenceServer
    {
        public const string Host = "api.gumroad.com";

        /// <summary>The keys that were asked for, newest last.</summary>
        public static readonly List<string> Requests = new List<string>();

        internal static async Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var form = request.Content == null ? string.Empty : await request.Content.ReadAsStringAsync().ConfigureAwait(false);
            lock (Requests)
            {
                Requests.Add(form);
            }
            var body = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["success"] = false,
                ["message"] = "That license does not exist for the provided product.",
            });
            return new HttpResponseMessage(HttpStatusCode.NotFound)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
                RequestMessage = request,
            };
        }
    }
}
