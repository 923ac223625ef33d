// Stand-in for android.app of Mono.Android: the application, activities and their stack (started,
// paused, stopped, finished as on a device), dialogs, toasts and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
        public bool LargeHeap { get; set; }
        public bool Debuggable { get; set; }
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
        public string TaskAffinity { get; set; }
        public string ParentActivity { get; set; }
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
        public string DataHost { get; set; }
        public string DataPath { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public string[] DataMimeTypes { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Permission { get; set; }
    }

    public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000, OneShot = 0x40000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    /// <summary>Which runtime permissions the device has granted; the device console can grant more.</summary>
    public static class Permissions
    {
        public static readonly HashSet<string> Granted = new HashSet<string>();

        public static bool IsGranted(string permission)
        {
            lock (Granted)
            {
                return Granted.Contains(permission);
            }
        }
    }

    public class Application : ContextWrapper
    {
        private static Application current;
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { current = this; }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this() { }

        /// <summary>The application's context (the running Application, or a bare context before it exists).</summary>
        public static Context Context => (Context)current ?? Fallback;

        private static readonly Context Fallback = new Context();

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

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
        private View contentView;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        internal bool IsResumed { get; set; }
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

        public virtual void SetContentView(View view) => contentView = view;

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
            OnStart();
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            OnResume();
            IsResumed = true;
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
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

        internal static void Start(Context from, Intent intent, int requestCode)
        {
            var type = intent.Component?.Type;
            if (type == null)
            {
                if (from.PackageManager.ResolveActivity(intent, 0) == null)
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                }
                lock (Host.ExternalIntents)
                {
                    Host.ExternalIntents.Add(intent);
                }
                Host.Raise("intent: " + intent);
                return;
            }
            new Handler(Looper.MainLooper).Post(() => Launch(from as Activity, intent, type, requestCode));
        }

        private static void Launch(Activity from, Intent intent, Type type, int requestCode)
        {
            var below = Top;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop) || intent.Flags.HasFlag(ActivityFlags.SingleTop))
            {
                Activity existing;
                lock (Activities)
                {
                    existing = Activities.LastOrDefault(a => a.GetType() == type);
                }
                if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || existing == below))
                {
                    while (Top != existing)
                    {
                        var a = Top;
                        a.Finish();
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

        internal static void Finish(Activity activity)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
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
                if (wasTop && below != null)
                {
                    if (activity.requestCode >= 0 && activity.caller == below)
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
            Host.Raise("broadcast: " + intent);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        /// <summary>The dialogs on screen, oldest first.</summary>
        public static readonly List<Dialog> Showing = new List<Dialog>();

        public Dialog(Context context) { Context = context; }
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
        public void SetSoftInputMode(Android.App.SoftInput mode) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
        public void SetNavigationBarColor(Android.Graphics.Color color) { }
        public Android.Graphics.Color StatusBarColor { get; private set; }
    }

    [Flags]
    public enum WindowManagerFlags { Secure = 8192, DrawsSystemBarBackgrounds = unchecked((int)0x80000000), TranslucentStatus = 0x4000000 }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }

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
