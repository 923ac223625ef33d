// Stand-in for android.location of Mono.Android: no GPS; the device sets where it is, and the location
// manager hands that fix to the app (as the last known location and to listeners). The geocoder (and the
// Google Places stand-in, PlacesServer) answer from the places the device knows: DataDirectory/places.json,
// a JSON array of addresses, e.g. [{"featureName": "Brandenburg Gate", "locality": "Berlin", "subAdminArea":
// null, "adminArea": "Berlin", "countryName": "Germany", "latitude": 52.5163, "longitude": 13.3777}];
// no file or an empty one means no places.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        private static readonly List<(string Provider, ILocationListener Listener)> listeners = new List<(string, ILocationListener)>();
        private static Location current;

        /// <summary>The providers that are switched on; the device can change the set.</summary>
        public static readonly HashSet<string> EnabledProviders = new HashSet<string> { GpsProvider, NetworkProvider, PassiveProvider };

        internal LocationManager() { }

        /// <summary>
        /// The device is now at the given place: it becomes every enabled provider's last known fix,
        /// and listeners of enabled providers get it on the UI thread.
        /// </summary>
        public static void SetLocation(double latitude, double longitude, float accuracy = 10)
        {
            var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            List<(string Provider, ILocationListener Listener)> toCall;
            lock (listeners)
            {
                current = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Time = now };
                toCall = listeners.Where(l => IsEnabled(l.Provider)).ToList();
            }
            foreach (var (provider, listener) in toCall)
            {
                var fix = new Location(provider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Time = now };
                new Handler(Looper.MainLooper).Post(() =>
                {
                    lock (listeners)
                    {
                        if (!listeners.Contains((provider, listener)))
                        {
                            return;
                        }
                    }
                    listener.OnLocationChanged(fix);
                });
            }
        }

        /// <summary>The listeners waiting for fixes, with their providers.</summary>
        public static IList<string> Listening { get { lock (listeners) { return listeners.Select(l => l.Provider + ": " + l.Listener.GetType().Name).ToList(); } } }

        private static bool IsEnabled(string provider)
        {
            lock (EnabledProviders)
            {
                return EnabledProviders.Contains(provider);
            }
        }

        public IList<string> GetProviders(bool enabledOnly)
        {
            var all = new List<string> { PassiveProvider, GpsProvider, NetworkProvider };
            return enabledOnly ? all.Where(IsEnabled).ToList() : all;
        }

        public bool IsProviderEnabled(string provider) => IsEnabled(provider);

        public Location GetLastKnownLocation(string provider)
        {
            lock (listeners)
            {
                if (current == null || !IsEnabled(provider))
                {
                    return null;
                }
                return new Location(provider) { Latitude = current.Latitude, Longitude = current.Longitude, Accuracy = current.Accuracy, Time = current.Time };
            }
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains((provider, listener)))
                {
                    listeners.Add((provider, listener));
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.Listener == listener);
            }
        }
    }

    public class Address : Java.Lang.Object
    {
        public string FeatureName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Locality { get; set; }
        public string SubAdminArea { get; set; }
        public string AdminArea { get; set; }
        public string CountryName { get; set; }
    }

    /// <summary>The geocoder: it finds the places the device knows, nearest first.</summary>
    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Android.Content.Context context) { }

        public static bool IsPresent => true;

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.FromResult<IList<Address>>(Places.All().OrderBy(p => Places.Distance(p, latitude, longitude)).Take(maxResults).ToList());
    }

    /// <summary>The places the device knows (DataDirectory/places.json, see the top of this file).</summary>
    public static class Places
    {
        /// <summary>The places in the file's order; none when there is no file or it is empty.</summary>
        public static List<Address> All()
        {
            var path = Path.Combine(Host.DataDirectory, "places.json");
            var json = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            return string.IsNullOrWhiteSpace(json) ? new List<Address>() : JsonSerializer.Deserialize<List<Address>>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }

        /// <summary>The place's name and address parts, comma-separated.</summary>
        public static string Describe(Address place) =>
            string.Join(", ", new[] { place.FeatureName, place.Locality, place.SubAdminArea, place.AdminArea, place.CountryName }.Where(x => !string.IsNullOrEmpty(x)).Distinct());

        /// <summary>Great-circle distance in metres from the point to the place.</summary>
        public static double Distance(Address place, double latitude, double longitude)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(place.Latitude - latitude) / 2), 2) +
                Math.Cos(Rad(latitude)) * Math.Cos(Rad(place.Latitude)) * Math.Pow(Math.Sin(Rad(place.Longitude - longitude) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }
    }
}
