/*
 * Opens a URI in whichever app handles a view intent, starting it from the application context.
 */
using Android.Content;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace MeltaRo
{
    public static class Launcher
    {


        public static Task OpenAsync(string uri)
        {
            // The string is parsed into a System.Uri first, so it must be an absolute URI.
            // OriginalString then gives Android the text exactly as written, not a normalized
            // form.
            return OpenAsync(new System.Uri(uri));
        }

        public static Task OpenAsync(System.Uri uri)
        {
            Uri nativeUri = Android.Net.Uri.Parse(uri.OriginalString);
            // NewTask is required because the application context is not an activity.
            Platform.AppContext.StartActivity(new Intent(Intent.ActionView, nativeUri).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop));
            return Task.CompletedTask;
        }
    }
}
