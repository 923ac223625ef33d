// Stand-in for AndroidX AppCompat widgets (Toolbar with its menu, SearchView, SwitchCompat, buttons),
// DrawerLayout, CardView and Core's NestedScrollView: they keep what the code sets; the device taps
// a toolbar item (its view has the item's id), opens the drawer, types a search query.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    using View = Android.Views.View;

    /// <summary>
    /// A toolbar: title, navigation button and menu. Each visible menu item shows as a child view
    /// with the item's id (an expanded action view shows in its place); tapping it clicks the item.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        private readonly AndroidX.AppCompat.View.Menu.MenuBuilder menu;
        private readonly Dictionary<IMenuItem, View> itemViews = new Dictionary<IMenuItem, View>();
        private string title;

        public Toolbar(Context context) : this(context, null) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new AndroidX.AppCompat.View.Menu.MenuBuilder(context);
            menu.Changed += ShowItems;
            if (attrs == null)
            {
                return;
            }
            string Attr(string name) => attrs.GetAttributeValue(XmlAttributeSet.AppNs, name) ?? attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name);
            title = XmlAttributeSet.Text(Attr("title"));
            Subtitle = XmlAttributeSet.Text(Attr("subtitle"));
            if (Attr("menu") is string menuRes && menuRes.StartsWith("@"))
            {
                InflateMenu(Android.Content.Res.ResourceTable.IdOf("menu", menuRes.Substring(menuRes.IndexOf('/') + 1)));
            }
        }

        public string Title
        {
            get => title;
            // Only stores the text, since this stub has no title view; AppCompat's Toolbar also
            // shows it.
            set => title = value;
        }

        public string Subtitle { get; set; }
        public Android.Graphics.Drawables.Drawable NavigationIcon { get; set; }

        public void SetTitle(int resId) => Title = Context.GetString(resId);
        public void SetTitle(string value) => Title = value;
        public void SetNavigationIcon(int resId) => NavigationIcon = resId == 0 ? null : new Android.Graphics.Drawables.Drawable(resId);

        public IMenu Menu => menu;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        /// <summary>A tap on the navigation (back or menu) button.</summary>
        public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs());

        /// <summary>
        /// A tap on the menu item with this id: the click handlers run, then an item with a
        /// collapsible action view expands it (as AppCompat's menu does).
        /// </summary>
        public bool PerformMenuItemClick(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null || !item.IsVisible || !item.IsEnabled)
            {
                return false;
            }
            bool handled = false;
            if (MenuItemClick != null)
            {
                var args = new MenuItemClickEventArgs(true, item);
                MenuItemClick(this, args);
                handled = args.Handled;
            }
            if (item is MenuItem impl && impl.ActionView != null && impl.ShowAsAction.HasFlag(ShowAsAction.CollapseActionView))
            {
                handled |= item.ExpandActionView();
            }
            return handled;
        }

        public bool HasExpandedActionView() => menu.AllItems.Any(i => i.IsActionViewExpanded);

        public void CollapseActionView()
        {
            foreach (var item in menu.AllItems.Where(i => i.IsActionViewExpanded).ToArray())
            {
                item.CollapseActionView();
            }
        }

        /// <summary>
        /// The item views follow the menu: one for each visible item; while an action view is
        /// expanded, that view and the items shown always.
        /// </summary>
        private void ShowItems()
        {
            RemoveAllViews();
            var expanded = menu.AllItems.FirstOrDefault(i => i.IsActionViewExpanded);
            if (expanded != null)
            {
                if (expanded.ActionView.Parent is ViewGroup old)
                {
                    old.RemoveView(expanded.ActionView);
                }
                AddView(expanded.ActionView);
            }
            // Every visible item becomes a button here, with no overflow menu; AppCompat's Toolbar
            // puts items that are not shown as actions, or that have no room, into an overflow
            // popup.
            for (int i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (!item.IsVisible || item == expanded || (expanded != null && !((Android.Views.MenuItem)item).ShowAsAction.HasFlag(Android.Views.ShowAsAction.Always)))
                {
                    continue;
                }
                if (!itemViews.TryGetValue(item, out var view))
                {
                    var button = new Android.Widget.Button(Context) { Id = item.ItemId };
                    var id = item.ItemId;
                    button.Click += (s, e) => PerformMenuItemClick(id);
                    itemViews[item] = view = button;
                }
                ((Android.Widget.Button)view).Text = item.TitleFormatted;
                view.Enabled = item.IsEnabled;
                AddView(view);
            }
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    /// <summary>A search field: its text box (id SearchSrcTextId) is where the device types the query.</summary>
    public class SearchView : LinearLayoutCompat
    {
        public const int SearchSrcTextId = 0x7e0a0002;

        private readonly EditText queryBox;

        public SearchView(Context context) : this(context, null) { }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            queryBox = new EditText(context) { Id = SearchSrcTextId };
            queryBox.TextChanged += (s, e) =>
            {
                var args = new QueryTextChangeEventArgs(false, queryBox.Text);
                QueryTextChange?.Invoke(this, args);
            };
            queryBox.EditorAction += (s, e) => SubmitQuery();
            AddView(queryBox);
        }

        public string Query => queryBox.Text;
        public string QueryHint { get => queryBox.Hint; set => queryBox.Hint = value; }
        /// <summary>
        /// Only stores the flag; AppCompat's SearchView collapses to its icon or expands when this
        /// is set.
        /// </summary>
        public bool Iconified { get; set; }

        public void SetQuery(string query, bool submit)
        {
            queryBox.Text = query;
            queryBox.SetSelection(queryBox.Length());
            if (submit)
            {
                SubmitQuery();
            }
        }

        private void SubmitQuery()
        {
            // Checks for empty but not for whitespace; AppCompat's SearchView skips a query whose
            // trimmed length is zero, so a query of spaces is submitted here but not there.
            if (!string.IsNullOrEmpty(Query))
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
            }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    /// <summary>
    /// Styled attributes: for each attribute id asked for, the value from the element's attributes,
    /// else from the default style (the style resources' items, with their parents).
    /// </summary>
    public class TintTypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        private TintTypedArray(string[] values) { this.values = values; }

        public static TintTypedArray ObtainStyledAttributes(Context context, IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
        {
            var values = new string[attrs.Length];
            for (int i = 0; i < attrs.Length; i++)
            {
                string name;
                try
                {
                    name = Android.Content.Res.ResourceTable.NameOf(attrs[i]).Name;
                }
                catch (Android.Content.Res.ResourcesNotFoundException)
                {
                    continue;
                }
                values[i] = set?.GetAttributeValue(XmlAttributeSet.AppNs, name) ?? set?.GetAttributeValue(XmlAttributeSet.AndroidNs, name);
                foreach (var style in new[] { defStyleAttr, defStyleRes })
                {
                    if (values[i] == null && style != 0 && IsStyle(style))
                    {
                        values[i] = Android.Content.Res.ResourceTable.ThemeAttribute(style, name);
                    }
                }
            }
            return new TintTypedArray(values);
        }

        private static bool IsStyle(int id)
        {
            try
            {
                return Android.Content.Res.ResourceTable.NameOf(id).Type == "style";
            }
            catch (Android.Content.Res.ResourcesNotFoundException)
            {
                return false;
            }
        }

        private string Value(int index) => index >= 0 && index < values.Length ? Android.Content.Res.ResourceTable.Resolve(values[index]) : null;

        public int Length() => values.Length;

        public bool HasValue(int index) => Value(index) != null;

        public string GetString(int index) => Value(index);

        public bool GetBoolean(int index, bool defValue) => Value(index) is string v ? v == "true" : defValue;

        public Android.Content.Res.ColorStateList GetColorStateList(int index)
        {
            var v = Value(index);
            if (v == null)
            {
                return null;
            }
            try
            {
                return Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor(v));
            }
            catch (Java.Lang.IllegalArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing here; AppCompat's TintTypedArray recycles the TypedArray it wraps.
        /// </summary>
        public void Recycle() { }
    }

    public class LinearLayoutCompat : ViewGroup
    {
        public LinearLayoutCompat(Context context) : base(context) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>
    /// The main content with a drawer at the side (a child with layout_gravity start or end). A
    /// closed drawer is invisible, as on Android.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        private bool open;

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Graphics.Color StatusBarBackgroundColor { get; private set; }

        public void SetStatusBarBackgroundColor(int color) => StatusBarBackgroundColor = new Android.Graphics.Color(color);

        private static bool IsDrawer(View child) => child.LayoutParameters is LayoutParams lp && (lp.Gravity & (GravityFlags.Start | GravityFlags.End | GravityFlags.Left | GravityFlags.Right)) != 0;

        public bool IsOpen => open;
        /// <summary>
        /// Ignores the gravity because one flag covers every drawer; DrawerLayout tracks each
        /// drawer on its own.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => open;

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (IsDrawer(child))
            {
                child.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        public void Open() => SetOpen(true);
        public void Close() => SetOpen(false);
        /// <summary>
        /// Opens every drawer whatever the gravity; DrawerLayout opens only the drawer at that
        /// gravity.
        /// </summary>
        public void OpenDrawer(int gravity) => SetOpen(true);
        public void CloseDrawers() => SetOpen(false);

        /// <summary>
        /// The visibility changes and the events fire at once, with no slide; DrawerLayout raises
        /// DrawerOpened and DrawerClosed only when the drawer settles.
        /// </summary>
        private void SetOpen(bool value)
        {
            if (open == value)
            {
                return;
            }
            open = value;
            foreach (var drawer in Children.Where(IsDrawer).ToArray())
            {
                drawer.Visibility = open ? ViewStates.Visible : ViewStates.Invisible;
                if (open)
                {
                    DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
                }
                else
                {
                    DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
                }
            }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                foreach (var part in (attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_gravity") ?? string.Empty).Split('|'))
                {
                    if (Enum.TryParse<GravityFlags>(part.Replace("_", string.Empty), true, out var g))
                    {
                        Gravity |= g;
                    }
                }
            }

            public GravityFlags Gravity { get; set; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public Android.Content.Res.ColorStateList CardBackgroundColor { get; private set; }
        public float CardElevation { get; set; }
        public float Radius { get; set; }

        public void SetCardBackgroundColor(int color) => CardBackgroundColor = Android.Content.Res.ColorStateList.ValueOf(new Android.Graphics.Color(color));
        public void SetCardBackgroundColor(Android.Content.Res.ColorStateList color) => CardBackgroundColor = color;
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Ignores x and does not clamp y to the content; NestedScrollView limits the scroll to its
        /// child's height. SmoothScrollTo also jumps at once instead of animating.
        /// </summary>
        public void ScrollTo(int x, int y) => ScrollY = y;
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
    }
}
