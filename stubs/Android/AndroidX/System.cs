// Stand-in for the system-facing parts of AndroidX: Core's ContextCompat and FileProvider, Browser's
// Custom Tabs (no Custom Tabs service on the device, so callers fall back to a browser intent) and
// Activity.Result.
using System;
using System.IO;
using System.Linq;
using Android.Content;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Android.App.Permissions.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, context.Theme);

        public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id, context.Theme);
    }

    /// <summary>
    /// Hands out content://PACKAGE.fileProvider/NAME/PATH uris for files under the app's folders, as
    /// listed in the app's provider paths resource (cache, files and external files).
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        private static readonly (string Name, Func<Context, string> Root)[] roots =
        {
            ("cache", c => c.CacheDir.AbsolutePath),
            ("files", c => c.FilesDir.AbsolutePath),
            ("external", c => c.GetExternalFilesDir(null).AbsolutePath),
        };

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath;
            foreach (var (name, root) in roots)
            {
                var dir = root(context);
                if (path.StartsWith(dir + Path.DirectorySeparatorChar))
                {
                    var relative = path.Substring(dir.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString);
                    return Android.Net.Uri.Parse("content://" + authority + "/" + name + "/" + string.Join("/", relative));
                }
            }
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
        }

        internal static string PathFor(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            var root = roots.First(r => r.Name == segments[0]).Root(Android.App.Application.Context);
            return Path.Combine(new[] { root }.Concat(segments.Skip(1)).ToArray());
        }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsClient : Java.Lang.Object
    {
    }

    /// <summary>Custom Tabs: the device has no Custom Tabs service, so binding fails and callers fall back.</summary>
    public class CustomTabsActivityManager : Java.Lang.Object
    {
        private readonly Android.App.Activity activity;

        public CustomTabsActivityManager(Android.App.Activity activity) { this.activity = activity; }

        public CustomTabsClient Client { get; set; }

        public event CustomTabsServiceConnectedDelegate CustomTabsServiceConnected;

        public delegate void CustomTabsServiceConnectedDelegate(ComponentName name, CustomTabsClient client);

        public bool BindService() => false;

        public void UnBindService() { }

        public void LaunchUrl(Android.Net.Uri uri) => activity.StartActivity(new Intent(Intent.ActionView, uri));
    }
}

namespace AndroidX.Activity.Result
{
    public interface IActivityResultCallback : Android.Runtime.IJavaObject
    {
        void OnActivityResult(Java.Lang.Object result);
    }

    public class ActivityResult : Java.Lang.Object
    {
        public ActivityResult(int resultCode, Intent data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public int ResultCode { get; }
        public Intent Data { get; }
    }
}
