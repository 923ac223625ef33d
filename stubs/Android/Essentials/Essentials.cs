// Stand-in for the Android flavour of Xamarin.Essentials (the served package's netstandard build has
// no Platform.Init and throws for Platform): the current activity, tracked as Essentials does it.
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
