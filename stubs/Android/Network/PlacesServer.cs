// Stand-in for the Google Places web service (maps.googleapis.com) that LocationActivity asks: place
// autocomplete and place details, answered from the places the device knows (Android.Locations.Places,
// DataDirectory/places.json). A place's id is its position in the file; the key is not checked.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Android.Locations;

namespace Xamarin.Android.Net
{
    public static class PlacesServer
    {
        public const string Host = "maps.googleapis.com";

        internal static Task<HttpResponseMessage> HandleAsync(HttpRequestMessage request)
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            var places = Places.All();
            object body = null;
            if (request.RequestUri.AbsolutePath == "/maps/api/place/autocomplete/json")
            {
                // Every place whose name or address holds the text, nearest to location first where the
                // request gives one (the radius only ranks, it excludes nothing).
                var at = query["location"]?.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                var found = Enumerable.Range(0, places.Count)
                    .Where(i => Places.Describe(places[i]).Contains(query["input"] ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(i => at == null ? 0 : Places.Distance(places[i], at[0], at[1]))
                    .Select(i => new { description = Places.Describe(places[i]), place_id = i.ToString(CultureInfo.InvariantCulture) }).ToList();
                body = new { status = found.Count > 0 ? "OK" : "ZERO_RESULTS", predictions = found };
            }
            else if (request.RequestUri.AbsolutePath == "/maps/api/place/details/json")
            {
                body = int.TryParse(query["placeid"], NumberStyles.None, CultureInfo.InvariantCulture, out var id) && id < places.Count
                    ? new { status = "OK", result = new { geometry = new { location = new { lat = places[id].Latitude, lng = places[id].Longitude } } } }
                    : new { status = "NOT_FOUND" };
            }
            return Task.FromResult(new HttpResponseMessage(body == null ? HttpStatusCode.NotFound : HttpStatusCode.OK)
            {
                Content = new StringContent(body == null ? string.Empty : JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"),
                RequestMessage = request,
            });
        }
    }
}
