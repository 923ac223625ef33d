// Stand-in for android.content.res and android.content.pm of Mono.Android. Resource values come from
// the Android resource XML files that the app and its libraries copy to res/NAME/ beside them; an id is
// mapped to its type and name through the constants of the loaded `Resource` classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android
{
    /// <summary>The framework's own resource ids that the app names.</summary>
    public static class Resource
    {
        /// <summary>
        /// ResourceTable builds its maps once, under a lock, on first use. Ids map to (type, name)
        /// through the int constants of every top-level Resource class, and (type, name) maps to a
        /// value element or a file through the folders under res. Resources reads values, arrays,
        /// plurals and dimensions through these maps, and JavaFormat fills the arguments into
        /// formatted strings.
        /// </summary>
        public static class String
        {
            public const int Ok = 0x0104000a;
            public const int Cancel = 0x01040000;
            public const int Yes = 0x01040013;
            public const int No = 0x01040009;
        }

        public static class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int Background = 0x01020000;
            public const int Icon = 0x01020006;
            public const int Copy = 0x01020021;
            public const int Cut = 0x01020020;
            public const int Paste = 0x01020022;
            public const int PasteAsPlainText = 0x01020031;
            public const int Undo = 0x01020032;
            public const int Redo = 0x01020033;
        }

        public static class Layout
        {
        }

        public static class Attribute
        {
        }
    }
}

namespace Android.Content.Res
{
    public class ResourcesNotFoundException : Java.Lang.RuntimeException
    {
        public ResourcesNotFoundException(string message) : base(message) { }
    }

    /// <summary>The merged resource table: ids from the Resource classes, values from the XML files.</summary>
    public static class ResourceTable
    {
        private static readonly object gate = new object();
        private static Dictionary<int, (string Type, string Name)> names;
        private static Dictionary<(string Type, string Name), int> ids;
        private static Dictionary<(string Type, string Name), XElement> values;
        private static Dictionary<(string Type, string Name), string> files;

        private static readonly Dictionary<string, string> framework = new Dictionary<string, string>
        {
            ["Ok"] = "OK", ["Cancel"] = "Cancel", ["Yes"] = "Yes", ["No"] = "No",
        };

        private static string TypeName(Type nested)
        {
            var n = nested.Name;
            return n switch
            {
                "Attribute" => "attr",
                "Boolean" => "bool",
                "Dimension" => "dimen",
                "Styleable" => "styleable",
                _ => char.ToLowerInvariant(n[0]) + n.Substring(1),
            };
        }

