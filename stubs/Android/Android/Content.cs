// Stand-in for android.content and android.net of Mono.Android: contexts, intents, shared preferences
// (persisted to a file in the device's data folder), the content resolver (file:// and file-provider
// content:// uris opened as local files) and Uri.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public enum TrimMemory { RunningModerate = 5, RunningLow = 10, RunningCritical = 15, UiHidden = 20, Background = 40, Moderate = 60, Complete = 80 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool GrantUriPermissions { get; set; }
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string JobSchedulerService = "jobscheduler";

        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";

        private static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        /// <summary>The system's own services, made when first asked for.</summary>
        private static object MakeService(string name) => name switch
        {
            NotificationService => new Android.App.NotificationManager(),
            AlarmService => new Android.App.AlarmManager(),
            JobSchedulerService => new Android.App.Job.JobScheduler(),
            LocationService => new Android.Locations.LocationManager(),
            ClipboardService => new ClipboardManager(),
            ConnectivityService => new Android.Net.ConnectivityManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null,
        };

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Host.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;
        public virtual Resources Resources => Resources.System;
        public virtual Resources.Theme Theme => Resources.Theme.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Java.IO.File FilesDir => Dir("files");
        public virtual Java.IO.File CacheDir => Dir("cache");
        public virtual Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external" : Path.Combine("external", type));

        private static Java.IO.File Dir(string name)
        {
            var path = Path.Combine(Host.DataDirectory, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] args) => Resources.GetString(resId, args);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual void StartActivity(Intent intent) => Android.App.ActivityStack.Start(this, intent, -1);

        public virtual void SendBroadcast(Intent intent) => Android.App.ActivityStack.Broadcast(this, intent);

        public virtual object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var s) && (s = MakeService(name)) != null)
                {
                    services[name] = s;
                }
                return s;
            }
        }

        /// <summary>Registers the stand-in object that GetSystemService hands out for a name.</summary>
        public static void RegisterSystemService(string name, object service)
        {
            lock (services)
            {
                services[name] = service;
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { ClassName = type.FullName; Type = type; PackageName = context.PackageName; }
        public ComponentName(Context context, Java.Lang.Class cls) : this(context, cls.Type) { }
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ExcludeFromRecents = 0x00800000,
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ClearTask = 0x8000,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
        IncludeStoppedPackages = 0x20,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

        private readonly Bundle extras = new Bundle();
        private readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = new ComponentName(context, type); }
        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            foreach (var kv in other.extras.values)
            {
                extras.Put(kv.Key, kv.Value);
            }
            categories.AddRange(other.categories);
            ClipData = other.ClipData;
            Package = other.Package;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public ICollection<string> Categories => categories;
        public ClipData ClipData { get; set; }
        public Bundle Extras => extras.values.Count == 0 ? null : extras;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri uri, string type) { Data = uri; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public string Package { get; set; }

        public Intent PutExtra(string name, string value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, double[] value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long[] value) { extras.Put(name, value); return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { extras.Put(name, new List<IParcelable>(value)); return this; }
        public Intent PutExtra(string name, long value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { extras.Put(name, value); return this; }
        public Intent PutExtras(Bundle bundle)
        {
            foreach (var kv in bundle.values)
            {
                extras.Put(kv.Key, kv.Value);
            }
            return this;
        }

        public bool HasExtra(string name) => extras.ContainsKey(name);
        public void RemoveExtra(string name) => extras.Remove(name);
        public string GetStringExtra(string name) => extras.GetString(name);
        public string[] GetStringArrayExtra(string name) => extras.GetStringArray(name);
        public int[] GetIntArrayExtra(string name) => extras.GetIntArray(name);
        public double[] GetDoubleArrayExtra(string name) => extras.Raw(name) as double[];
        public long[] GetLongArrayExtra(string name) => extras.GetLongArray(name);
        public System.Collections.IList GetParcelableArrayListExtra(string name) => extras.Raw(name) as System.Collections.IList;
        public string DataString => Data?.ToString();
        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetBoolean(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras.GetDouble(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => extras.GetParcelable(name);

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Component != null) parts.Add("cmp=" + Component.ClassName);
            foreach (var kv in extras.values)
            {
                parts.Add(kv.Key + "=" + (kv.Value is string[] a ? string.Join(",", a) : kv.Value));
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    /// <summary>Shared preferences kept in memory and written to DataDirectory/shared_prefs/NAME.json.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();

        private readonly string file;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Listeners are held by strong references here and stay alive until they are unregistered,
        /// unlike Android, which does not keep a strong reference to a registered listener.
        /// </summary>
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        internal static SharedPreferences Get(string name)
        {
            var file = Path.Combine(Host.DataDirectory, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(file, out var prefs))
                {
                    open[file] = prefs = new SharedPreferences(file);
                }
                return prefs;
            }
        }

        private SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (var kv in JsonNode.Parse(File.ReadAllText(file)).AsObject())
                {
                    var type = (string)kv.Value["type"];
                    var v = kv.Value["value"];
                    values[kv.Key] = type switch
                    {
                        "bool" => (bool)v,
                        "int" => (int)v,
                        "long" => (long)v,
                        "float" => (float)v,
                        "set" => v.AsArray().Select(x => (string)x).ToList(),
                        _ => (object)(string)v,
                    };
                }
            }
        }

        public IDictionary<string, object> All { get { lock (values) { return new Dictionary<string, object>(values); } } }

        public bool Contains(string key) { lock (values) { return values.ContainsKey(key); } }

        private T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v))
                {
                    return defValue;
                }
                if (v is T t)
                {
                    return t;
                }
                throw new InvalidCastException(key + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get<List<string>>(key, null) ?? defValues;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) { listeners.Add(listener); } }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) { listeners.Remove(listener); } }

        /// <summary>
        /// Android's apply() writes to disk in the background and commit() writes at once, but in
        /// this stub both write the whole file at once on the calling thread and then call the
        /// listeners on that same thread.
        /// </summary>
        private void Apply(Dictionary<string, object> changes, bool clear)
        {
            var changed = new List<string>();
            lock (values)
            {
                if (clear)
                {
                    changed.AddRange(values.Keys);
                    values.Clear();
                }
                foreach (var kv in changes)
                {
                    if (kv.Value == null)
                    {
                        values.Remove(kv.Key);
                    }
                    else
                    {
                        values[kv.Key] = kv.Value;
                    }
                    changed.Add(kv.Key);
                }
                var json = new JsonObject();
                foreach (var kv in values)
                {
                    var (type, node) = kv.Value switch
                    {
                        bool b => ("bool", (JsonNode)JsonValue.Create(b)),
                        int i => ("int", JsonValue.Create(i)),
                        long l => ("long", JsonValue.Create(l)),
                        float f => ("float", JsonValue.Create(f)),
                        List<string> set => ("set", new JsonArray(set.Select(x => (JsonNode)JsonValue.Create(x)).ToArray())),
                        _ => ("string", JsonValue.Create((string)kv.Value)),
                    };
                    json[kv.Key] = new JsonObject { ["type"] = type, ["value"] = node };
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] toCall;
            lock (listeners)
            {
                toCall = listeners.ToArray();
            }
            foreach (var key in changed.Distinct())
            {
                foreach (var l in toCall)
                {
                    l.OnSharedPreferenceChanged(this, key);
                }
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            private ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public void Apply() => prefs.Apply(changes, clear);
            /// <summary>
            /// Always returns true, unlike Android, where commit() returns false when the write
            /// fails; here a failed write throws an exception from Apply instead.
            /// </summary>
            public bool Commit() { Apply(); return true; }
        }
    }

    /// <summary>Clipped data: items of text, html or a uri.</summary>
    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> items = new List<Item>();

        public ClipData(Java.Lang.ICharSequence label, string[] mimeTypes, Item item)
        {
            Label = label?.ToString();
            MimeTypes = mimeTypes;
            items.Add(item);
        }

        public string Label { get; }
        public string[] MimeTypes { get; }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);

        public static ClipData NewPlainText(Java.Lang.ICharSequence label, Java.Lang.ICharSequence text) =>
            new ClipData(label, new[] { "text/plain" }, new Item(text));

        public static ClipData NewPlainText(string label, string text) => NewPlainText(new Java.Lang.String(label), new Java.Lang.String(text));

        public static ClipData NewHtmlText(Java.Lang.ICharSequence label, Java.Lang.ICharSequence text, string htmlText) =>
            new ClipData(label, new[] { "text/html" }, new Item(text, htmlText));

        public class Item : Java.Lang.Object
        {
            public Item(Java.Lang.ICharSequence text) { TextFormatted = text; }
            public Item(Java.Lang.ICharSequence text, string htmlText) { TextFormatted = text; HtmlText = htmlText; }
            public Item(Android.Net.Uri uri) { Uri = uri; }

            public Java.Lang.ICharSequence TextFormatted { get; }
            public string Text => TextFormatted?.ToString();
            public string HtmlText { get; }
            public Android.Net.Uri Uri { get; }

            /// <summary>The item as styled text: its text (with its spans), else its uri as text.</summary>
            public Java.Lang.ICharSequence CoerceToStyledTextFormatted(Context context) =>
                TextFormatted ?? (Uri != null ? new Java.Lang.String(Uri.ToString()) : new Java.Lang.String(string.Empty));
        }
    }

    /// <summary>The device's clipboard.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        private static ClipData primaryClip;

        internal ClipboardManager() { }

        public ClipData PrimaryClip
        {
            get => primaryClip;
            set => primaryClip = value;
        }

        public bool HasPrimaryClip => primaryClip != null;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri.Builder AppendId(Android.Net.Uri.Builder builder, long id) => builder.AppendPath(id.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => contentUri.BuildUpon().AppendPath(id.ToString(System.Globalization.CultureInfo.InvariantCulture)).Build();
    }

    /// <summary>
    /// Opens file:// uris and the app's file-provider content:// uris as local files. A content uri
    /// of another authority is a file the device handed to the app, kept under DataDirectory/content.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";

        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>The system's providers that hold no rows on the device (no contacts), with their columns.</summary>
        private static readonly Dictionary<string, string[]> emptyProviders = new Dictionary<string, string[]>
        {
            ["com.android.contacts"] = new[] { "_id", "display_name" },
        };

        internal static string LocalPath(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file" || uri.Scheme == null)
            {
                return uri.Path;
            }
            if (uri.Scheme == "content")
            {
                if (uri.Authority == Host.PackageName + ".fileProvider")
                {
                    return AndroidX.Core.Content.FileProvider.PathFor(uri);
                }
                if (uri.Authority == "media")
                {
                    return Path.Combine(Providers.Pictures, uri.LastPathSegment);
                }
                return Path.Combine(Host.DataDirectory, "content", uri.Authority, uri.Path.TrimStart('/'));
            }
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs) =>
            Query(uri, projection, selection, selectionArgs, null);

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var path = LocalPath(uri);
            if (!File.Exists(path))
            {
                return uri.Scheme != SchemeContent ? null : Providers.Query(uri, projection, selectionArgs)
                    ?? (emptyProviders.TryGetValue(uri.Authority, out var columns) ? new Android.Database.ListCursor(projection ?? columns, new List<Dictionary<string, object>>()) : null);
            }
            var row = new Dictionary<string, object>
            {
                [Android.Provider.MediaStore.MediaColumns.DisplayName] = Path.GetFileName(path),
                [Android.Provider.MediaStore.MediaColumns.Size] = new FileInfo(path).Length,
            };
            return new Android.Database.ListCursor(projection ?? row.Keys.ToArray(), new List<Dictionary<string, object>> { row });
        }

        public AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var path = LocalPath(uri);
            if (mode.Contains('w'))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (mode.Contains('t') || !File.Exists(path))
                {
                    File.WriteAllBytes(path, Array.Empty<byte>());
                }
            }
            else if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(uri.ToString());
            }
            return new AssetFileDescriptor(path);
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = LocalPath(uri);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(uri.ToString());
            }
            return new Java.IO.FileInputStream(path);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri) => OpenOutputStream(uri, "w");

        public Stream OpenOutputStream(Android.Net.Uri uri, string mode)
        {
            var path = LocalPath(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new FileStream(path, mode.Contains('a') ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
        private readonly string path;
        internal AssetFileDescriptor(string path) { this.path = path; }
        public Java.IO.FileDescriptor FileDescriptor => new Java.IO.FileDescriptor(path);
        public long Length => new FileInfo(path).Length;
        public Java.IO.FileInputStream CreateInputStream() => new Java.IO.FileInputStream(path);
        /// <summary>
        /// Does nothing, unlike Android's AssetFileDescriptor.close(), which closes the underlying
        /// file descriptor; streams from CreateInputStream must be closed on their own.
        /// </summary>
        public void Close() { }
    }

    public enum UiMode { NightMask = 0x30, NightNo = 0x10, NightYes = 0x20 }

    public enum HardKeyboardHidden { Undefined = 0, No = 1, Yes = 2 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>The screen's width in dp (the device's 1080 px at density 2).</summary>
        public int ScreenWidthDp { get; set; } = 540;

        /// <summary>Whether a hardware keyboard is hidden (the device has none).</summary>
        public HardKeyboardHidden HardKeyboardHidden { get; set; } = HardKeyboardHidden.Yes;

        public UiMode UiMode { get; set; } = UiMode.NightNo;
        public Java.Util.Locale Locale => Java.Util.Locale.Default;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo culture;
        private Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
    }
}

