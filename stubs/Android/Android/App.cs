// Stand-in for android.app of Mono.Android: the application, activities and their stack (started,
// paused, stopped, finished as on a device), dialogs, toasts and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessMediaLocation = "android.permission.ACCESS_MEDIA_LOCATION";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public string Name { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataMimeTypes { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2, StateAlwaysHidden = 3 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000, OneShot = 0x40000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    /// <summary>
    /// Which runtime permissions the user granted when the app asked; they are kept in the device's data
    /// folder (permissions.txt), so they stay granted after the app restarts.
    /// </summary>
    public static class Permissions
    {
        /// <summary>How often the user denied each permission when asked.</summary>
        internal static readonly Dictionary<string, int> Denials = new Dictionary<string, int>();

        private static string FilePath => System.IO.Path.Combine(Host.DataDirectory, "permissions.txt");

        private static string[] Granted => System.IO.File.Exists(FilePath) ? System.IO.File.ReadAllLines(FilePath) : Array.Empty<string>();

        public static bool IsGranted(string permission)
        {
            lock (Denials)
            {
                return Granted.Contains(permission);
            }
        }

        internal static void Grant(IEnumerable<string> permissions)
        {
            lock (Denials)
            {
                System.IO.File.WriteAllLines(FilePath, Granted.Union(permissions));
            }
        }
    }

    public class Application : ContextWrapper
    {
        private static Application current;
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { current = this; }
        /// <summary>
        /// This stub ignores both arguments and only runs the default constructor; Mono.Android
        /// binds the instance to the given Java object.
        /// </summary>
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this() { }

        /// <summary>The application's context (the running Application, or a bare context before it exists).</summary>
        public static Context Context => (Context)current ?? Fallback;

        private static readonly Context Fallback = new Context();

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        public virtual void OnTrimMemory(TrimMemory level) { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);


        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            if (current != null)
            {
                foreach (var c in current.callbacks.ToArray())
                {
                    call(c);
                }
            }
        }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Android.Views.ContextThemeWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        internal int resultCode = (int)Result.Canceled;
        internal Intent resultData;
        internal Action<int, Intent> resultCallback;
        private View contentView;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; private set; }
        internal bool IsResumed { get; set; }
        internal bool IsStarted { get; private set; }
        public virtual string Title { get; set; }
        public Activity Parent => null;
        public Window Window { get; } = new Window();

        /// <summary>The root of the activity's views (what SetContentView gave it).</summary>
        public View ContentView => contentView;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRestart() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();

        /// <summary>The view becomes the activity's content, inside the window's content frame.</summary>
        public virtual void SetContentView(View view)
        {
            var content = new Android.Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
            content.AddView(view);
            contentView = content;
        }

        /// <summary>Inflates the layout resource into the window's content frame.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            var content = new Android.Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
            LayoutInflater.From(this).Inflate(layoutResID, content, true);
            contentView = content;
        }

        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        /// <summary>Destroys the activity and makes a new one in its place from the same intent.</summary>
        public virtual void Recreate() => ActivityStack.Recreate(this);

        /// <summary>Whether to explain before asking again: after the user denied a permission once (a second denial means "don't ask again").</summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            lock (Permissions.Denials)
            {
                return !Permissions.IsGranted(permission) && Permissions.Denials.GetValueOrDefault(permission) == 1;
            }
        }

        /// <summary>
        /// This stub's body is empty and applies no transition; Android replaces the animations of
        /// the activity change with the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>Sends the app's task to the background (as Home does); the activities stop.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            // This stub ignores nonRoot and always returns true. On Android, when nonRoot is false
            // and this activity is not the root of its task, the task is not moved and false is
            // returned.
            ActivityStack.MoveTaskToBack();
            return true;
        }

        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) =>
            new AndroidX.Activity.Result.ActivityResultLauncher(() => this, contract, callback);

        /// <summary>The view that has the focus, or null.</summary>
        public View CurrentFocus => Focused(contentView);

        private static View Focused(View v)
        {
            if (v == null || v.IsFocused)
            {
                return v;
            }
            return v is ViewGroup g ? g.Children.Select(Focused).FirstOrDefault(f => f != null) : null;
        }

        public virtual View FindViewById(int id) => contentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                ActivityStack.Finish(this);
            }
        }

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = (int)resultCode;
            resultData = data;
        }

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.Start(this, intent, requestCode);

        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void StartActivity(Type activityType) => StartActivity(new Intent(this, activityType));

        // Lifecycle steps the activity stack drives; each calls the callbacks as Android does.
        internal void PerformCreate(Bundle state)
        {
            OnCreate(state);
            Application.Dispatch(c => c.OnActivityCreated(this, state));
        }

        internal void PerformStart()
        {
            IsStarted = true;
            OnStart();
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            OnResume();
            IsResumed = true;
            Application.Dispatch(c => c.OnActivityResumed(this));
            OnWindowFocusChanged(true);
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnWindowFocusChanged(false);
            OnPause();
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            // Only a started activity stops: once (below another, or in the background), and not at all when it finished in OnCreate.
            if (!IsStarted)
            {
                return;
            }
            IsStarted = false;
            var state = new Bundle();
            OnSaveInstanceState(state);
            Application.Dispatch(c => c.OnActivitySaveInstanceState(this, state));
            OnStop();
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        internal void PerformRestart() => OnRestart();

        internal void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
    }

    /// <summary>
    /// The activities of the app's task, bottom first. Starting one creates, starts and resumes it
    /// after the one below pauses and stops; finishing one destroys it and brings back the one below.
    /// </summary>
    public static class ActivityStack
    {
        public static readonly List<Activity> Activities = new List<Activity>();

        public static Activity Top { get { lock (Activities) { return Activities.LastOrDefault(); } } }

        /// <summary>Raised after the stack changed (an activity started or finished).</summary>
        public static event Action Changed;

        /// <summary>Broadcast intents sent by the app, and where they went.</summary>
        public static readonly List<Intent> Broadcasts = new List<Intent>();

        internal static void Start(Context from, Intent intent, int requestCode) => Start(from, intent, requestCode, null);

        /// <summary>Starts the activity an intent names; onResult, when given, takes its result when it finishes.</summary>
        internal static void Start(Context from, Intent intent, int requestCode, Action<int, Intent> onResult)
        {
            var type = intent.Component?.Type;
            if (type == null)
            {
                if (from.PackageManager.ResolveActivity(intent, 0) == null)
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                }
                if (onResult == null && requestCode >= 0 && from is Activity caller)
                {
                    onResult = (code, data) => caller.PerformActivityResult(requestCode, code, data);
                }
                // Here a request for a result never reaches another app: it waits in
                // PendingRequests until it is answered through PendingRequest. Android would start
                // the other app's activity instead.
                if (onResult != null)
                {
                    PendingRequests.Add(new PendingRequest(intent, onResult));
                    return;
                }
                // Android would start the other app's activity that resolved the intent; this stub
                // only records the intent in Host.ExternalIntents, raises a host message and sends
                // the app's task to the back.
                lock (Host.ExternalIntents)
                {
                    Host.ExternalIntents.Add(intent);
                }
                Host.Raise("intent: " + intent);
                // The other app comes to the front; back (or that app's answer) returns to this one.
                MoveTaskToBack();
                return;
            }
            new Handler(Looper.MainLooper).Post(() => Launch(from as Activity, intent, type, requestCode, onResult));
        }

        /// <summary>
        /// Another app (the launcher, a share sheet, a browser) starts an intent: one that names a class
        /// goes to the app's activity of that name, another to the app's exported activity whose intent
        /// filter takes it (in a new task), else to another app.
        /// </summary>
        public static void StartFromOutside(Intent intent)
        {
            bool Takes(IntentFilterAttribute f) => f.Actions.Contains(intent.Action)
                && intent.Categories.Append(Intent.CategoryDefault).All(c => f.Categories?.Contains(c) == true)
                && (f.DataMimeTypes == null ? intent.Type == null : f.DataMimeTypes.Any(m => m == "*/*" || m == intent.Type || (m.EndsWith("/*") && intent.Type?.StartsWith(m.TrimEnd('*')) == true)))
                && (f.DataScheme == null && f.DataSchemes == null ? intent.Data == null : (f.DataSchemes ?? new[] { f.DataScheme }).Contains(intent.Data?.Scheme)
                    && (f.DataHost == null || intent.Data.Host == f.DataHost) && intent.Data.Path.StartsWith(f.DataPathPrefix ?? string.Empty));
            var type = BroadcastReceiver.AppTypes(typeof(Activity)).FirstOrDefault(t => intent.Component != null
                ? (t.GetCustomAttributes(typeof(ActivityAttribute), false).FirstOrDefault() is ActivityAttribute a && a.Name != null ? a.Name : t.FullName) == intent.Component.ClassName
                : (t.GetCustomAttributes(typeof(ActivityAttribute), false).FirstOrDefault() as ActivityAttribute)?.Exported == true && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(Takes));
            if (type != null)
            {
                intent.Component = new ComponentName(Application.Context, type);
            }
            Start(Application.Context, intent.AddFlags(ActivityFlags.NewTask), -1);
        }

        private static void Launch(Activity from, Intent intent, Type type, int requestCode, Action<int, Intent> onResult)
        {
            var below = Top;
            if (intent.Flags.HasFlag(ActivityFlags.NewTask) && InBackground)
            {
                // A new task's activity comes to the front, and the task with it.
                InBackground = false;
            }
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop) || intent.Flags.HasFlag(ActivityFlags.SingleTop))
            {
                Activity existing;
                lock (Activities)
                {
                    existing = Activities.LastOrDefault(a => a.GetType() == type);
                }
                if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || existing == below))
                {
                    List<Activity> above;
                    lock (Activities)
                    {
                        int at = Activities.IndexOf(existing) + 1;
                        above = Activities.GetRange(at, Activities.Count - at);
                        Activities.RemoveRange(at, above.Count);
                    }
                    // The activities above are finished at once with their lifecycle, the top one first.
                    foreach (var a in Enumerable.Reverse(above))
                    {
                        a.IsFinishing = true;
                        if (a.IsResumed)
                        {
                            a.PerformPause();
                        }
                        a.PerformStop();
                        a.PerformDestroy();
                    }
                    if (above.Count > 0)
                    {
                        existing.PerformRestart();
                        existing.PerformStart();
                    }
                    existing.Intent = intent;
                    existing.PerformNewIntent(intent);
                    if (!existing.IsResumed)
                    {
                        existing.PerformResume();
                    }
                    Changed?.Invoke();
                    return;
                }
            }
            // This stub clears the task whenever ClearTask is set; Android honours ClearTask only
            // together with NewTask.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var a in Activities.ToArray())
                {
                    a.Finish();
                }
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.caller = from;
            activity.requestCode = requestCode;
            activity.resultCallback = onResult;
            if (below != null && below.IsResumed)
            {
                below.PerformPause();
            }
            lock (Activities)
            {
                Activities.Add(activity);
            }
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (below != null && !below.IsFinishing && Activities.Contains(below))
            {
                below.PerformStop();
            }
            Changed?.Invoke();
        }

        /// <summary>Whether the app's task is in the background (after MoveTaskToBack or Home).</summary>
        public static bool InBackground { get; private set; }

        /// <summary>The app's task goes to the background (back on the lock screen, or the user goes home): the top activity pauses and stops.</summary>
        public static void MoveTaskToBack()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                var top = Top;
                if (top != null && top.IsResumed)
                {
                    top.PerformPause();
                    top.PerformStop();
                }
                InBackground = true;
                Changed?.Invoke();
            });
        }

        /// <summary>The user brings the app's task back (from recents or the launcher): the top activity restarts.</summary>
        public static void BringToFront()
        {
            Looper.Run(() =>
            {
                var top = Top;
                if (InBackground && top != null)
                {
                    InBackground = false;
                    top.PerformRestart();
                    top.PerformStart();
                    top.PerformResume();
                    Changed?.Invoke();
                }
            });
        }

        internal static void Recreate(Activity activity)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                int index;
                lock (Activities)
                {
                    index = Activities.IndexOf(activity);
                }
                if (index < 0 || activity.IsFinishing)
                {
                    return;
                }
                bool wasResumed = activity.IsResumed;
                if (wasResumed)
                {
                    activity.PerformPause();
                }
                activity.PerformStop();
                activity.PerformDestroy();
                var fresh = (Activity)Activator.CreateInstance(activity.GetType());
                fresh.Intent = activity.Intent;
                fresh.caller = activity.caller;
                fresh.requestCode = activity.requestCode;
                fresh.resultCallback = activity.resultCallback;
                lock (Activities)
                {
                    Activities[index] = fresh;
                }
                // This stub creates the new instance with null state. Android passes it the Bundle
                // the old instance filled in onSaveInstanceState, but this stub's PerformStop
                // drops that Bundle.
                fresh.PerformCreate(null);
                fresh.PerformStart();
                if (wasResumed)
                {
                    fresh.PerformResume();
                }
                else
                {
                    fresh.PerformStop();
                }
                Changed?.Invoke();
            });
        }

        internal static void Finish(Activity activity)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                lock (Activities)
                {
                    if (!Activities.Contains(activity))
                    {
                        return;
                    }
                }
                bool wasTop = Top == activity;
                if (activity.IsResumed)
                {
                    activity.PerformPause();
                }
                lock (Activities)
                {
                    Activities.Remove(activity);
                }
                var below = Top;
                activity.resultCallback?.Invoke(activity.resultCode, activity.resultData);
                if (wasTop && below != null)
                {
                    if (activity.resultCallback == null && activity.requestCode >= 0 && activity.caller == below)
                    {
                        below.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
                    }
                    below.PerformRestart();
                    below.PerformStart();
                    below.PerformResume();
                }
                activity.PerformStop();
                activity.PerformDestroy();
                Changed?.Invoke();
            });
        }

        internal static void Broadcast(Context from, Intent intent)
        {
            lock (Broadcasts)
            {
                Broadcasts.Add(intent);
            }
            // One that another app's receiver takes is sent to that app.
            if (from.PackageManager.QueryBroadcastReceivers(intent, 0).Count > 0)
            {
                lock (Host.ExternalIntents)
                {
                    Host.ExternalIntents.Add(intent);
                }
            }
            Host.Raise("broadcast: " + intent);
            BroadcastReceiver.Deliver(intent);
        }
    }

    /// <summary>
    /// A request for a result that the app sent outside itself (a file picker, "create document", the
    /// camera, the share sheet, the permission dialog); it waits until the device answers it.
    /// </summary>
    public sealed class PendingRequest
    {
        private readonly Action<int, Intent> deliver;
        private bool answered;

        internal PendingRequest(Intent intent, Action<int, Intent> deliver)
        {
            Intent = intent;
            this.deliver = deliver;
        }

        public Intent Intent { get; }

        /// <summary>Whether the request asks for runtime permissions (answered with Grant).</summary>
        public bool IsPermissionRequest => Intent.Action == AndroidX.Activity.Result.Contract.ActivityResultContracts.ActionRequestPermissions;

        /// <summary>The permissions a permission request asks for.</summary>
        public string[] Permissions => Intent.GetStringArrayExtra(AndroidX.Activity.Result.Contract.ActivityResultContracts.ExtraPermissions) ?? Array.Empty<string>();

        private void Deliver(int resultCode, Intent data)
        {
            lock (PendingRequests.All)
            {
                if (answered)
                {
                    throw new InvalidOperationException("The request was answered already");
                }
                answered = true;
                PendingRequests.All.Remove(this);
            }
            new Handler(Looper.MainLooper).Post(() => deliver(resultCode, data));
        }

        /// <summary>The other app finished with a result for the app (a sign-in page's redirect).</summary>
        public void Return(Intent data) => Deliver((int)Result.Ok, data);

        /// <summary>The user backed out: the app gets Canceled and no data.</summary>
        public void Cancel() => Deliver((int)Result.Canceled, null);

        /// <summary>
        /// The user chose local files. A picker returns their uris (several as clip data), "create document"
        /// creates the file and returns its uri, and the camera copies the (first) file to where the app asked.
        /// </summary>
        public void Answer(params string[] paths)
        {
            var uris = paths.Select(p => Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(p)))).ToArray();
            switch (Intent.Action)
            {
                case Intent.ActionCreateDocument:
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(paths[0])));
                    System.IO.File.WriteAllBytes(paths[0], Array.Empty<byte>());
                    Deliver((int)Result.Ok, new Intent().SetData(uris[0]));
                    return;
                case Android.Provider.MediaStore.ActionImageCapture:
                case Android.Provider.MediaStore.ActionVideoCapture:
                    if (Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
                    {
                        var target = ContentResolver.LocalPath(output);
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                        System.IO.File.Copy(paths[0], target, true);
                        Deliver((int)Result.Ok, new Intent().SetData(output));
                        return;
                    }
                    Deliver((int)Result.Ok, new Intent().SetData(uris[0]));
                    return;
            }
            var data = new Intent().SetData(uris[0]);
            if (uris.Length > 1)
            {
                var clip = new ClipData(null, new[] { Intent.Type ?? "*/*" }, new ClipData.Item(uris[0]));
                foreach (var uri in uris.Skip(1))
                {
                    clip.AddItem(new ClipData.Item(uri));
                }
                data.ClipData = clip;
            }
            Deliver((int)Result.Ok, data);
        }

        /// <summary>Answers a permission request: grants (and remembers) or denies every permission asked for.</summary>
        public void Grant(bool granted)
        {
            var permissions = Permissions;
            if (granted)
            {
                Android.App.Permissions.Grant(permissions);
            }
            if (!granted)
            {
                lock (Android.App.Permissions.Denials)
                {
                    foreach (var p in permissions)
                    {
                        Android.App.Permissions.Denials[p] = Android.App.Permissions.Denials.GetValueOrDefault(p) + 1;
                    }
                }
            }
            var results = permissions.Select(p => (int)(Android.App.Permissions.IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied)).ToArray();
            Deliver((int)Result.Ok, new Intent()
                .PutExtra(AndroidX.Activity.Result.Contract.ActivityResultContracts.ExtraPermissions, permissions)
                .PutExtra(AndroidX.Activity.Result.Contract.ActivityResultContracts.ExtraPermissionGrantResults, results));
        }

        public override string ToString() => IsPermissionRequest ? "permission request: " + string.Join(", ", Permissions) : Intent.ToString();
    }

    /// <summary>The requests for results that wait for the device's answer, oldest first.</summary>
    public static class PendingRequests
    {
        internal static readonly List<PendingRequest> All = new List<PendingRequest>();

        public static IList<PendingRequest> Requests { get { lock (All) { return All.ToList(); } } }

        /// <summary>The newest request, or null.</summary>
        public static PendingRequest Latest { get { lock (All) { return All.LastOrDefault(); } } }

        internal static void Add(PendingRequest request)
        {
            lock (All)
            {
                All.Add(request);
            }
            Host.Raise("waiting for an answer: " + request);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        /// <summary>The dialogs on screen, oldest first.</summary>
        public static readonly List<Dialog> Showing = new List<Dialog>();

        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// This stub ignores themeResId; Android applies the theme to the dialog.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public string TitleText { get; private set; }
        public View ContentView { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public Window Window { get; } = new Window();

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public virtual void SetTitle(string title) => TitleText = title;
        public virtual void SetTitle(int titleId) => TitleText = Context.GetString(titleId);
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// This stub's body is empty: taps outside are not tracked, and PressBack cancels whenever
        /// Cancelable is set. Android records whether a touch outside the dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetContentView(View view) => ContentView = view;

        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        private bool created;

        public virtual void Show()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            if (!IsShowing)
            {
                IsShowing = true;
                lock (Showing)
                {
                    Showing.Add(this);
                }
                ShowEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                lock (Showing)
                {
                    Showing.Remove(this);
                }
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>What back or a tap outside does: cancels the dialog when it is cancelable.</summary>
        public void PressBack()
        {
            if (Cancelable)
            {
                Cancel();
            }
        }
    }
}

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { ThemeResId = themeResId; }

        /// <summary>The style resource of the theme (0 for the app's theme).</summary>
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid) => ThemeResId = resid;
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>The window's flags (Secure keeps it out of screenshots and the recents preview).</summary>
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
        public Android.Graphics.Color StatusBarColor { get; private set; }
    }

    [Flags]
    public enum WindowManagerFlags { NotTouchable = 16, Secure = 8192, DrawsSystemBarBackgrounds = unchecked((int)0x80000000), TranslucentStatus = 0x4000000 }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }

        /// <summary>
        /// This stub ignores the context and the duration. Show only adds the text to Host.Toasts
        /// and raises a host message, while Android displays the toast on screen for the chosen
        /// length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        public void Show()
        {
            lock (Host.Toasts)
            {
                Host.Toasts.Add(text);
            }
            Host.Raise("toast: " + text);
        }
    }
}