        private static void Load()
        {
            lock (gate)
            {
                if (names != null)
                {
                    return;
                }
                var n = new Dictionary<int, (string, string)>();
                var i = new Dictionary<(string, string), int>();
                var resourceClasses = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => t.Name == "Resource" && t.DeclaringType == null);
                foreach (var resource in resourceClasses)
                {
                    foreach (var nested in resource.GetNestedTypes().Where(t => t.Name != "Styleable"))
                    {
                        var type = TypeName(nested);
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            n.TryAdd(id, (type, field.Name));
                            i.TryAdd((type, field.Name), id);
                        }
                    }
                }
                var v = new Dictionary<(string, string), XElement>();
                var f = new Dictionary<(string, string), string>();
                var root = Path.Combine(AppContext.BaseDirectory, "res");
                if (Directory.Exists(root))
                {
                    foreach (var dir in Directory.GetDirectories(root).SelectMany(Directory.GetDirectories))
                    {
                        var folder = Path.GetFileName(dir);
                        if (folder.StartsWith("values"))
                        {
                            // Only the unqualified values folder is read, so folders such as
                            // values-fr and values-night are skipped, unlike Android, which picks
                            // them by configuration.
                            if (folder != "values")
                            {
                                continue;
                            }
                            foreach (var file in Directory.GetFiles(dir, "*.xml"))
                            {
                                foreach (var e in XElement.Load(file).Elements())
                                {
                                    var type = e.Name.LocalName switch
                                    {
                                        "string-array" or "integer-array" or "array" => "array",
                                        "item" => (string)e.Attribute("type"),
                                        var other => other,
                                    };
                                    var name = (string)e.Attribute("name");
                                    v[(type, type == "style" ? name.Replace('.', '_') : name)] = e;
                                }
                            }
                        }
                        else
                        {
                            var type = folder.Split('-')[0];
                            foreach (var file in Directory.GetFiles(dir))
                            {
                                f[(type, Path.GetFileNameWithoutExtension(file))] = file;
                            }
                        }
                    }
                }
                values = v;
                files = f;
                ids = i;
                names = n;
            }
        }

        public static (string Type, string Name) NameOf(int id)
        {
            Load();
            if (names.TryGetValue(id, out var r))
            {
                return r;
            }
            throw new ResourcesNotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public static int IdOf(string type, string name)
        {
            Load();
            return ids.TryGetValue((type, name), out var id) ? id : 0;
        }

        internal static XElement Element(string type, string name)
        {
            Load();
            return values.TryGetValue((type, name), out var e) ? e : null;
        }

        /// <summary>The text of a value resource, with references (@string/x) followed.</summary>
        public static string GetValue(string type, string name)
        {
            var e = Element(type, name);
            if (e == null)
            {
                return type == "string" && framework.TryGetValue(name, out var fw) ? fw : null;
            }
            return Resolve(e.Value);
        }

        internal static string Resolve(string text)
        {
            if (text != null && text.StartsWith("@") && text.Contains('/'))
            {
                var slash = text.IndexOf('/');
                return GetValue(text.Substring(1, slash - 1).Replace("android:", ""), text.Substring(slash + 1));
            }
            return text?.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        /// <summary>
        /// The value of a theme attribute (such as colorPrimary) in a style or its parents, or null.
        /// </summary>
        public static string ThemeAttribute(int themeResId, string attribute)
        {
            if (themeResId == 0)
            {
                return null;
            }
            var style = Element("style", NameOf(themeResId).Name);
            while (style != null)
            {
                var item = style.Elements("item").FirstOrDefault(i => string.Equals(((string)i.Attribute("name")).Split(':').Last(), attribute, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    return Resolve(item.Value);
                }
                var name = (string)style.Attribute("name");
                var parent = (string)style.Attribute("parent") ?? (name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : null);
                style = parent == null ? null : Element("style", parent.Replace("@style/", "").Replace('.', '_'));
            }
            return null;
        }

        /// <summary>The XML file of a layout, menu, xml or other file resource, or null.</summary>
        public static string FileOf(int id)
        {
            var (type, name) = NameOf(id);
            return files.TryGetValue((type, name), out var file) ? file : null;
        }
    }

    public class Resources : Java.Lang.Object
    {
        public static readonly Resources System = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id)
        {
            var (type, name) = ResourceTable.NameOf(id);
            return ResourceTable.GetValue(type, name) ?? throw new ResourcesNotFoundException("String resource ID #0x" + id.ToString("x") + " (" + name + ")");
        }

        public string GetString(int id, params Java.Lang.Object[] args) => Java.Lang.JavaFormat.Format(GetString(id), args);

        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] args)
        {
            var (_, name) = ResourceTable.NameOf(id);
            var e = ResourceTable.Element("plurals", name);
            // Quantity 1 picks one and any other quantity picks other (or the last item), unlike
            // Android, which applies the locale's plural rules, including zero, two, few and many.
            var item = e.Elements("item").FirstOrDefault(x => (string)x.Attribute("quantity") == (quantity == 1 ? "one" : "other")) ?? e.Elements("item").Last();
            return Java.Lang.JavaFormat.Format(ResourceTable.Resolve(item.Value), args);
        }

        public string[] GetStringArray(int id)
        {
            var (_, name) = ResourceTable.NameOf(id);
            return ResourceTable.Element("array", name)?.Elements("item").Select(x => ResourceTable.Resolve(x.Value)).ToArray() ?? Array.Empty<string>();
        }

        public int[] GetIntArray(int id) => GetStringArray(id).Select(int.Parse).ToArray();

        /// <summary>
        /// defPackage is ignored and name must be bare here, unlike Android, which also accepts
        /// package:type/name.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.IdOf(defType, name);


        /// <summary>
        /// The id is not checked here, unlike Android, which throws NotFoundException for an
        /// unknown one.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable(id);

        public Android.Graphics.Color GetColor(int id, Theme theme)
        {
            var (_, name) = ResourceTable.NameOf(id);
            return Android.Graphics.Color.ParseColor(ResourceTable.GetValue("color", name));
        }

        public ColorStateList GetColorStateList(int id, Theme theme) => ColorStateList.ValueOf(GetColor(id, theme));

        public float GetDimension(int id)
        {
            var (_, name) = ResourceTable.NameOf(id);
            var text = ResourceTable.GetValue("dimen", name);
            var number = float.Parse(new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray()), global::System.Globalization.CultureInfo.InvariantCulture);
            // Every unit but px is multiplied by Density here, unlike Android, where sp uses the
            // scaled density and pt, in and mm have their own factors.
            return text.EndsWith("px") ? number : number * DisplayMetrics.Density;
        }

        /// <summary>
        /// Math.Round rounds half to even and lets a small value drop to 0, unlike Android, which
        /// adds 0.5 and gives at least 1 for a positive value: 2.5 gives 2 here and 3 there, and
        /// 0.3 gives 0 here and 1 there.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        public int GetInteger(int id)
        {
            var (_, name) = ResourceTable.NameOf(id);
            return int.Parse(ResourceTable.GetValue("integer", name));
        }

        public bool GetBoolean(int id)
        {
            var (_, name) = ResourceTable.NameOf(id);
            return ResourceTable.GetValue("bool", name) == "true";
        }

        /// <summary>A raw or drawable resource file as a stream.</summary>
        public Stream OpenRawResource(int id)
        {
            var file = ResourceTable.FileOf(id);
            return file == null ? throw new ResourcesNotFoundException("Raw resource ID #0x" + id.ToString("x")) : File.OpenRead(file);
        }

        public class Theme : Java.Lang.Object
        {
            internal static readonly Theme Instance = new Theme();

            /// <summary>The style resources applied over the app's theme, in order.</summary>
            public List<int> AppliedStyles { get; } = new List<int>();

            /// <summary>
            /// The style's attributes are not read and force is ignored; the id is only recorded.
            /// </summary>
            public void ApplyStyle(int resId, bool force) => AppliedStyles.Add(resId);
        }
    }
}

