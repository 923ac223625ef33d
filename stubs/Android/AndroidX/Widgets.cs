// Stand-in for AndroidX Preference, RecyclerView, ViewPager2, CoordinatorLayout and Core (views):
// lists ask their adapters for their items so the adapter code runs, preference
// screens show their preferences as views the device can tap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Preference
{
    public class Preference : Java.Lang.Object
    {
        public Preference(Context context) { Context = context; }
        public Preference(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public string Key { get; set; }
        public virtual string Title { get; set; }
        public virtual string Summary { get; set; }
        public Android.Graphics.Drawables.Drawable Icon { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        /// <summary>A tap on the preference.</summary>
        public virtual void PerformClick()
        {
            if (Enabled)
            {
                PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true));
            }
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class PreferenceGroup : Preference
    {
        private readonly List<Preference> preferences = new List<Preference>();

        public PreferenceGroup(Context context) : base(context) { }

        public int PreferenceCount => preferences.Count;
        public Preference GetPreference(int index) => preferences[index];

        public bool AddPreference(Preference preference)
        {
            preferences.Add(preference);
            Changed?.Invoke();
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            var removed = preferences.Remove(preference);
            Changed?.Invoke();
            return removed;
        }

        public Preference FindPreference(string key)
        {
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

        internal event Action Changed;
    }

    public class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context) : base(context) { }
    }

    public class PreferenceManager : Java.Lang.Object
    {
        private readonly Context context;
        internal PreferenceManager(Context context) { this.context = context; }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);

        public ISharedPreferences SharedPreferences => GetDefaultSharedPreferences(context);

        public PreferenceScreen CreatePreferenceScreen(Context context) => new PreferenceScreen(context);
    }

    /// <summary>A fragment that shows its preference screen as a list of rows.</summary>
    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        private PreferenceScreen screen;
        private LinearLayout list;

        public PreferenceManager PreferenceManager { get; private set; }

        public PreferenceScreen PreferenceScreen
        {
            get => screen;
            set
            {
                screen = value;
                screen.Changed += Refresh;
                Refresh();
            }
        }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public Preference FindPreference(string key) => screen?.FindPreference(key);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            PreferenceManager = new PreferenceManager(Context);
            OnCreatePreferences(savedInstanceState, null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            list = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            Refresh();
            return list;
        }

        /// <summary>The rows: one view a visible preference, tapping it clicks the preference.</summary>
        public IEnumerable<Preference> VisiblePreferences => Enumerable.Range(0, screen?.PreferenceCount ?? 0).Select(i => screen.GetPreference(i)).Where(p => p.Visible);

        private void Refresh()
        {
            if (list == null)
            {
                return;
            }
            list.RemoveAllViews();
            foreach (var p in VisiblePreferences)
            {
                var row = new PreferenceRow(Context, p);
                list.AddView(row);
            }
        }

        /// <summary>The view of one preference row.</summary>
        public class PreferenceRow : TextView
        {
            public PreferenceRow(Context context, Preference preference) : base(context)
            {
                Preference = preference;
                Text = preference.Title + (string.IsNullOrEmpty(preference.Summary) ? string.Empty : " (" + preference.Summary + ")");
                Click += (s, e) => preference.PerformClick();
            }

            public Preference Preference { get; }
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>A list that asks its adapter for every item whenever the adapter is set or notified.</summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null)
            {
                adapter.owner = null;
            }
            adapter = value;
            if (adapter != null)
            {
                adapter.owner = this;
            }
            Rebind();
        }

        internal void Rebind()
        {
            RemoveAllViews();
            if (adapter == null)
            {
                return;
            }
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                holder.Position = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView owner;

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            private void Changed() => owner?.Rebind();

            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            internal int Position { get; set; } = -1;
            public int AdapterPosition => Position;
            public int BindingAdapterPosition => Position;
            public int LayoutPosition => Position;
        }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    public class ViewPager2 : ViewGroup
    {
        public ViewPager2(Context context) : base(context) { }
        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
            public virtual void OnPageScrollStateChanged(int state) { }
        }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public Behavior Behavior { get; set; }
        }

        public abstract class Behavior : Java.Lang.Object
        {
        }
    }
}

namespace AndroidX.Core.Util
{
    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second)
        {
            First = first;
            Second = second;
        }

        public Java.Lang.Object First { get; }
        public Java.Lang.Object Second { get; }
    }
}

namespace AndroidX.Core.Graphics
{
    public class Insets : Java.Lang.Object
    {
        internal Insets(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener : Android.Runtime.IJavaObject
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
    }

    /// <summary>Window insets: the device has no system bars or keyboard that take room.</summary>
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public AndroidX.Core.Graphics.Insets GetInsets(int typeMask) => new AndroidX.Core.Graphics.Insets(0, 0, 0, 0);

        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
            public static int Ime() => 8;
            public static int SystemBars() => 7;
        }
    }
}
