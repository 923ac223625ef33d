// Stand-in for AndroidX Preference: preference screens inflated from the app's XML resources (or built
// in code), values kept in the default shared preferences, rows in a RecyclerView that the device taps
// (a tap runs Preference.PerformClick as on Android), switches, lists with their choice dialog, and
// dialog preferences with their dialog fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Preference
{
    /// <summary>The framework ids of a preference row's parts.</summary>
    internal static class RowIds
    {
        public const int Icon = 0x01020006;
        public const int Summary = 0x01020010;
        public const int Title = 0x01020016;
        public const int WidgetFrame = 0x01020018;
    }

    public class Preference : Java.Lang.Object, IComparable<Preference>
    {
        private Java.Lang.ICharSequence title;
        private Java.Lang.ICharSequence summary;
        private bool visible = true;
        private bool enabled = true;
        private string defaultValue;

        public Preference(Context context) : this(context, null) { }

        public Preference(Context context, IAttributeSet attrs)
        {
            Context = context;
            if (attrs == null)
            {
                return;
            }
            // The fragment, order and layout attributes are not read here, unlike AndroidX, so
            // Fragment, Order and LayoutResource keep only the values set in code.
            Key = Attr(attrs, "key");
            if (Attr(attrs, "title") is string t)
            {
                title = new Java.Lang.String(XmlAttributeSet.Text(t));
            }
            if (Attr(attrs, "summary") is string s)
            {
                summary = new Java.Lang.String(XmlAttributeSet.Text(s));
            }
            enabled = XmlAttributeSet.Bool(Attr(attrs, "enabled")) ?? true;
            Selectable = XmlAttributeSet.Bool(Attr(attrs, "selectable")) ?? true;
            Persistent = XmlAttributeSet.Bool(Attr(attrs, "persistent")) ?? true;
            visible = XmlAttributeSet.Bool(Attr(attrs, "isPreferenceVisible")) ?? true;
            defaultValue = Attr(attrs, "defaultValue");
            if (Attr(attrs, "icon") is string icon && icon.StartsWith("@"))
            {
                Icon = new Android.Graphics.Drawables.Drawable(ResourceTable.IdOf("drawable", icon.Substring(icon.IndexOf('/') + 1)));
            }
            if (Attr(attrs, "widgetLayout") is string widget && widget.StartsWith("@"))
            {
                WidgetLayoutResource = ResourceTable.IdOf("layout", widget.Substring(widget.IndexOf('/') + 1));
            }
        }

        /// <summary>A preference attribute, in the app's namespace or Android's.</summary>
        internal static string Attr(IAttributeSet attrs, string name) =>
            attrs.GetAttributeValue(XmlAttributeSet.AppNs, name) ?? attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name);

        public Context Context { get; }
        public string Key { get; set; }
        public int Order { get; set; } = int.MaxValue;
        public bool Persistent { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public Android.Graphics.Drawables.Drawable Icon { get; set; }
        public int LayoutResource { get; set; }
        public int WidgetLayoutResource { get; set; }
        public Intent Intent { get; set; }
        public string Fragment { get; set; }
        public PreferenceGroup Parent { get; internal set; }
        public PreferenceManager PreferenceManager { get; private set; }
        public ISharedPreferences SharedPreferences => PreferenceManager?.SharedPreferences;

        public virtual Java.Lang.ICharSequence TitleFormatted
        {
            get => title;
            set
            {
                title = value;
                NotifyChanged();
            }
        }

        public string Title
        {
            get => TitleFormatted?.ToString();
            set => TitleFormatted = value == null ? null : new Java.Lang.String(value);
        }

        public virtual Java.Lang.ICharSequence SummaryFormatted
        {
            get => summary;
            set
            {
                summary = value;
                NotifyChanged();
            }
        }

        public string Summary
        {
            get => SummaryFormatted?.ToString();
            set => SummaryFormatted = value == null ? null : new Java.Lang.String(value);
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    NotifyChanged();
                }
            }
        }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    PreferenceManager?.HierarchyChanged();
                }
            }
        }

        public bool IsEnabled => enabled;
        public bool IsVisible => visible;
        /// <summary>
        /// A visible preference with no parent counts as shown here even with no preference
        /// manager; AndroidX returns false for a preference not attached to one.
        /// </summary>
        public bool IsShown => visible && (Parent == null || Parent.IsShown);

        public void SetTitle(int titleResId) => Title = Context.GetString(titleResId);
        public void SetSummary(int summaryResId) => Summary = Context.GetString(summaryResId);

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        /// <summary>The value is about to change: the change listeners may refuse it (Handled = false).</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null)
            {
                return true;
            }
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, args);
            return args.Handled;
        }

        /// <summary>A tap on the preference's row, as Android handles it.</summary>
        public void PerformClick()
        {
            if (!IsEnabled || !Selectable)
            {
                return;
            }
            OnClick();
            if (PreferenceClick != null)
            {
                var args = new PreferenceClickEventArgs(true, this);
                PreferenceClick(this, args);
                if (args.Handled)
                {
                    return;
                }
            }
            if (PreferenceManager?.TreeClick(this) == true)
            {
                return;
            }
            if (Intent != null)
            {
                Context.StartActivity(Intent);
            }
        }

        protected virtual void OnClick() { }

        /// <summary>The preference was put in a screen of a preference manager: it reads its stored value.</summary>
        internal void AttachTo(PreferenceManager manager)
        {
            // OnSetInitialValue runs on every attach here, even with no default value and nothing
            // stored, where AndroidX does not call it; so a ListPreference with neither gets its
            // Value set to null.
            PreferenceManager = manager;
            OnSetInitialValue(defaultValue == null ? null : new Java.Lang.String(defaultValue));
            OnAttached();
        }

        internal void Detach()
        {
            OnDetached();
            PreferenceManager = null;
        }

        public virtual void OnAttached() { }
        public virtual void OnDetached() { }

        protected virtual void OnSetInitialValue(Java.Lang.Object defaultValue) { }

        protected bool ShouldPersist => PreferenceManager != null && Persistent && !string.IsNullOrEmpty(Key);

        public bool PersistString(string value)
        {
            if (!ShouldPersist)
            {
                return false;
            }
            if (value == GetPersistedString(null))
            {
                return true;
            }
            SharedPreferences.Edit().PutString(Key, value).Apply();
            return true;
        }

        public string GetPersistedString(string defaultReturnValue) => ShouldPersist ? SharedPreferences.GetString(Key, defaultReturnValue) : defaultReturnValue;

        public bool PersistBoolean(bool value)
        {
            if (!ShouldPersist)
            {
                return false;
            }
            SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            return true;
        }

        public bool GetPersistedBoolean(bool defaultReturnValue) => ShouldPersist ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        public bool PersistInt(int value)
        {
            if (!ShouldPersist)
            {
                return false;
            }
            SharedPreferences.Edit().PutInt(Key, value).Apply();
            return true;
        }

        public int GetPersistedInt(int defaultReturnValue) => ShouldPersist ? SharedPreferences.GetInt(Key, defaultReturnValue) : defaultReturnValue;

        /// <summary>The row of the preference shows its new state.</summary>
        protected void NotifyChanged() => PreferenceManager?.Changed(this);

        /// <summary>
        /// Fills the row: title, summary, icon and enabled state, and a tap on the row clicks the
        /// preference.
        /// </summary>
        public virtual void OnBindViewHolder(PreferenceViewHolder holder)
        {
            var row = holder.ItemView;
            row.Click -= holder.RowClick;
            holder.RowClick = (s, e) => PerformClick();
            row.Click += holder.RowClick;
            row.Enabled = IsEnabled;
            if (holder.FindViewById(RowIds.Title) is TextView titleView)
            {
                titleView.TextFormatted = TitleFormatted ?? new Java.Lang.String(string.Empty);
                titleView.Visibility = TitleFormatted == null || TitleFormatted.Length() == 0 ? ViewStates.Gone : ViewStates.Visible;
            }
            if (holder.FindViewById(RowIds.Summary) is TextView summaryView)
            {
                var text = SummaryFormatted;
                summaryView.TextFormatted = text ?? new Java.Lang.String(string.Empty);
                summaryView.Visibility = text == null || text.Length() == 0 ? ViewStates.Gone : ViewStates.Visible;
            }
            if (holder.FindViewById(RowIds.Icon) is ImageView iconView)
            {
                iconView.SetImageDrawable(Icon);
                iconView.Visibility = Icon == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Only Order is compared here; AndroidX breaks a tie by comparing titles, ignoring case.
        /// </summary>
        public int CompareTo(Preference other) => Order.CompareTo(other.Order);

        public override string ToString() => Title + (string.IsNullOrEmpty(Summary) ? string.Empty : " (" + Summary + ")");

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    /// <summary>The view of one preference row: its parts are found by id.</summary>
    public class PreferenceViewHolder : RecyclerView.Widget.RecyclerView.ViewHolder
    {
        internal EventHandler RowClick;

        internal PreferenceViewHolder(View itemView) : base(itemView) { }

        public View FindViewById(int id) => ItemView.FindViewById(id);
        public bool DividerAllowedAbove { get; set; }
        public bool DividerAllowedBelow { get; set; }
    }

    public abstract class TwoStatePreference : Preference
    {
        private bool isChecked;
        private bool checkedSet;

        protected TwoStatePreference(Context context) : base(context) { }
        protected TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SummaryOn = attrs == null ? null : XmlAttributeSet.Text(Attr(attrs, "summaryOn"));
            SummaryOff = attrs == null ? null : XmlAttributeSet.Text(Attr(attrs, "summaryOff"));
        }

        public string SummaryOn { get; set; }
        public string SummaryOff { get; set; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                bool changed = isChecked != value;
                if (changed || !checkedSet)
                {
                    isChecked = value;
                    checkedSet = true;
                    PersistBoolean(value);
                    if (changed)
                    {
                        NotifyChanged();
                    }
                }
            }
        }

        public override Java.Lang.ICharSequence SummaryFormatted
        {
            // An empty SummaryOn or SummaryOff is still shown here, where AndroidX falls back to
            // the plain summary.
            get => (isChecked ? SummaryOn : SummaryOff) is string s ? new Java.Lang.String(s) : base.SummaryFormatted;
            set => base.SummaryFormatted = value;
        }

        /// <summary>A tap flips the state when the change listeners accept it.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            var newValue = !Checked;
            if (CallChangeListener(newValue))
            {
                Checked = newValue;
            }
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue) =>
            Checked = GetPersistedBoolean(defaultValue?.ToString() == "true");

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);
            if (holder.FindViewById(SwitchPreferenceCompat.SwitchWidgetId) is CompoundButton toggle)
            {
                toggle.Checked = Checked;
                toggle.Enabled = IsEnabled;
            }
        }
    }

    public class SwitchPreferenceCompat : TwoStatePreference
    {
        internal const int SwitchWidgetId = 0x7e0a0001;

        public SwitchPreferenceCompat(Context context) : base(context) { }
        public SwitchPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context) : base(context) { }
        public CheckBoxPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A preference whose tap opens a dialog, shown by the preference fragment.</summary>
    public abstract class DialogPreference : Preference
    {
        protected DialogPreference(Context context) : base(context) { }

        protected DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
            {
                return;
            }
            DialogTitle = XmlAttributeSet.Text(Attr(attrs, "dialogTitle"));
            DialogMessage = XmlAttributeSet.Text(Attr(attrs, "dialogMessage"));
            PositiveButtonText = XmlAttributeSet.Text(Attr(attrs, "positiveButtonText"));
            NegativeButtonText = XmlAttributeSet.Text(Attr(attrs, "negativeButtonText"));
            if (Attr(attrs, "dialogLayout") is string layout && layout.StartsWith("@"))
            {
                DialogLayoutResource = ResourceTable.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1));
            }
        }

        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public string PositiveButtonText { get; set; }
        public string NegativeButtonText { get; set; }
        public int DialogLayoutResource { get; set; }
        public Android.Graphics.Drawables.Drawable DialogIcon { get; set; }

        protected override void OnClick() => PreferenceManager?.ShowDialog(this);

        public interface ITargetFragment : Android.Runtime.IJavaObject
        {
            Preference FindPreference(string key);
        }
    }

    public class ListPreference : DialogPreference
    {
        private string value;
        private bool valueSet;
        private readonly bool simpleSummary;

        public ListPreference(Context context) : base(context) { }

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
            {
                return;
            }
            Entries = Array(Attr(attrs, "entries"));
            EntryValues = Array(Attr(attrs, "entryValues"));
            simpleSummary = Attr(attrs, "useSimpleSummaryProvider") == "true";
        }

        private static string[] Array(string reference)
        {
            if (reference == null || !reference.StartsWith("@"))
            {
                return null;
            }
            var id = ResourceTable.IdOf("array", reference.Substring(reference.IndexOf('/') + 1));
            return id == 0 ? null : Resources.System.GetStringArray(id);
        }

        private string[] Entries { get; set; }
        private string[] EntryValues { get; set; }

        public string[] GetEntries() => Entries;
        public string[] GetEntryValues() => EntryValues;
        public void SetEntries(string[] entries) => Entries = entries;
        public void SetEntries(int entriesResId) => Entries = Context.Resources.GetStringArray(entriesResId);
        public void SetEntryValues(string[] entryValues) => EntryValues = entryValues;
        public void SetEntryValues(int entryValuesResId) => EntryValues = Context.Resources.GetStringArray(entryValuesResId);

        public string Value
        {
            get => value;
            set
            {
                bool changed = !Equals(this.value, value);
                if (changed || !valueSet)
                {
                    this.value = value;
                    valueSet = true;
                    PersistString(value);
                    if (changed)
                    {
                        NotifyChanged();
                    }
                }
            }
        }

        public int FindIndexOfValue(string value) => value == null || EntryValues == null ? -1 : System.Array.LastIndexOf(EntryValues, value);

        /// <summary>Sets the value to the entry value at index (an index outside the list throws, as on Android).</summary>
        public void SetValueIndex(int index)
        {
            if (EntryValues == null)
            {
                return;
            }
            if (index < 0 || index >= EntryValues.Length)
            {
                throw new Java.Lang.RuntimeException("Index " + index + " out of bounds for length " + EntryValues.Length);
            }
            Value = EntryValues[index];
        }

        public string Entry
        {
            get
            {
                int index = FindIndexOfValue(value);
                return index >= 0 && Entries != null && index < Entries.Length ? Entries[index] : null;
            }
        }

        public override Java.Lang.ICharSequence SummaryFormatted
        {
            get => simpleSummary ? new Java.Lang.String(string.IsNullOrEmpty(Entry) ? "Not set" : Entry) : base.SummaryFormatted;
            // With the simple summary on, a summary set here is stored silently; AndroidX throws
            // IllegalStateException when a summary is set while a summary provider is in place.
            set => base.SummaryFormatted = value;
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue) => Value = GetPersistedString(defaultValue?.ToString());
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context) { }
        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class PreferenceGroup : Preference
    {
        private readonly List<Preference> preferences = new List<Preference>();

        public PreferenceGroup(Context context) : base(context) { }
        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int PreferenceCount => preferences.Count;
        public Preference GetPreference(int index) => preferences[index];
        public bool OrderingAsAdded { get; set; } = true;

        public bool AddPreference(Preference preference)
        {
            if (preferences.Contains(preference))
            {
                return true;
            }
            if (preference.Order == int.MaxValue && OrderingAsAdded)
            {
                // The order comes from the current count, so after a removal it can repeat one in
                // use (A gets 0, B gets 1, A is removed, C gets 1), where AndroidX keeps a counter
                // that only grows and gives C 2.
                preference.Order = preferences.Count;
            }
            preference.Parent = this;
            preferences.Add(preference);
            if (PreferenceManager != null)
            {
                AttachAll(preference, PreferenceManager);
                PreferenceManager.HierarchyChanged();
            }
            return true;
        }

        internal static void AttachAll(Preference preference, PreferenceManager manager)
        {
            preference.AttachTo(manager);
            if (preference is PreferenceGroup group)
            {
                foreach (var child in group.preferences.ToArray())
                {
                    AttachAll(child, manager);
                }
            }
        }

        public bool RemovePreference(Preference preference)
        {
            var removed = preferences.Remove(preference);
            if (removed)
            {
                preference.Parent = null;
                preference.Detach();
                PreferenceManager?.HierarchyChanged();
            }
            return removed;
        }

        public void RemoveAll()
        {
            foreach (var p in preferences.ToArray())
            {
                RemovePreference(p);
            }
        }

        public Preference FindPreference(string key)
        {
            if (key == Key)
            {
                return this;
            }
            foreach (var p in preferences)
            {
                if (p.Key == key)
                {
                    return p;
                }
                if (p is PreferenceGroup g && g.FindPreference(key) is Preference found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>The preferences the screen shows, in order: groups of a screen show their children below their row.</summary>
        internal IEnumerable<Preference> Flatten()
        {
            // Only PreferenceCategory children are shown inline here; AndroidX also shows inline
            // the children of a plain PreferenceGroup, keeping only a nested PreferenceScreen's
            // children off the screen.
            foreach (var p in preferences.Where(p => p.IsVisible).OrderBy(p => p.Order))
            {
                yield return p;
                if (p is PreferenceCategory category)
                {
                    foreach (var child in category.Flatten())
                    {
                        yield return child;
                    }
                }
            }
        }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context) : base(context) { }
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Keeps a fragment's preference screen: its stored values, dialogs and the changes its rows show.</summary>
    public class PreferenceManager : Java.Lang.Object
    {
        private readonly Context context;
        internal PreferenceFragmentCompat fragment;

        internal PreferenceManager(Context context) { this.context = context; }

        public static string GetDefaultSharedPreferencesName(Context context) => context.PackageName + "_preferences";

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(GetDefaultSharedPreferencesName(context), FileCreationMode.Private);

        public string SharedPreferencesName { get; set; }

        public ISharedPreferences SharedPreferences => SharedPreferencesName == null
            ? GetDefaultSharedPreferences(context)
            : context.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);

        public Context Context => context;

        public PreferenceScreen PreferenceScreen => fragment?.PreferenceScreen;

        public PreferenceScreen CreatePreferenceScreen(Context context)
        {
            var screen = new PreferenceScreen(context);
            screen.AttachTo(this);
            return screen;
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        /// <summary>Builds a preference screen from a preference XML resource; each element's class is made with (Context, IAttributeSet).</summary>
        public PreferenceScreen InflateFromResource(Context context, int resId, PreferenceScreen rootPreferences)
        {
            var file = ResourceTable.FileOf(resId) ?? throw new ResourcesNotFoundException("Resource ID #0x" + resId.ToString("x") + " has no file");
            var root = XElement.Load(file);
            var screen = rootPreferences ?? (PreferenceScreen)Create(context, root);
            Fill(context, root, screen);
            PreferenceGroup.AttachAll(screen, this);
            return screen;
        }

        private static void Fill(Context context, XElement element, PreferenceGroup group)
        {
            foreach (var child in element.Elements())
            {
                // intent and extra elements are skipped, so a preference's Intent is never set
                // from XML here, unlike AndroidX, whose inflater builds the Intent and its extras
                // from them.
                if (child.Name.LocalName == "intent" || child.Name.LocalName == "extra")
                {
                    continue;
                }
                var preference = Create(context, child);
                group.AddPreference(preference);
                if (preference is PreferenceGroup childGroup)
                {
                    Fill(context, child, childGroup);
                }
            }
        }

        private static Preference Create(Context context, XElement element)
        {
            var name = element.Name.LocalName;
            if (!name.Contains('.'))
            {
                name = "androidx.preference." + name;
            }
            var type = ViewClasses.Resolve(name, typeof(Preference)) ?? throw new InflateException("Error inflating class " + element.Name.LocalName);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) ?? throw new InflateException("Error inflating class " + name + ": no (Context, IAttributeSet) constructor");
            try
            {
                return (Preference)ctor.Invoke(new object[] { context, new XmlAttributeSet(element) });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw new InflateException("Error inflating class " + name + ": " + e.InnerException?.Message);
            }
        }

        internal void ShowDialog(DialogPreference preference) => fragment?.OnDisplayPreferenceDialog(preference);

        internal bool TreeClick(Preference preference) => fragment != null && fragment.OnPreferenceTreeClick(preference);

        internal void HierarchyChanged() => fragment?.Rebuild();

        internal void Changed(Preference preference) => fragment?.RowChanged(preference);
    }

    /// <summary>A fragment that shows its preference screen as rows of a list.</summary>
    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment, DialogPreference.ITargetFragment
    {
        private const string DialogFragmentTag = "androidx.preference.PreferenceFragment.DIALOG";

        private PreferenceScreen screen;
        private RecyclerView.Widget.RecyclerView list;
        private RowAdapter adapter;

        public PreferenceManager PreferenceManager { get; private set; }

        public RecyclerView.Widget.RecyclerView ListView => list;

        public PreferenceScreen PreferenceScreen
        {
            get => screen;
            set
            {
                if (screen == value)
                {
                    return;
                }
                screen = value;
                if (screen != null)
                {
                    PreferenceGroup.AttachAll(screen, PreferenceManager);
                }
                Rebuild();
            }
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var inflated = PreferenceManager.InflateFromResource(RequireContext(), preferencesResId, screen);
            PreferenceScreen = inflated;
            Rebuild();
        }

        public void SetPreferencesFromResource(int preferencesResId, string key)
        {
            var inflated = PreferenceManager.InflateFromResource(RequireContext(), preferencesResId, null);
            var root = key == null ? inflated : inflated.FindPreference(key) as PreferenceScreen
                ?? throw new Java.Lang.IllegalArgumentException("Preference object with key " + key + " is not a PreferenceScreen");
            PreferenceScreen = root;
        }

        public Preference FindPreference(string key) => screen?.FindPreference(key);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(RequireContext()) { fragment = this };
            var rootKey = Arguments?.GetString("androidx.preference.PreferenceFragmentCompat.PREFERENCE_ROOT");
            OnCreatePreferences(savedInstanceState, rootKey);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            list = new RecyclerView.Widget.RecyclerView(inflater.Context)
            {
                Id = 0x0102000a, // android.R.id.list
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            };
            list.SetLayoutManager(new RecyclerView.Widget.LinearLayoutManager(inflater.Context));
            Rebuild();
            return list;
        }

        public override void OnDestroyView()
        {
            list?.SetAdapter(null);
            list = null;
            adapter = null;
            base.OnDestroyView();
        }

        /// <summary>As on Android: list and edit-text preferences get their dialog fragment; others must be shown by a subclass.</summary>
        public virtual void OnDisplayPreferenceDialog(Preference preference)
        {
            if (ParentFragmentManager.FindFragmentByTag(DialogFragmentTag) != null)
            {
                return;
            }
            // Only ListPreference gets a dialog here; AndroidX also makes one for
            // EditTextPreference and MultiSelectListPreference, and first offers the preference to
            // a display-dialog callback of the host.
            if (!(preference is ListPreference))
            {
                throw new Java.Lang.IllegalArgumentException("Cannot display dialog for an unknown Preference type: " + preference.GetType().Name
                    + ". Make sure to implement onPreferenceDisplayDialog() to handle displaying a custom dialog for this Preference.");
            }
            var dialog = ListPreferenceDialogFragmentCompat.NewInstance(preference.Key);
            dialog.SetTargetFragment(this, 0);
            dialog.Show(ParentFragmentManager, DialogFragmentTag);
        }

        /// <summary>
        /// Always false here, so a preference's Fragment does nothing on tap; the AndroidX default
        /// opens that fragment and returns true.
        /// </summary>
        public virtual bool OnPreferenceTreeClick(Preference preference) => false;

        /// <summary>The rows are made again from the visible preferences.</summary>
        internal void Rebuild()
        {
            if (list == null)
            {
                return;
            }
            var rows = screen?.Flatten().ToList() ?? new List<Preference>();
            if (adapter == null)
            {
                adapter = new RowAdapter(rows);
                list.SetAdapter(adapter);
            }
            else
            {
                adapter.Rows = rows;
                adapter.NotifyDataSetChanged();
            }
        }

        internal void RowChanged(Preference preference)
        {
            int index = adapter?.Rows.IndexOf(preference) ?? -1;
            if (index >= 0)
            {
                adapter.NotifyItemChanged(index);
            }
        }

        /// <summary>One row a preference: title, summary, icon and the preference's widget.</summary>
        private sealed class RowAdapter : RecyclerView.Widget.RecyclerView.Adapter
        {
            public List<Preference> Rows;

            public RowAdapter(List<Preference> rows) { Rows = rows; }

            public override int ItemCount => Rows.Count;

            /// <summary>Each preference has a row layout of its own: its view type is its place in this list.</summary>
            private readonly List<Preference> types = new List<Preference>();

            public override int GetItemViewType(int position)
            {
                if (!types.Contains(Rows[position]))
                {
                    types.Add(Rows[position]);
                }
                return types.IndexOf(Rows[position]);
            }

            public override RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var preference = types[viewType];
                var context = parent.Context;
                View row;
                if (preference.LayoutResource != 0)
                {
                    row = LayoutInflater.From(context).Inflate(preference.LayoutResource, parent, false);
                }
                else
                {
                    var layout = new LinearLayout(context) { Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) };
                    layout.AddView(new ImageView(context) { Id = RowIds.Icon });
                    var texts = new LinearLayout(context) { Orientation = Orientation.Vertical };
                    texts.AddView(new TextView(context) { Id = RowIds.Title });
                    texts.AddView(new TextView(context) { Id = RowIds.Summary });
                    layout.AddView(texts);
                    var widgetFrame = new LinearLayout(context) { Id = RowIds.WidgetFrame };
                    if (preference.WidgetLayoutResource != 0)
                    {
                        LayoutInflater.From(context).Inflate(preference.WidgetLayoutResource, widgetFrame, true);
                    }
                    else if (preference is TwoStatePreference)
                    {
                        // The switch shows the state; the row takes the taps, as on Android.
                        widgetFrame.AddView(new AppCompat.Widget.SwitchCompat(context) { Id = SwitchPreferenceCompat.SwitchWidgetId, Clickable = false, Focusable = false });
                    }
                    layout.AddView(widgetFrame);
                    row = layout;
                }
                return new PreferenceViewHolder(row);
            }

            public override void OnBindViewHolder(RecyclerView.Widget.RecyclerView.ViewHolder holder, int position) =>
                Rows[position].OnBindViewHolder((PreferenceViewHolder)holder);
        }
    }

    /// <summary>The dialog of a dialog preference: its buttons and the result when it closes.</summary>
    public abstract class PreferenceDialogFragmentCompat : DialogFragment, IDialogInterfaceOnClickListener
    {
        protected const string ArgKey = "key";

        private DialogPreference preference;
        private int whichButtonClicked;

        public DialogPreference Preference
        {
            get
            {
                if (preference == null)
                {
                    var key = Arguments?.GetString(ArgKey);
                    preference = (TargetFragment as DialogPreference.ITargetFragment)?.FindPreference(key) as DialogPreference;
                }
                return preference;
            }
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            whichButtonClicked = (int)DialogButtonType.Negative;
            var p = Preference ?? throw new Java.Lang.IllegalStateException("Target fragment must implement TargetFragment interface");
            // DialogIcon is never given to the builder here, unlike AndroidX, which sets it as the
            // dialog's icon.
            var builder = new AppCompat.App.AlertDialog.Builder(RequireContext())
                .SetTitle(p.DialogTitle ?? p.Title)
                .SetPositiveButton(p.PositiveButtonText ?? Context.GetString(Android.Resource.String.Ok), this)
                .SetNegativeButton(p.NegativeButtonText ?? Context.GetString(Android.Resource.String.Cancel), this);
            var contentView = OnCreateDialogView(RequireContext());
            if (contentView != null)
            {
                OnBindDialogView(contentView);
                builder.SetView(contentView);
            }
            else if (p.DialogMessage != null)
            {
                builder.SetMessage(p.DialogMessage);
            }
            OnPrepareDialogBuilder(builder);
            return builder.Create();
        }

        protected virtual View OnCreateDialogView(Context context) =>
            Preference.DialogLayoutResource == 0 ? null : LayoutInflater.From(context).Inflate(Preference.DialogLayoutResource, null);

        protected virtual void OnBindDialogView(View view) { }

        protected virtual void OnPrepareDialogBuilder(AppCompat.App.AlertDialog.Builder builder) { }

        public virtual void OnClick(IDialogInterface dialog, int which) => whichButtonClicked = which;

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            OnDialogClosed(whichButtonClicked == (int)DialogButtonType.Positive);
        }

        public abstract void OnDialogClosed(bool positiveResult);
    }

    /// <summary>The list of a list preference: a tap on an entry chooses it and closes the dialog.</summary>
    public class ListPreferenceDialogFragmentCompat : PreferenceDialogFragmentCompat
    {
        private int clickedIndex = -1;

        public static ListPreferenceDialogFragmentCompat NewInstance(string key)
        {
            var args = new Bundle(1);
            args.PutString(ArgKey, key);
            return new ListPreferenceDialogFragmentCompat { Arguments = args };
        }

        private ListPreference ListPreference => (ListPreference)Preference;

        protected override void OnPrepareDialogBuilder(AppCompat.App.AlertDialog.Builder builder)
        {
            base.OnPrepareDialogBuilder(builder);
            var entries = ListPreference.GetEntries() ?? throw new Java.Lang.IllegalStateException("ListPreference requires an entries array and an entryValues array.");
            clickedIndex = ListPreference.FindIndexOfValue(ListPreference.Value);
            builder.SetSingleChoiceItems(entries, clickedIndex, (s, e) =>
            {
                clickedIndex = e.Which;
                OnClick(Dialog, (int)DialogButtonType.Positive);
                Dialog.Dismiss();
            });
            builder.SetPositiveButton((string)null, (IDialogInterfaceOnClickListener)null);
        }

        public override void OnDialogClosed(bool positiveResult)
        {
            var values = ListPreference.GetEntryValues();
            if (positiveResult && clickedIndex >= 0 && values != null && clickedIndex < values.Length)
            {
                var value = values[clickedIndex];
                if (ListPreference.CallChangeListener(value))
                {
                    ListPreference.Value = value;
                }
            }
        }
    }
}
