// Stand-in for android.view.LayoutInflater of Mono.Android: builds the view tree from the app's layout
// resource XML (res/NAME/layout/*.xml): each element's class is made with its (Context, IAttributeSet)
// constructor, which reads the attributes it knows; <include>, <merge> and <fragment> work as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        /// <summary>Where fragments declared in a layout go (a fragment's children, or the activity's).</summary>
        internal AndroidX.Fragment.App.FragmentManager FragmentManager { get; set; }

        /// <summary>
        /// Each call makes a new inflater with no fragment manager. Android instead hands back the
        /// context's LAYOUT_INFLATER_SERVICE instance, so two inflaters got from one context are
        /// separate objects here.
        /// </summary>
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext) { FragmentManager = FragmentManager };

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = ResourceTable.FileOf(resource) ?? throw new ResourcesNotFoundException("Resource ID #0x" + resource.ToString("x") + " has no layout file");
            return Inflate(XElement.Load(file, LoadOptions.SetLineInfo), root, attachToRoot);
        }

        private View Inflate(XElement element, ViewGroup root, bool attachToRoot)
        {
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                InflateChildren(element, root);
                return root;
            }
            var view = CreateView(element);
            ViewGroup.LayoutParams layoutParams = null;
            if (root != null)
            {
                layoutParams = root.GenerateLayoutParams(new XmlAttributeSet(element));
                if (!attachToRoot)
                {
                    view.LayoutParameters = layoutParams;
                }
            }
            InflateChildren(element, view);
            if (root != null && attachToRoot)
            {
                root.AddView(view, layoutParams);
                return root;
            }
            return view;
        }

        private void InflateChildren(XElement element, View parent)
        {
            foreach (var child in element.Elements())
            {
                var group = parent as ViewGroup ?? throw new InflateException(Where(child) + "<" + child.Name.LocalName + "> inside a view that holds no children");
                switch (child.Name.LocalName)
                {
                    case "requestFocus":
                        parent.RequestFocus();
                        break;
                    case "include":
                        Include(child, group);
                        break;
                    case "merge":
                        throw new InflateException(Where(child) + "<merge /> must be the root element");
                    case "fragment":
                        group.AddView(CreateFragmentView(child, group), group.GenerateLayoutParams(new XmlAttributeSet(child)));
                        break;
                    // A <tag> child is not known here and goes to CreateView as a class named tag.
                    // Android instead reads it into the parent view's keyed tags.
                    default:
                        var view = CreateView(child);
                        var layoutParams = group.GenerateLayoutParams(new XmlAttributeSet(child));
                        InflateChildren(child, view);
                        group.AddView(view, layoutParams);
                        break;
                }
            }
            // This also runs for a merge root and for a merge brought in by include, so that root
            // or include parent hears OnFinishInflate. Android inflates merge children without
            // finishing the parent they were merged into.
            parent.OnFinishInflate();
        }

        private void Include(XElement include, ViewGroup parent)
        {
            var layout = (string)include.Attribute("layout") ?? throw new InflateException(Where(include) + "You must specify a layout in the include tag: <include layout=\"@layout/layoutID\" />");
            var id = ResourceTable.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1));
            var file = id == 0 ? null : ResourceTable.FileOf(id);
            if (file == null)
            {
                throw new InflateException(Where(include) + "You must specify a valid layout reference. The layout ID " + layout + " is not valid.");
            }
            var element = XElement.Load(file, LoadOptions.SetLineInfo);
            if (element.Name.LocalName == "merge")
            {
                InflateChildren(element, parent);
                return;
            }
            var view = CreateView(element);
            var includeAttrs = new XmlAttributeSet(include);
            ViewGroup.LayoutParams layoutParams;
            try
            {
                layoutParams = includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_width") != null && includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_height") != null
                    ? parent.GenerateLayoutParams(includeAttrs)
                    : parent.GenerateLayoutParams(new XmlAttributeSet(element));
            }
            catch (Java.Lang.RuntimeException)
            {
                layoutParams = parent.GenerateLayoutParams(new XmlAttributeSet(element));
            }
            InflateChildren(element, view);
            var includeId = XmlAttributeSet.IdOf(includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "id"));
            if (includeId != View.NoId)
            {
                view.Id = includeId;
            }
            var visibility = includeAttrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "visibility");
            if (visibility != null)
            {
                view.Visibility = XmlAttributeSet.Visibility(visibility);
            }
            parent.AddView(view, layoutParams);
        }

        /// <summary>
        /// A &lt;fragment&gt; element: the fragment class is made, added to the fragment manager under the
        /// element's id and tag, and its view takes the element's place.
        /// </summary>
        private View CreateFragmentView(XElement element, ViewGroup parent)
        {
            var attrs = new XmlAttributeSet(element);
            var name = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "name") ?? (string)element.Attribute("class");
            var type = ViewClasses.Resolve(name, typeof(AndroidX.Fragment.App.Fragment)) ?? throw new InflateException(Where(element) + "Error inflating class fragment: class " + name + " not found");
            var manager = FragmentManager ?? (Context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager
                ?? throw new InflateException(Where(element) + "Error inflating class fragment: no fragment manager for " + name);
            var id = XmlAttributeSet.IdOf(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "id"));
            var tag = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "tag");
            var fragment = (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(type);
            var view = manager.AddFromLayout(fragment, id, parent.Id, tag, parent)
                ?? throw new InflateException(Where(element) + "Fragment " + name + " did not create a view.");
            if (id != View.NoId && view.Id == View.NoId)
            {
                view.Id = id;
            }
            return view;
        }

        private View CreateView(XElement element)
        {
            var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
            var type = ViewClasses.Resolve(name, typeof(View)) ?? throw new InflateException(Where(element) + "Error inflating class " + name + ": class not found");
            var attrs = new XmlAttributeSet(element);
            // Every view is made with this inflater's own context, and an android:theme attribute
            // on the element is not read. Android wraps the context in a ContextThemeWrapper for
            // that view and the children inflated inside it.
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                if (ctor != null)
                {
                    return (View)ctor.Invoke(new object[] { Context, attrs });
                }
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException(Where(element) + "Error inflating class " + name + ": " + e.InnerException?.Message);
            }
            throw new InflateException(Where(element) + "Error inflating class " + name + ": no (Context, IAttributeSet) constructor");
        }

        private static string Where(XElement element) =>
            "Binary XML file " + System.IO.Path.GetFileName(element.BaseUri) + " line #" + ((System.Xml.IXmlLineInfo)element).LineNumber + ": ";
    }

    /// <summary>The attributes of one layout element, with their namespaces.</summary>
    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";
        public const string AppNs = "http://schemas.android.com/apk/res-auto";

        private readonly XElement element;

        public XmlAttributeSet(XElement element) { this.element = element; }

        public int AttributeCount => element.Attributes().Count(a => !a.IsNamespaceDeclaration);

        public string GetAttributeValue(string ns, string name) => (string)element.Attribute(XName.Get(name, ns ?? string.Empty));

        /// <summary>The id that "@+id/name", "@id/name" or "@android:id/name" stands for (NoId for none).</summary>
        public static int IdOf(string value)
        {
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@"))
            {
                return View.NoId;
            }
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:"))
            {
                // The framework's own ids, not an app id of the same name.
                var field = typeof(Android.Resource.Id).GetField(char.ToUpperInvariant(name[0]) + name.Substring(1));
                return field == null ? View.NoId : (int)field.GetValue(null);
            }
            var id = ResourceTable.IdOf("id", name);
            return id == 0 ? View.NoId : id;
        }

        public static ViewStates Visibility(string value) => value switch
        {
            "invisible" => ViewStates.Invisible,
            "gone" => ViewStates.Gone,
            _ => ViewStates.Visible,
        };

        /// <summary>A dimension in pixels: match_parent, wrap_content, Ndp, Nsp, Npx or @dimen/name.</summary>
        public static int Dimension(string value)
        {
            switch (value)
            {
                case null:
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
            }
            if (value.StartsWith("@"))
            {
                var id = ResourceTable.IdOf("dimen", value.Substring(value.IndexOf('/') + 1));
                return id == 0 ? 0 : Resources.System.GetDimensionPixelSize(id);
            }
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!float.TryParse(number, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
            {
                return 0;
            }
            var density = Resources.System.DisplayMetrics.Density;
            // Units other than px, sp, dp and dip, such as pt, in or mm, fall through as plain
            // pixels here, so "10mm" gives 10. Android's TypedValue scales those units by the
            // screen's dpi.
            return (int)Math.Round(value.EndsWith("px") ? n : value.EndsWith("sp") ? n * Resources.System.DisplayMetrics.ScaledDensity : value.EndsWith("dp") || value.EndsWith("dip") ? n * density : n);
        }

        /// <summary>A text attribute: a literal, or a @string resource.</summary>
        public static string Text(string value) => value != null && value.StartsWith("@") ? ResourceTable.Resolve(value) : value?.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");

        public static bool? Bool(string value) => value == null ? (bool?)null : value == "true";
    }

    /// <summary>Finds the class an element names: a framework view, a Java class name of a binding, or a [Register]ed class.</summary>
    internal static class ViewClasses
    {
        private static readonly Dictionary<(string, Type), Type> cache = new Dictionary<(string, Type), Type>();
        private static readonly string[] frameworkNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        public static Type Resolve(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (cache)
            {
                if (!cache.TryGetValue((name, baseType), out var type))
                {
                    type = Find(name, baseType);
                    cache[(name, baseType)] = type;
                }
                return type;
            }
        }

        private static IEnumerable<Type> AllTypes(Type baseType) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t));

        private static Type Find(string name, Type baseType)
        {
            var types = AllTypes(baseType).ToList();
            if (!name.Contains('.'))
            {
                foreach (var ns in frameworkNamespaces)
                {
                    var t = types.FirstOrDefault(x => x.FullName == ns + "." + name);
                    if (t != null)
                    {
                        return t;
                    }
                }
                return null;
            }
            var registered = types.FirstOrDefault(t => t.GetCustomAttributes<Android.Runtime.RegisterAttribute>(false).Any(r => r.Name.Replace('/', '.') == name));
            if (registered != null)
            {
                return registered;
            }
            var simple = name.Substring(name.LastIndexOf('.') + 1);
            var package = name.Substring(0, name.LastIndexOf('.')).ToLowerInvariant();
            var candidates = types.Where(t => t.Name == simple).ToList();
            var byPackage = candidates.FirstOrDefault(t => t.Namespace != null && (package == t.Namespace.ToLowerInvariant() || package.EndsWith("." + t.Namespace.ToLowerInvariant())));
            return byPackage ?? (candidates.Count == 1 ? candidates[0] : null);
        }
    }
}
