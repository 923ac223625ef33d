// Stand-in for the Android flavour of Xamarin.Essentials (the served package's netstandard build has
// no Platform.Init and throws for Platform and SecureStorage): the current activity, tracked as
// Essentials does it; secure storage kept in the app's private data folder (no keystore on the
// device); and the result of a web authentication, read from the callback uri.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static Activity current;

        public static Context AppContext => Application.Context;

        public static Activity CurrentActivity => current;

        public static void Init(Application application) => application.RegisterActivityLifecycleCallbacks(new Tracker());

        /// <summary>
        /// This only records the activity in this stub; Xamarin.Essentials also registers its
        /// lifecycle tracking through the activity's Application, so later activities are followed
        /// without a separate Init(Application) call.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => current = activity;

        private sealed class Tracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => current = activity;
            public void OnActivityResumed(Activity activity) => current = activity;
            public void OnActivityStarted(Activity activity) => current = activity;

            public void OnActivityDestroyed(Activity activity)
            {
                if (current == activity)
                {
                    current = null;
                }
            }

            public void OnActivityPaused(Activity activity) { }
            public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
            public void OnActivityStopped(Activity activity) { }
        }
    }
}

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static ISharedPreferences Store => Application.Context.GetSharedPreferences(Application.Context.PackageName + ".xamarinessentials", FileCreationMode.Private);

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.GetString(key, null));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            Store.Edit().PutString(key, value).Apply();
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var store = Store;
            if (!store.Contains(key))
            {
                return false;
            }
            store.Edit().Remove(key).Apply();
            return true;
        }
    }

    /// <summary>The values a web authentication returned in its callback uri (query and fragment).</summary>
    public class WebAuthenticatorResult
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public WebAuthenticatorResult(Uri uri)
        {
            foreach (var part in new[] { uri.Query.TrimStart('?'), uri.Fragment.TrimStart('#') })
            {
                foreach (var pair in part.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    var name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    properties[name] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
        }

        public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;

        public string Get(string key) => properties.TryGetValue(key, out var v) ? v : null;

        public string AccessToken => Get("access_token");

        public DateTimeOffset? ExpiresIn => int.TryParse(Get("expires_in"), out var seconds) ? Timestamp.AddSeconds(seconds) : (DateTimeOffset?)null;
    }
}