namespace Java.Lang
{
    /// <summary>Java's String.format for the patterns that resource strings use (%s, %d, %1$s, %%).</summary>
    public static class JavaFormat
    {
        public static string Format(string format, params object[] args)
        {
            var result = new global::System.Text.StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] != '%' || i + 1 >= format.Length)
                {
                    result.Append(format[i]);
                    continue;
                }
                int j = i + 1;
                if (format[j] == '%')
                {
                    result.Append('%');
                    i = j;
                    continue;
                }
                int index = -1;
                int start = j;
                while (j < format.Length && char.IsDigit(format[j])) j++;
                if (j < format.Length && format[j] == '$' && j > start)
                {
                    index = int.Parse(format.Substring(start, j - start)) - 1;
                    j++;
                }
                else
                {
                    j = start;
                }
                while (j < format.Length && !char.IsLetter(format[j])) j++;
                var arg = args[index >= 0 ? index : next++];
                result.Append(global::System.Convert.ToString(arg, global::System.Globalization.CultureInfo.CurrentCulture));
                i = j;
            }
            return result.ToString();
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        Density = 4096, LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, Receivers = 2, MetaData = 128 }

    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();

        public string PackageName => Host.PackageName;

        public string LoadLabel(PackageManager pm) => Host.Label;

        public Android.Graphics.Drawables.Drawable LoadIcon(PackageManager pm) => new Android.Graphics.Drawables.Drawable(0);
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public string Name { get; internal set; }
    }

    [Flags]
    public enum PackageInfoFlagsQuery { MatchDefaultOnly = 0x10000 }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// The intent actions that some app on the device handles (a browser, a mail app, the share
        /// sheet, the system settings); the device can change the set.
        /// </summary>
        public static readonly HashSet<string> HandledActions = new HashSet<string>
        {
            Intent.ActionView, Intent.ActionSend, Intent.ActionSendto, Intent.ActionSendMultiple, Intent.ActionChooser,
            Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations,
            Intent.ActionGetContent, Intent.ActionOpenDocument, Intent.ActionCreateDocument, Intent.ActionPick,
            Android.Provider.MediaStore.ActionImageCapture, Android.Provider.MediaStore.ActionVideoCapture,
            AndroidX.Activity.Result.Contract.ActivityResultContracts.ActionRequestPermissions,
        };

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { PackageName = packageName, VersionName = Host.VersionName, LongVersionCode = 1 };
        }

        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlagsQuery flags) =>
            intent.Component != null || (intent.Action != null && HandledActions.Contains(intent.Action)) ? new ResolveInfo { Name = intent.Action } : null;

        /// <summary>The other apps installed on the device (by package name, a line each in DataDirectory/apps.txt).</summary>
        public static string InstalledAppsFile => System.IO.Path.Combine(Host.DataDirectory, "apps.txt");

        /// <summary>The receivers of other apps for a broadcast: an installed app that the broadcast names takes it.</summary>
        public IList<ResolveInfo> QueryBroadcastReceivers(Intent intent, PackageInfoFlags flags) =>
            intent.Package != null && System.IO.File.Exists(InstalledAppsFile) && System.IO.File.ReadAllLines(InstalledAppsFile).Contains(intent.Package)
                ? new List<ResolveInfo> { new ResolveInfo { Name = intent.Package } } : new List<ResolveInfo>();

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlagsQuery flags)
        {
            var r = ResolveActivity(intent, flags);
            return r == null ? new List<ResolveInfo>() : new List<ResolveInfo> { r };
        }

        /// <summary>
        /// Always null in this stub; Android gives the installing app's package name when there is
        /// one.
        /// </summary>
        public string GetInstallerPackageName(string packageName) => null;

        /// <summary>The device's system features (none: no Chromebook, no extras); the device can add some.</summary>
        public static readonly HashSet<string> SystemFeatures = new HashSet<string>();

        public bool HasSystemFeature(string featureName)
        {
            lock (SystemFeatures)
            {
                return SystemFeatures.Contains(featureName);
            }
        }


        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Android.Graphics.Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}
