// Stand-in for Microsoft.AppCenter (Analytics and Crashes): nothing is sent; reports are kept in
// memory so the device and the tests can see what the app reported.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Started { get; private set; }

        public static void Start(string appSecret, params Type[] services) => Started = true;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static readonly List<string> Events = new List<string>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
            {
                Events.Add(name);
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params object[] attachments)
        {
            lock (Errors)
            {
                Errors.Add(exception);
            }
            global::Android.Util.Log.Error("AppCenter", exception.ToString());
        }
    }
}
