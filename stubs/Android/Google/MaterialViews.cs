// Stand-in for the views of Google's Material Components (Xamarin.Google.Android.Material): cards,
// check boxes, switches, floating action buttons, the navigation drawer, tabs, text fields and progress
// indicators. They keep what the code sets and raise their events when the device taps them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Button
{
    [Register("com.google.android.material.button.MaterialButton")]
    public class MaterialButton : global::Android.Widget.Button
    {
        private bool isChecked;

        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Checkable = Attributes.Get(attrs, Attributes.Android, "checkable") == "true";
        }

        public global::Android.Graphics.Drawables.Drawable Icon { get; set; }

        /// <summary>Whether a tap toggles the button (android:checkable); only then can it be checked.</summary>
        public bool Checkable { get; set; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (Checkable && Enabled && isChecked != value)
                {
                    isChecked = value;
                }
            }
        }

        public void SetIconResource(int iconResourceId) => Icon = iconResourceId == 0 ? null : new global::Android.Graphics.Drawables.Drawable(iconResourceId);

        /// <summary>A tap: a checkable button toggles before its click listeners run.</summary>
        public override bool PerformClick()
        {
            if (Checkable && Enabled)
            {
                Checked = !Checked;
            }
            return base.PerformClick();
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    /// <summary>
    /// The floating action button derives straight from ImageView here, while Material's
    /// FloatingActionButton is an ImageButton.
    /// </summary>
    [Register("com.google.android.material.floatingactionbutton.FloatingActionButton")]
    public class FloatingActionButton : global::Android.Widget.ImageView
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    [Register("com.google.android.material.floatingactionbutton.ExtendedFloatingActionButton")]
    public class ExtendedFloatingActionButton : Button.MaterialButton
    {
        public ExtendedFloatingActionButton(Context context) : base(context) { }
        public ExtendedFloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Card
{
    [Register("com.google.android.material.card.MaterialCardView")]
    public class MaterialCardView : AndroidX.CardView.Widget.CardView
    {
        public MaterialCardView(Context context) : base(context) { }
        public MaterialCardView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Whether the card is being dragged (drawn lifted).</summary>
        public bool Dragged { get; set; }
    }
}

namespace Google.Android.Material.CheckBox
{
    [Register("com.google.android.material.checkbox.MaterialCheckBox")]
    public class MaterialCheckBox : global::Android.Widget.CheckBox
    {
        public MaterialCheckBox(Context context) : base(context) { }
        public MaterialCheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Chip
{
    [Register("com.google.android.material.chip.Chip")]
    public class Chip : global::Android.Widget.CheckBox
    {
        public Chip(Context context) : base(context) { }
        public Chip(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    /// <summary>
    /// This switch derives straight from CompoundButton, while Material's SwitchMaterial extends
    /// AppCompat's SwitchCompat.
    /// </summary>
    [Register("com.google.android.material.switchmaterial.SwitchMaterial")]
    public class SwitchMaterial : CompoundButton
    {
        public SwitchMaterial(Context context) : base(context) { }
        public SwitchMaterial(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.ImageView
{
    [Register("com.google.android.material.imageview.ShapeableImageView")]
    public class ShapeableImageView : global::Android.Widget.ImageView
    {
        public ShapeableImageView(Context context) : base(context) { }
        public ShapeableImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    /// <summary>
    /// This indicator derives from View, not from ProgressBar as Material's indicator does, and
    /// SetProgressCompat ignores Indeterminate as well as animated.
    /// </summary>
    [Register("com.google.android.material.progressindicator.LinearProgressIndicator")]
    public class LinearProgressIndicator : View
    {
        public LinearProgressIndicator(Context context) : base(context) { }
        public LinearProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Indeterminate { get; set; }
        /// <summary>
        /// Lowering Max here leaves a larger Progress as it is, while ProgressBar pulls the current
        /// progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress { get; private set; }

        /// <summary>Sets the progress, kept within 0..Max; the stand-in draws no animation.</summary>
        public void SetProgressCompat(int progress, bool animated) => Progress = Math.Clamp(progress, 0, Math.Max(0, Max));
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>The navigation drawer: a menu (app:menu) under a header (app:headerLayout).</summary>
    [Register("com.google.android.material.navigation.NavigationView")]
    public class NavigationView : FrameLayout
    {
        private readonly List<View> headers = new List<View>();

        public NavigationView(Context context) : this(context, null) { }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Menu = new global::Android.Views.Menu(context);
            var menu = Attributes.Resource(attrs, Attributes.App, "menu");
            if (menu != 0)
            {
                InflateMenu(menu);
            }
            var header = Attributes.Resource(attrs, Attributes.App, "headerLayout");
            if (header != 0)
            {
                InflateHeaderView(header);
            }
        }

        public IMenu Menu { get; }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public View InflateHeaderView(int res)
        {
            var header = LayoutInflater.From(Context).Inflate(res, this, false);
            headers.Add(header);
            AddView(header);
            return header;
        }

        public int HeaderCount => headers.Count;
        public View GetHeaderView(int index) => headers[index];

        /// <summary>Checks the item and unchecks the others.</summary>
        public void SetCheckedItem(int id)
        {
            var item = Menu.FindItem(id) ?? throw new Java.Lang.IllegalArgumentException("Called setCheckedItem(int) with an invalid id");
            foreach (var other in ((global::Android.Views.Menu)Menu).AllItems)
            {
                other.SetChecked(false);
            }
            item.SetChecked(true);
        }

        /// <summary>The user taps a menu item: the handler runs, and a handled item becomes the checked one.</summary>
        public bool PerformItemClick(int id)
        {
            var item = Menu.FindItem(id);
            if (item == null || !item.IsVisible || !item.IsEnabled)
            {
                return false;
            }
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (NavigationItemSelected != null && args.Handled)
            {
                SetCheckedItem(id);
                return true;
            }
            return false;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Google.Android.Material.TextField
{
    /// <summary>
    /// A text field's frame: the edit text added to it is held in an inner frame, so the edit text's
    /// Parent.Parent is the layout, as in Material.
    /// </summary>
    [Register("com.google.android.material.textfield.TextInputLayout")]
    public class TextInputLayout : LinearLayout
    {
        public const int EndIconCustom = -1;
        public const int EndIconNone = 0;
        public const int EndIconPasswordToggle = 1;
        public const int EndIconClearText = 2;
        public const int EndIconDropdownMenu = 3;

        private readonly FrameLayout inputFrame;
        private View.IOnClickListener endIconOnClickListener;

        public TextInputLayout(Context context) : this(context, null) { }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
            inputFrame = new FrameLayout(context);
            base.AddView(inputFrame, -1);
            Hint = Attributes.Text(attrs, Attributes.Android, "hint");
            EndIconMode = Attributes.Get(attrs, Attributes.App, "endIconMode") switch
            {
                "custom" => EndIconCustom,
                "password_toggle" => EndIconPasswordToggle,
                "clear_text" => EndIconClearText,
                "dropdown_menu" => EndIconDropdownMenu,
                _ => EndIconNone,
            };
        }

        public EditText EditText { get; private set; }
        public string Hint { get; set; }
        public int EndIconMode { get; set; }
        public bool EndIconVisible { get; set; } = true;
        public global::Android.Graphics.Drawables.Drawable StartIconDrawable { get; private set; }
        public ColorStateList StartIconTintList { get; private set; }

        public override void AddView(View child, int index)
        {
            if (child is EditText editText && EditText == null)
            {
                EditText = editText;
                if (Hint == null && editText.Hint != null)
                {
                    Hint = editText.Hint;
                    editText.Hint = null;
                }
                inputFrame.AddView(child);
                return;
            }
            base.AddView(child, index);
        }

        public void SetEndIconOnClickListener(View.IOnClickListener listener) => endIconOnClickListener = listener;

        public void SetStartIconDrawable(int resId) => StartIconDrawable = resId == 0 ? null : new global::Android.Graphics.Drawables.Drawable(resId);

        public void SetStartIconTintList(ColorStateList startIconTintList) => StartIconTintList = startIconTintList;

        /// <summary>The user taps the end icon: its listener runs, or a clear-text icon empties the field.</summary>
        public bool PerformEndIconClick()
        {
            if (!EndIconVisible || !Enabled)
            {
                return false;
            }
            if (endIconOnClickListener != null)
            {
                endIconOnClickListener.OnClick(this);
            }
            else if (EndIconMode == EndIconClearText && EditText != null)
            {
                EditText.Text = string.Empty;
            }
            else if (EndIconMode == EndIconDropdownMenu && EditText is AutoCompleteTextView dropDown)
            {
                if (dropDown.IsPopupShowing)
                {
                    dropDown.DismissDropDown();
                }
                else
                {
                    dropDown.ShowDropDown();
                }
            }
            else
            {
                // A password-toggle icon with no listener does nothing here and returns false,
                // whereas Material's password toggle shows or hides the field's text.
                return false;
            }
            return true;
        }
    }

    /// <summary>The Material auto-complete field: AutoCompleteTextView with its drop-down.</summary>
    [Register("com.google.android.material.textfield.MaterialAutoCompleteTextView")]
    public class MaterialAutoCompleteTextView : AutoCompleteTextView
    {
        public MaterialAutoCompleteTextView(Context context) : base(context) { }
        public MaterialAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>In a drop-down menu field, a tap opens or closes the list, as Material's end icon does.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var handled = base.OnTouchEvent(e);
            if (e.Action == MotionEventActions.Up && Enabled && Parent?.Parent is TextInputLayout { EndIconMode: TextInputLayout.EndIconDropdownMenu } layout)
            {
                layout.PerformEndIconClick();
            }
            return handled;
        }
    }
}

namespace Google.Android.Material.Tabs
{
    using AndroidX.ViewPager2.Widget;
    using ViewPager = AndroidX.ViewPager.Widget.ViewPager;

    /// <summary>A row of tabs; the device selects one by tapping it.</summary>
    [Register("com.google.android.material.tabs.TabLayout")]
    public class TabLayout : FrameLayout
    {
        /// <summary>
        /// This layout is a FrameLayout, not the HorizontalScrollView that Material's TabLayout
        /// derives from, and it keeps only tab data, adding no tab views.
        /// </summary>
        private readonly List<Tab> tabs = new List<Tab>();
        private Tab selected;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TabCount => tabs.Count;
        public int SelectedTabPosition => selected?.Position ?? -1;

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;

        internal event Action<Tab> SelectedInternally;

        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            if (selected == null)
            {
                SelectTab(tab);
            }
        }

        public void RemoveAllTabs()
        {
            tabs.Clear();
            selected = null;
        }

        public void SelectTab(Tab tab)
        {
            if (tab == selected)
            {
                if (tab != null)
                {
                    TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                }
                return;
            }
            // No unselected event is raised for the tab that loses the selection, unlike
            // Material's TabLayout, which tells its listeners before announcing the new tab.
            selected = tab;
            if (tab != null)
            {
                SelectedInternally?.Invoke(tab);
                TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
            }
        }

        /// <summary>One tab per page of the pager, kept in step with the pager's current page.</summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            RemoveAllTabs();
            if (viewPager?.Adapter == null)
            {
                return;
            }
            for (int i = 0; i < viewPager.Adapter.Count; i++)
            {
                // These tabs get no text, while Material's TabLayout sets each tab's text to the
                // adapter's page title.
                AddTab(NewTab());
            }
            SelectTab(GetTabAt(viewPager.CurrentItem));
            SelectedInternally += tab => viewPager.CurrentItem = tab.Position;
            viewPager.PageSelected += (s, e) => SelectTab(GetTabAt(e.Position));
        }

        public class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent) { Parent = parent; }

            public TabLayout Parent { get; }
            public int Position { get; internal set; } = -1;
            public int IconResId { get; private set; }
            public string Text { get; private set; }
            public bool IsSelected => Parent.selected == this;

            public Tab SetIcon(int resId)
            {
                IconResId = resId;
                return this;
            }

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            /// <summary>The user taps the tab.</summary>
            public void Select() => Parent.SelectTab(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }

    /// <summary>Links a TabLayout with a ViewPager2: one tab per page, configured by the strategy.</summary>
    public class TabLayoutMediator : Java.Lang.Object
    {
        private readonly TabLayout tabLayout;
        private readonly ViewPager2 viewPager;
        private readonly ITabConfigurationStrategy strategy;

        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, ITabConfigurationStrategy tabConfigurationStrategy)
        {
            this.tabLayout = tabLayout;
            this.viewPager = viewPager;
            strategy = tabConfigurationStrategy;
        }

        public void Attach()
        {
            // Calling Attach a second time goes through here, whereas Material's mediator throws
            // IllegalStateException once attached. Nor are the tabs rebuilt later when the
            // adapter's data changes, as Material's mediator does by default.
            if (viewPager.Adapter == null)
            {
                throw new Java.Lang.IllegalStateException("TabLayoutMediator attached before ViewPager2 has an adapter");
            }
            tabLayout.RemoveAllTabs();
            for (int i = 0; i < viewPager.Adapter.ItemCount; i++)
            {
                var tab = tabLayout.NewTab();
                strategy.OnConfigureTab(tab, i);
                tabLayout.AddTab(tab);
            }
            tabLayout.SelectTab(tabLayout.GetTabAt(viewPager.CurrentItem));
            tabLayout.SelectedInternally += tab => viewPager.SetCurrentItem(tab.Position, true);
            viewPager.RegisterOnPageChangeCallback(new PageChange(tabLayout));
        }

        private class PageChange : ViewPager2.OnPageChangeCallback
        {
            private readonly TabLayout tabLayout;
            public PageChange(TabLayout tabLayout) { this.tabLayout = tabLayout; }
            public override void OnPageSelected(int position) => tabLayout.SelectTab(tabLayout.GetTabAt(position));
        }

        public interface ITabConfigurationStrategy : IJavaObject
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }
    }
}

namespace Google.Android.Material.Internal
{
    /// <summary>
    /// ObtainTintedStyledAttributes ignores the text appearance indices and makes no theme check,
    /// while Material's version throws when the context's theme does not meet the components'
    /// requirements.
    /// </summary>
    public static class ThemeEnforcement
    {
        /// <summary>The styled attributes of the given style, as the Material views read them.</summary>
        public static AndroidX.AppCompat.Widget.TintTypedArray ObtainTintedStyledAttributes(Context context, IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes, params int[] textAppearanceResIndices) =>
            AndroidX.AppCompat.Widget.TintTypedArray.ObtainStyledAttributes(context, set, attrs, defStyleAttr, defStyleRes);
    }
}

namespace Google.Android.Material.Resources
{
    public static class MaterialResources
    {
        /// <summary>The colour state list at the index of the attributes, or null.</summary>
        public static ColorStateList GetColorStateList(Context context, AndroidX.AppCompat.Widget.TintTypedArray attributes, int index) =>
            attributes.HasValue(index) ? attributes.GetColorStateList(index) : null;
    }
}
