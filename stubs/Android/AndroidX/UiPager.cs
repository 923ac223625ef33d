// Stand-in for AndroidX ViewPager (with PagerAdapter) and ViewPager2 (with FragmentStateAdapter): the
// pager shows its current page (ViewPager2 through its inner RecyclerView, which binds that page),
// tells its callbacks when the page changes, and the device swipes with SwipeTo.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace AndroidX.ViewPager2.Widget
{
    public sealed class ViewPager2 : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;
        public const int OrientationHorizontal = 0;
        public const int OrientationVertical = 1;
        public const int OffscreenPageLimitDefault = -1;

        private readonly PagerRecyclerView recyclerView;
        private readonly PagerLayoutManager layoutManager;
        private readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();
        private IPageTransformer transformer;
        private int currentItem;
        private int offscreenPageLimit = OffscreenPageLimitDefault;

        public ViewPager2(Context context) : this(context, null) { }

        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            recyclerView = new PagerRecyclerView(context) { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
            layoutManager = new PagerLayoutManager(context, this);
            recyclerView.SetLayoutManager(layoutManager);
            AddView(recyclerView);
            Orientation = attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "orientation") == "vertical" ? OrientationVertical : OrientationHorizontal;
        }

        /// <summary>
        /// Orientation is only stored in this stub: the inner layout manager stays horizontal,
        /// unlike AndroidX, where setting a ViewPager2's orientation also changes its layout
        /// manager's orientation.
        /// </summary>
        public int Orientation { get; set; }
        public bool UserInputEnabled { get; set; } = true;
        public int ScrollState { get; private set; }
        public int CurrentItem => currentItem;

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                if (value < 1 && value != OffscreenPageLimitDefault)
                {
                    throw new Java.Lang.IllegalArgumentException("Offscreen page limit must be OFFSCREEN_PAGE_LIMIT_DEFAULT or a number > 0");
                }
                offscreenPageLimit = value;
                ShowCurrent();
            }
        }

        public RecyclerView.Widget.RecyclerView.Adapter Adapter
        {
            get => recyclerView.GetAdapter();
            set
            {
                currentItem = 0;
                layoutManager.Window(0);
                recyclerView.SetAdapter(value);
                // As on Android, the first layout selects the first page.
                if (value != null && value.ItemCount > 0)
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        if (Adapter == value)
                        {
                            DispatchSelected(currentItem);
                            Transform();
                        }
                    });
                }
            }
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);
        public void UnregisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Remove(callback);

        public void SetPageTransformer(IPageTransformer transformer)
        {
            this.transformer = transformer;
            Transform();
        }

        public void SetCurrentItem(int item) => SetCurrentItem(item, true);

        /// <summary>
        /// The move completes inside this call and OnPageScrolled reports only offset 0, unlike
        /// AndroidX, where a smooth scroll settles over later frames with fractional offsets before
        /// the state returns to idle.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var adapter = Adapter;
            if (adapter == null || adapter.ItemCount <= 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(item, adapter.ItemCount - 1));
            if (item == currentItem && ScrollState == ScrollStateIdle)
            {
                return;
            }
            currentItem = item;
            if (smoothScroll)
            {
                DispatchState(ScrollStateSettling);
            }
            DispatchSelected(item);
            ShowCurrent();
            if (smoothScroll)
            {
                DispatchState(ScrollStateIdle);
            }
        }

        /// <summary>A swipe by the device's finger to the page at item.</summary>
        public void SwipeTo(int item)
        {
            var adapter = Adapter;
            if (!UserInputEnabled || adapter == null || item < 0 || item >= adapter.ItemCount)
            {
                return;
            }
            DispatchState(ScrollStateDragging);
            DispatchState(ScrollStateSettling);
            if (item != currentItem)
            {
                currentItem = item;
                DispatchSelected(item);
                ShowCurrent();
            }
            DispatchState(ScrollStateIdle);
        }

        private void ShowCurrent()
        {
            layoutManager.Window(currentItem);
            recyclerView.GetLayoutManager()?.RequestLayout();
            foreach (var c in callbacks.ToArray())
            {
                c.OnPageScrolled(currentItem, 0, 0);
            }
            Transform();
        }

        private void Transform()
        {
            if (transformer == null)
            {
                return;
            }
            foreach (var holder in recyclerView.ShownHolders.ToArray())
            {
                transformer.TransformPage(holder.ItemView, holder.LayoutPosition - currentItem);
            }
        }

        private void DispatchState(int state)
        {
            ScrollState = state;
            foreach (var c in callbacks.ToArray())
            {
                c.OnPageScrollStateChanged(state);
            }
        }

        private void DispatchSelected(int position)
        {
            foreach (var c in callbacks.ToArray())
            {
                c.OnPageSelected(position);
            }
        }

        /// <summary>The pager's own list: its pages must fill it, as on Android.</summary>
        private sealed class PagerRecyclerView : RecyclerView.Widget.RecyclerView
        {
            public PagerRecyclerView(Context context) : base(context) { }

            public override void AddView(View child, int index)
            {
                var lp = child.LayoutParameters;
                if (lp == null || lp.Width != LayoutParams.MatchParent || lp.Height != LayoutParams.MatchParent)
                {
                    throw new Java.Lang.IllegalStateException("Pages must fill the whole ViewPager2 (use match_parent)");
                }
                base.AddView(child, index);
            }
        }

        /// <summary>Shows the current page and, with an offscreen limit, that many pages either side.</summary>
        private sealed class PagerLayoutManager : LinearLayoutManager
        {
            private readonly ViewPager2 pager;

            public PagerLayoutManager(Context context, ViewPager2 pager) : base(context, Horizontal, false) { this.pager = pager; }

            private int Limit => pager.offscreenPageLimit == OffscreenPageLimitDefault ? 0 : pager.offscreenPageLimit;

            public override int VisibleItemCount => 1 + 2 * Limit;

            public void Window(int current) => FirstPosition = current - Limit;

            public override void ScrollToPosition(int position) => pager.SetCurrentItem(position, false);
        }

        public interface IPageTransformer : Android.Runtime.IJavaObject
        {
            void TransformPage(View page, float position);
        }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
            public virtual void OnPageScrollStateChanged(int state) { }
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    using AndroidX.Fragment.App;

    public class FragmentViewHolder : RecyclerView.Widget.RecyclerView.ViewHolder
    {
        internal FragmentViewHolder(Android.Widget.FrameLayout container) : base(container) { }

        public Android.Widget.FrameLayout Container => (Android.Widget.FrameLayout)ItemView;
    }

    /// <summary>
    /// Pages that are fragments: a page's fragment is made by CreateFragment when the page is bound,
    /// added to the fragment manager into the page's frame, and removed when the page is recycled.
    /// </summary>
    public abstract class FragmentStateAdapter : RecyclerView.Widget.RecyclerView.Adapter
    {
        private readonly FragmentManager fragmentManager;
        private readonly Dictionary<long, Fragment> fragments = new Dictionary<long, Fragment>();

        protected FragmentStateAdapter(FragmentActivity fragmentActivity) : this(fragmentActivity.SupportFragmentManager) { }
        protected FragmentStateAdapter(Fragment fragment) : this(fragment.ChildFragmentManager) { }

        private FragmentStateAdapter(FragmentManager fragmentManager)
        {
            this.fragmentManager = fragmentManager;
            HasStableIds = true;
        }

        public abstract Fragment CreateFragment(int position);

        public override long GetItemId(int position) => position;

        public virtual bool ContainsItem(long itemId) => itemId >= 0 && itemId < ItemCount;

        public sealed override RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var container = new Android.Widget.FrameLayout(parent.Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Id = View.GenerateViewId(),
            };
            return new FragmentViewHolder(container);
        }

        public sealed override void OnBindViewHolder(RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var itemId = GetItemId(position);
            if (!fragments.ContainsKey(itemId))
            {
                fragments[itemId] = CreateFragment(position);
            }
            var container = ((FragmentViewHolder)holder).Container;
            if (container.Parent != null)
            {
                Place((FragmentViewHolder)holder);
            }
        }

        public sealed override void OnViewAttachedToWindow(Java.Lang.Object holder) => Place((FragmentViewHolder)holder);

        private void Place(FragmentViewHolder holder)
        {
            var itemId = holder.ItemId;
            if (!fragments.TryGetValue(itemId, out var fragment))
            {
                return;
            }
            var container = holder.Container;
            if (!fragment.IsAdded)
            {
                fragmentManager.BeginTransaction().Add(container.Id, fragment, "f" + itemId).CommitNow();
            }
            var view = fragment.View;
            if (view != null && view.Parent != container)
            {
                (view.Parent as ViewGroup)?.RemoveView(view);
                container.RemoveAllViews();
                container.AddView(view);
            }
        }

        /// <summary>
        /// The fragment is dropped here with no saved state, unlike AndroidX, where
        /// FragmentStateAdapter keeps a removed fragment's saved instance state and restores it
        /// when that item is bound again.
        /// </summary>
        public sealed override void OnViewRecycled(Java.Lang.Object holder)
        {
            var itemId = ((FragmentViewHolder)holder).ItemId;
            if (fragments.TryGetValue(itemId, out var fragment))
            {
                fragments.Remove(itemId);
                if (fragment.IsAdded)
                {
                    fragmentManager.BeginTransaction().Remove(fragment).CommitNow();
                }
            }
            ((FragmentViewHolder)holder).Container.RemoveAllViews();
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>The pages of a ViewPager: the pager asks for the pages it shows with InstantiateItem.</summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        /// <summary>
        /// Both methods throw Java.Lang.RuntimeException here; AndroidX throws
        /// UnsupportedOperationException, a subclass, so a catch for that exact type catches only
        /// the AndroidX one.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new Java.Lang.RuntimeException("Required method destroyItem was not overridden");
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual float GetPageWidth(int position) => 1f;

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A pager of views: the current page and the offscreen ones either side are instantiated by the
    /// adapter; the device swipes with SwipeTo.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private PagerAdapter adapter;
        private int currentItem;
        private int offscreenPageLimit = 1;
        private readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                offscreenPageLimit = Math.Max(1, value);
                Populate();
            }
        }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.DataSetChanged -= OnDataSetChanged;
                    adapter.StartUpdate(this);
                    foreach (var item in items.ToArray())
                    {
                        adapter.DestroyItem(this, item.Key, item.Value);
                    }
                    adapter.FinishUpdate(this);
                    items.Clear();
                }
                var old = adapter;
                adapter = value;
                currentItem = 0;
                if (adapter != null)
                {
                    adapter.DataSetChanged += OnDataSetChanged;
                    Populate();
                }
                AdapterChange?.Invoke(this, new AdapterChangeEventArgs(this, old, value));
            }
        }

        public event EventHandler<AdapterChangeEventArgs> AdapterChange;
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);
        public void ClearOnPageChangeListeners() => listeners.Clear();

        /// <summary>The view of the page on screen.</summary>
        public View CurrentPageView => items.TryGetValue(currentItem, out var o) ? Children.FirstOrDefault(c => adapter.IsViewFromObject(c, o)) : null;

        /// <summary>
        /// smoothScroll is ignored here: no scroll-state events and only a zero offset, unlike
        /// AndroidX, which settles a smooth scroll over later frames. With no pages made yet and
        /// item equal to the current item, OnPageSelected still fires here, where AndroidX
        /// dispatches it only when the item changes.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            if (item == currentItem && items.Count > 0)
            {
                return;
            }
            currentItem = item;
            Populate();
            foreach (var l in listeners.ToArray())
            {
                l.OnPageSelected(item);
            }
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            ScrolledTo(item);
        }

        /// <summary>A swipe by the device's finger to the page at item.</summary>
        public void SwipeTo(int item)
        {
            if (adapter == null || item < 0 || item >= adapter.Count)
            {
                return;
            }
            State(ScrollStateDragging);
            State(ScrollStateSettling);
            SetCurrentItem(item, true);
            State(ScrollStateIdle);
        }

        private void ScrolledTo(int item)
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnPageScrolled(item, 0, 0);
            }
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
        }

        private void State(int state)
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnPageScrollStateChanged(state);
            }
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(state));
        }

        /// <summary>
        /// Only PositionNone is acted on here: a page whose GetItemPosition gives a new position
        /// keeps its old place, unlike AndroidX, which moves it and makes the current item follow
        /// it.
        /// </summary>
        private void OnDataSetChanged(object sender, EventArgs e)
        {
            foreach (var item in items.ToArray())
            {
                var newPosition = adapter.GetItemPosition(item.Value);
                if (newPosition == PagerAdapter.PositionNone)
                {
                    adapter.StartUpdate(this);
                    adapter.DestroyItem(this, item.Key, item.Value);
                    adapter.FinishUpdate(this);
                    items.Remove(item.Key);
                }
            }
            currentItem = Math.Max(0, Math.Min(currentItem, adapter.Count - 1));
            Populate();
        }

        /// <summary>As Android's populate: the pages within the offscreen limit exist, the others are destroyed.</summary>
        private void Populate()
        {
            // Nothing here compares adapter.Count with the count seen before, unlike AndroidX,
            // which throws IllegalStateException when the adapter's contents changed without
            // NotifyDataSetChanged.
            if (adapter == null)
            {
                return;
            }
            int start = Math.Max(0, currentItem - offscreenPageLimit);
            int end = Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit);
            adapter.StartUpdate(this);
            foreach (var item in items.Where(i => i.Key < start || i.Key > end).ToArray())
            {
                adapter.DestroyItem(this, item.Key, item.Value);
                items.Remove(item.Key);
            }
            for (int p = start; p <= end; p++)
            {
                if (!items.ContainsKey(p))
                {
                    items[p] = adapter.InstantiateItem(this, p);
                }
            }
            if (items.TryGetValue(currentItem, out var current))
            {
                adapter.SetPrimaryItem(this, currentItem, current);
            }
            adapter.FinishUpdate(this);
        }

        public interface IOnPageChangeListener : Android.Runtime.IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class AdapterChangeEventArgs : EventArgs
        {
            public AdapterChangeEventArgs(ViewPager viewPager, PagerAdapter oldAdapter, PagerAdapter newAdapter)
            {
                ViewPager = viewPager;
                OldAdapter = oldAdapter;
                NewAdapter = newAdapter;
            }

            public ViewPager ViewPager { get; }
            public PagerAdapter OldAdapter { get; }
            public PagerAdapter NewAdapter { get; }
        }
    }
}