namespace Android.Net
{
    /// <summary>An Android uri: scheme, authority, path, query and fragment, kept as written.</summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
            var rest = text;
            var hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                Fragment = rest.Substring(hash + 1);
                rest = rest.Substring(0, hash);
            }
            var colon = rest.IndexOf(':');
            var slash = rest.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                Scheme = rest.Substring(0, colon);
                rest = rest.Substring(colon + 1);
            }
            if (Scheme != null && !rest.StartsWith("/"))
            {
                SchemeSpecificPart = System.Uri.UnescapeDataString(rest);
                return;
            }
            var question = rest.IndexOf('?');
            if (question >= 0)
            {
                Query = rest.Substring(question + 1);
                rest = rest.Substring(0, question);
            }
            if (rest.StartsWith("//"))
            {
                var end = rest.IndexOf('/', 2);
                Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                rest = end < 0 ? string.Empty : rest.Substring(end);
            }
            EncodedPath = rest;
            Path = System.Uri.UnescapeDataString(rest);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + System.Uri.EscapeDataString(ssp) + (fragment == null ? string.Empty : "#" + System.Uri.EscapeDataString(fragment)));

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => baseUri.BuildUpon().AppendEncodedPath(pathSegment).Build();

        public Builder BuildUpon() => new Builder(this);

        /// <summary>Builds a hierarchical uri from an existing one by adding path segments.</summary>
        public sealed class Builder : Java.Lang.Object
        {
            private readonly string scheme;
            private readonly string authority;
            private string path;
            private readonly string query;
            private readonly string fragment;

            internal Builder(Uri uri)
            {
                scheme = uri.Scheme;
                authority = uri.Authority;
                path = uri.EncodedPath ?? string.Empty;
                query = uri.Query;
                fragment = uri.Fragment;
            }

            public Builder AppendPath(string newSegment) => AppendEncodedPath(System.Uri.EscapeDataString(newSegment));

            public Builder AppendEncodedPath(string newSegment)
            {
                path = path.TrimEnd('/') + "/" + newSegment;
                return this;
            }

            public Uri Build() => new Uri((scheme != null ? scheme + ":" : string.Empty) + (authority != null ? "//" + authority : string.Empty)
                + path + (query != null ? "?" + query : string.Empty) + (fragment != null ? "#" + fragment : string.Empty));
        }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        public string Scheme { get; }
        public string Authority { get; }
        public string Host => Authority?.Split('@').Last().Split(':')[0];
        public string Path { get; }
        public string EncodedPath { get; }
        public string Query { get; }
        public string Fragment { get; }
        public string SchemeSpecificPart { get; }

        public IList<string> PathSegments => (Path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);

        public string LastPathSegment => PathSegments.LastOrDefault();

        public string GetQueryParameter(string key)
        {
            foreach (var pair in (Query ?? string.Empty).Split('&'))
            {
                var eq = pair.IndexOf('=');
                var name = eq < 0 ? pair : pair.Substring(0, eq);
                if (System.Uri.UnescapeDataString(name) == key)
                {
                    return eq < 0 ? string.Empty : System.Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            return null;
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Net
{
    /// <summary>The device's network: unmetered unless the device says otherwise.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        /// <summary>Whether the device's network is metered (mobile data); the device can set it.</summary>
        public static bool Metered { get; set; }

        public bool IsActiveNetworkMetered => Metered;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        double GetDouble(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows held in memory.</summary>
    public class ListCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<Dictionary<string, object>> rows;
        private int position = -1;

        public ListCursor(string[] columns, List<Dictionary<string, object>> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int Count => rows.Count;
        public bool MoveToFirst() { position = 0; return rows.Count > 0; }
        public bool MoveToNext() { position++; return position < rows.Count; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public int GetColumnIndexOrThrow(string columnName)
        {
            var i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
        }

        private object Value(int columnIndex) => rows[position].TryGetValue(columns[columnIndex], out var v) ? v : null;
        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0);
        public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0);
        public double GetDouble(int columnIndex) => Convert.ToDouble(Value(columnIndex) ?? 0);
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
        public const string ExtraVideoQuality = "android.intent.extra.videoQuality";
        public const string ExtraSizeLimit = "android.intent.extra.sizeLimit";
        public const string ExtraDurationLimit = "android.intent.extra.durationLimit";

        /// <summary>Asks for the original file, with its location metadata.</summary>
        public static Android.Net.Uri SetRequireOriginal(Android.Net.Uri uri) => Android.Net.Uri.Parse(uri + (uri.Query == null ? "?" : "&") + "requireOriginal=1");

        public static class MediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string Size = "_size";
        }

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }

        public static class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + (volumeName ?? "external") + "/file");
        }
    }

    /// <summary>The calendar provider's uris and columns.</summary>
    public static class CalendarContract
    {
        public static class Calendars
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/calendars");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string Name = "name";
                public const string AccountName = "account_name";
                public const string CalendarColor = "calendar_color";
            }
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");

            public static class InterfaceConsts
            {
                public const string Title = "title";
                public const string DisplayColor = "displayColor";
                public const string AllDay = "allDay";
            }
        }

        public static class Instances
        {
            public const string EventId = "event_id";
            public const string Begin = "begin";
            public const string DefaultSortOrder = "begin ASC";

            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/instances/when");
        }
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}

namespace Android.Speech
{
    /// <summary>Speech recognition: the device has no recognition service.</summary>
    public class SpeechRecognizer : Java.Lang.Object
    {
        public static bool IsRecognitionAvailable(Android.Content.Context context) => false;
    }
}
