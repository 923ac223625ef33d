// Stand-in for android.view's menus of Mono.Android and AndroidX's PopupMenu: menus are inflated from
// the app's menu resource XML; the device taps an item by its id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        bool IsEnabled { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetIcon(int iconRes);
        bool IsActionViewExpanded { get; }
        IMenuItem SetActionView(View view);
        IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener);
        bool ExpandActionView();
        bool CollapseActionView();
    }

    public interface IMenuItemOnActionExpandListener : Android.Runtime.IJavaObject
    {
        bool OnMenuItemActionExpand(IMenuItem item);
        bool OnMenuItemActionCollapse(IMenuItem item);
    }

    [Flags]
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        void RemoveItem(int id);
        void Clear();
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        void SetGroupVisible(int group, bool visible);
        void SetGroupDividerEnabled(bool groupDividerEnabled);
        bool HasVisibleItems { get; }
    }

    public interface ISubMenu : IMenu
    {
    }

    /// <summary>A menu: its items in order, each with the state the code sets.</summary>
    public class Menu : Java.Lang.Object, ISubMenu
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();
        private readonly Context context;

        public Menu(Context context) { this.context = context; }

        public int Size() => items.Count;
        public IMenuItem GetItem(int index) => items[index];

        public IMenuItem FindItem(int id)
        {
            foreach (var item in items)
            {
                if (item.ItemId == id)
                {
                    return item;
                }
                if (item.SubMenu?.FindItem(id) is IMenuItem found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Raised when items are added, removed or change how they show.</summary>
        internal event Action Changed;

        internal void OnChanged() => Changed?.Invoke();

        public bool GroupDividerEnabled { get; private set; }

        public void SetGroupDividerEnabled(bool groupDividerEnabled) => GroupDividerEnabled = groupDividerEnabled;

        public bool HasVisibleItems => items.Any(i => i.IsVisible);

        /// <summary>
        /// Removes every item carrying this id, collapsing each one's action view through its
        /// listener first. Android's MenuBuilder removes only the first matching item.
        /// </summary>
        public void RemoveItem(int id)
        {
            foreach (var item in items.Where(i => i.ItemId == id).ToArray())
            {
                item.CollapseActionView();
                items.Remove(item);
            }
            OnChanged();
        }

        /// <summary>Removes every item; an expanded action view is collapsed first, as on Android.</summary>
        public void Clear()
        {
            // The menu closes an expanded action view as it clears, without asking its listener (as
            // MenuBuilder.clear does).
            foreach (var item in items.Where(i => i.IsActionViewExpanded).ToArray())
            {
                item.IsActionViewExpanded = false;
            }
            items.Clear();
            OnChanged();
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, context.GetString(titleRes));

        /// <summary>Adds an item; items keep the order of their order number, then of adding.</summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(context, itemId, groupId) { TitleFormatted = title, Order = order, Owner = this };
            int index = items.FindLastIndex(i => i.Order <= order) + 1;
            items.Insert(index, item);
            OnChanged();
            return item;
        }

        public void SetGroupVisible(int group, bool visible)
        {
            foreach (var item in items.Where(i => i.GroupId == group))
            {
                item.SetVisible(visible);
            }
        }

        /// <summary>All items, with those of sub-menus.</summary>
        public IEnumerable<IMenuItem> AllItems => items.SelectMany(i => new IMenuItem[] { i }.Concat(i.SubMenu is Menu m ? m.AllItems : Enumerable.Empty<IMenuItem>()));
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Context context;

        internal MenuItem(Context context, int id, int groupId)
        {
            this.context = context;
            ItemId = id;
            GroupId = groupId;
        }

        internal Menu Owner { get; set; }
        internal int Order { get; set; }
        private IMenuItemOnActionExpandListener expandListener;

        public int ItemId { get; }
        public int GroupId { get; }
        public string TitleFormatted { get; internal set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; internal set; }
        public bool IsEnabled { get; private set; } = true;
        public int IconRes { get; private set; }
        public bool HasSubMenu => SubMenu != null;
        public ISubMenu SubMenu { get; internal set; }
        public View ActionView { get; set; }
        public ShowAsAction ShowAsAction { get; set; }
        public bool IsActionViewExpanded { get; internal set; }

        /// <summary>Items of a group with checkableBehavior "single": checking one unchecks the others.</summary>
        internal bool Exclusive { get; set; }

        private IMenuItem Changed()
        {
            Owner?.OnChanged();
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return Changed();
        }

        public IMenuItem SetChecked(bool isChecked)
        {
            if (isChecked && Exclusive && Owner != null)
            {
                foreach (var other in Owner.items.Where(i => i != this && i.GroupId == GroupId))
                {
                    other.IsChecked = false;
                }
            }
            IsChecked = isChecked;
            return Changed();
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return Changed();
        }

        public IMenuItem SetTitle(string title)
        {
            TitleFormatted = title;
            return Changed();
        }

        public IMenuItem SetTitle(int title) => SetTitle(context.GetString(title));

        public IMenuItem SetIcon(int iconRes)
        {
            IconRes = iconRes;
            return Changed();
        }

        public IMenuItem SetActionView(View view)
        {
            ActionView = view;
            return Changed();
        }

        public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener)
        {
            expandListener = listener;
            return this;
        }

        /// <summary>Shows the item's action view in place of the item, when the listener agrees.</summary>
        public bool ExpandActionView()
        {
            // Any item with an action view can expand here. Android's MenuItemImpl also requires
            // the CollapseActionView flag in ShowAsAction and returns false without it.
            if (ActionView == null || IsActionViewExpanded)
            {
                return false;
            }
            if (expandListener != null && !expandListener.OnMenuItemActionExpand(this))
            {
                return false;
            }
            IsActionViewExpanded = true;
            Changed();
            return true;
        }

        public bool CollapseActionView()
        {
            if (!IsActionViewExpanded)
            {
                return false;
            }
            if (expandListener != null && !expandListener.OnMenuItemActionCollapse(this))
            {
                return false;
            }
            IsActionViewExpanded = false;
            Changed();
            return true;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context context;

        public MenuInflater(Context context) { this.context = context; }

        private static int Id(XElement e, string attribute)
        {
            var value = (string)e.Attribute(Host.AndroidNs + attribute);
            if (value == null)
            {
                return 0;
            }
            var slash = value.IndexOf('/');
            return ResourceTable.IdOf(value.Substring(1, slash - 1).TrimStart('+'), value.Substring(slash + 1));
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var file = ResourceTable.FileOf(menuRes) ?? throw new ResourcesNotFoundException("Menu resource ID #0x" + menuRes.ToString("x"));
            Fill(XElement.Load(file), (Menu)menu, 0);
        }

        private void Fill(XElement parent, Menu menu, int groupId, string checkableBehavior = null)
        {
            foreach (var e in parent.Elements())
            {
                if (e.Name.LocalName == "group")
                {
                    // Only a group's id and checkableBehavior are read here. Android's inflater
                    // also applies a group's visible, enabled and orderInCategory attributes to
                    // its items.
                    Fill(e, menu, Id(e, "id"), (string)e.Attribute(Host.AndroidNs + "checkableBehavior"));
                    continue;
                }
                if (e.Name.LocalName != "item")
                {
                    continue;
                }
                // Every item is added with order 0, because orderInCategory is never read. Items
                // therefore stay in file order, where Android's MenuInflater sorts them by that
                // attribute.
                var item = (MenuItem)menu.Add(groupId, Id(e, "id"), 0, ResourceTable.Resolve((string)e.Attribute(Host.AndroidNs + "title")));
                item.SetVisible((string)e.Attribute(Host.AndroidNs + "visible") != "false");
                item.SetChecked((string)e.Attribute(Host.AndroidNs + "checked") == "true");
                item.IsCheckable = (string)e.Attribute(Host.AndroidNs + "checkable") == "true" || checkableBehavior == "single" || checkableBehavior == "all";
                item.Exclusive = checkableBehavior == "single";
                item.SetEnabled((string)e.Attribute(Host.AndroidNs + "enabled") != "false");
                item.SetIcon(Id(e, "icon"));
                var app = XNamespace.Get(Android.Views.XmlAttributeSet.AppNs);
                var showAsAction = (string)e.Attribute(app + "showAsAction") ?? (string)e.Attribute(Host.AndroidNs + "showAsAction");
                foreach (var flag in (showAsAction ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Enum.TryParse<ShowAsAction>(flag.Replace("_", string.Empty), true, out var f))
                    {
                        item.ShowAsAction |= f;
                    }
                }
                var actionViewClass = (string)e.Attribute(app + "actionViewClass") ?? (string)e.Attribute(Host.AndroidNs + "actionViewClass");
                if (actionViewClass != null)
                {
                    var type = ViewClasses.Resolve(actionViewClass, typeof(View)) ?? throw new InflateException("Cannot instantiate class: " + actionViewClass);
                    item.ActionView = (View)Activator.CreateInstance(type, context);
                }
                if (e.Element("menu") is XElement sub)
                {
                    var subMenu = new Menu(context);
                    Fill(sub, subMenu, 0);
                    item.SubMenu = subMenu;
                }
            }
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    /// <summary>The menus AppCompat builds (popup and toolbar menus); they can show their items' icons.</summary>
    public class MenuBuilder : Android.Views.Menu
    {
        public MenuBuilder(Context context) : base(context) { }

        public bool OptionalIconsVisible { get; private set; }

        public void SetOptionalIconsVisible(bool visible) => OptionalIconsVisible = visible;
    }
}

namespace AndroidX.AppCompat.Widget
{
    using Android.Views;
    using View = Android.Views.View;

    /// <summary>A popup menu anchored on a view. While shown, the device can tap its items.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        /// <summary>The popup on screen, if any.</summary>
        public static PopupMenu Showing { get; private set; }

        private readonly Context context;

        public PopupMenu(Context context, View anchor)
        {
            this.context = context;
            Anchor = anchor;
            Menu = new AndroidX.AppCompat.View.Menu.MenuBuilder(context);
        }

        public View Anchor { get; }
        public IMenu Menu { get; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Inflate(int menuRes) => new MenuInflater(context).Inflate(menuRes, Menu);

        /// <summary>
        /// Only records this popup as Showing; nothing is drawn. A popup shown before is replaced
        /// without its DismissEvent firing.
        /// </summary>
        public void Show() => Showing = this;

        public void Dismiss()
        {
            if (Showing == this)
            {
                Showing = null;
                DismissEvent?.Invoke(this, new DismissEventArgs());
            }
        }

        /// <summary>A tap on the item with this id: the popup closes and the click handlers run.</summary>
        public void PerformItemClick(int itemId)
        {
            var item = Menu.FindItem(itemId);
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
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

        public class DismissEventArgs : EventArgs
        {
        }
    }
}
