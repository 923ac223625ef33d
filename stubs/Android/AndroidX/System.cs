// Stand-in for the system-facing parts of AndroidX: Core's ContextCompat and FileProvider, Browser's
// Custom Tabs (no Custom Tabs service on the device, so callers fall back to a browser intent),
// Activity.Result (launchers whose requests other apps, the system's permission dialog or the device's
// pickers answer) and Lifecycle.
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

        public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => new Java.Util.Concurrent.MainThreadExecutor();
    }

    /// <summary>
    /// Hands out content://PACKAGE.fileProvider/NAME/PATH uris for files under the app's folders, as
    /// listed in the app's provider paths resource (cache, files and external files).
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The roots and their names are fixed here, unlike AndroidX's FileProvider, which reads
        /// its names and paths from the XML resource named in the provider's meta-data.
        /// </summary>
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

        /// <summary>
        /// Always false here, and CustomTabsServiceConnected is never raised; the real manager
        /// binds when a Custom Tabs service is installed.
        /// </summary>
        public bool BindService() => false;

        public void UnBindService() { }

        /// <summary>
        /// Sends a plain view intent rather than a Custom Tabs intent, so the URL opens in a
        /// browser.
        /// </summary>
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

    /// <summary>
    /// Starts what a contract asks for from its host activity and hands the parsed result to the
    /// callback on the UI thread. Requests to other apps wait for the device to answer them
    /// (Android.App.PendingRequests).
    /// </summary>
    public class ActivityResultLauncher : Java.Lang.Object
    {
        private readonly Func<Context> host;
        private readonly IActivityResultCallback callback;

        internal ActivityResultLauncher(Func<Context> host, Contract.ActivityResultContract contract, IActivityResultCallback callback)
        {
            this.host = host;
            Contract = contract;
            this.callback = callback;
        }

        public Contract.ActivityResultContract Contract { get; }

        public void Launch(Java.Lang.Object input)
        {
            var context = host() ?? throw new Java.Lang.IllegalStateException("Launcher's host is not attached");
            var result = Contract.GetSynchronousResult(context, input);
            if (result != null)
            {
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => callback.OnActivityResult(result));
                return;
            }
            var intent = Contract.CreateIntent(context, input);
            Android.App.ActivityStack.Start(context, intent, -1, (code, data) => callback.OnActivityResult(Contract.ParseResult(code, data)));
        }

        public void Launch(string[] input) => Launch(new Contract.StringArray(input));

        /// <summary>
        /// Does nothing in this stub; in AndroidX, unregistering removes the callback from the
        /// registry, and a later Launch throws.
        /// </summary>
        public void Unregister() { }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    /// <summary>A string array handed to a contract as its input.</summary>
    internal sealed class StringArray : Java.Lang.Object
    {
        public StringArray(string[] values) { Values = values; }
        public string[] Values { get; }
    }

    public abstract class ActivityResultContract : Java.Lang.Object
    {
        public abstract Intent CreateIntent(Context context, Java.Lang.Object input);

        public abstract Java.Lang.Object ParseResult(int resultCode, Intent intent);

        /// <summary>The result when no other app is needed (permissions already granted), or null.</summary>
        public virtual Java.Lang.Object GetSynchronousResult(Context context, Java.Lang.Object input) => null;
    }

    public static class ActivityResultContracts
    {
        public const string ActionRequestPermissions = "androidx.activity.result.contract.action.REQUEST_PERMISSIONS";
        public const string ExtraPermissions = "androidx.activity.result.contract.extra.PERMISSIONS";
        public const string ExtraPermissionGrantResults = "androidx.activity.result.contract.extra.PERMISSION_GRANT_RESULTS";

        public class StartActivityForResult : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) => (Intent)input;

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent) => new ActivityResult(resultCode, intent);
        }

        public class RequestMultiplePermissions : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) =>
                new Intent(ActionRequestPermissions).PutExtra(ExtraPermissions, ((StringArray)input).Values);

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent)
            {
                var map = new Android.Runtime.JavaDictionary();
                var permissions = intent?.GetStringArrayExtra(ExtraPermissions);
                var grants = intent?.GetIntArrayExtra(ExtraPermissionGrantResults);
                if (resultCode == (int)Android.App.Result.Ok && permissions != null && grants != null)
                {
                    for (int i = 0; i < permissions.Length; i++)
                    {
                        map[permissions[i]] = new Java.Lang.Boolean(grants[i] == (int)Android.Content.PM.Permission.Granted);
                    }
                }
                return map;
            }

            public override Java.Lang.Object GetSynchronousResult(Context context, Java.Lang.Object input)
            {
                var permissions = ((StringArray)input).Values;
                if (permissions.Length > 0 && !permissions.All(Android.App.Permissions.IsGranted))
                {
                    return null;
                }
                var map = new Android.Runtime.JavaDictionary();
                foreach (var p in permissions)
                {
                    map[p] = new Java.Lang.Boolean(true);
                }
                return map;
            }
        }

        public class RequestPermission : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) =>
                new Intent(ActionRequestPermissions).PutExtra(ExtraPermissions, new[] { input.ToString() });

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent)
            {
                var grants = intent?.GetIntArrayExtra(ExtraPermissionGrantResults);
                return new Java.Lang.Boolean(resultCode == (int)Android.App.Result.Ok && grants != null && grants.Length > 0
                    && grants[0] == (int)Android.Content.PM.Permission.Granted);
            }

            public override Java.Lang.Object GetSynchronousResult(Context context, Java.Lang.Object input) =>
                Android.App.Permissions.IsGranted(input.ToString()) ? new Java.Lang.Boolean(true) : null;
        }

        /// <summary>Asks the camera app to take a picture into the given uri; the result says whether it did.</summary>
        public class TakePicture : ActivityResultContract
        {
            public override Intent CreateIntent(Context context, Java.Lang.Object input) =>
                new Intent(Android.Provider.MediaStore.ActionImageCapture).PutExtra(Android.Provider.MediaStore.ExtraOutput, (Android.Net.Uri)input);

            public override Java.Lang.Object ParseResult(int resultCode, Intent intent) => new Java.Lang.Boolean(resultCode == (int)Android.App.Result.Ok);
        }
    }
}

namespace AndroidX.Lifecycle
{
    public abstract class Lifecycle : Java.Lang.Object
    {
        public enum State { Destroyed, Initialized, Created, Started, Resumed }
    }
}
