// Stand-in for AndroidX RecyclerView: the list binds the items that its layout manager shows (a
// window of rows from the scroll position) through the adapter's OnCreateViewHolder and
// OnBindViewHolder, follows the adapter's change notifications item by item, recycles holders into a
// pool by view type, and tells its scroll listeners when the device scrolls. Nothing is measured:
// a row counts ItemHeight pixels high.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        /// <summary>The height a row counts for scrolling and bounds (nothing is measured).</summary>
        public const int ItemHeight = 100;

        private Adapter adapter;
        private LayoutManager layoutManager;
        private readonly List<ViewHolder> shown = new List<ViewHolder>();
        private readonly Dictionary<int, Stack<ViewHolder>> pool = new Dictionary<int, Stack<ViewHolder>>();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        private ItemAnimator itemAnimator = new DefaultItemAnimator();
        private bool inLayout;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var name = attrs?.GetAttributeValue(XmlAttributeSet.AppNs, "layoutManager");
            if (name != null)
            {
                CreateLayoutManager(context, name, attrs);
            }
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

        /// <summary>As Android does for app:layoutManager: a class name, ".Name" in the app's package, or a RecyclerView class.</summary>
        private void CreateLayoutManager(Context context, string name, IAttributeSet attrs)
        {
            name = name.Trim();
            if (name.StartsWith("."))
            {
                name = context.PackageName + name;
            }
            else if (!name.Contains('.'))
            {
                name = "androidx.recyclerview.widget." + name;
            }
            var type = ViewClasses.Resolve(name, typeof(LayoutManager)) ?? throw new Java.Lang.IllegalStateException("Unable to find LayoutManager " + name);
            var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet), typeof(int), typeof(int) });
            var manager = withAttrs != null
                ? (LayoutManager)withAttrs.Invoke(new object[] { context, attrs, 0, 0 })
                : (LayoutManager)Activator.CreateInstance(type, context);
            SetLayoutManager(manager);
        }

        public bool HasFixedSize { get; set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public bool LayoutSuppressed { get; private set; }
        public int ScrollState { get; private set; }

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null)
            {
                RecycleAll();
                pool.Clear();
                adapter.owners.Remove(this);
                adapter.OnDetachedFromRecyclerView(this);
            }
            adapter = value;
            if (adapter != null)
            {
                adapter.owners.Add(this);
                adapter.OnAttachedToRecyclerView(this);
            }
            layoutManager?.ResetScroll();
            Relayout();
        }

        /// <summary>Swaps the adapter (the views of the old one are recycled).</summary>
        public void SwapAdapter(Adapter value, bool removeAndRecycleExistingViews) => SetAdapter(value);

        public LayoutManager GetLayoutManager() => layoutManager;

        public void SetLayoutManager(LayoutManager value)
        {
            if (layoutManager == value)
            {
                return;
            }
            RecycleAll();
            if (layoutManager != null)
            {
                layoutManager.owner = null;
            }
            layoutManager = value;
            if (layoutManager != null)
            {
                layoutManager.owner = this;
            }
            Relayout();
        }

        public ItemAnimator GetItemAnimator() => itemAnimator;
        /// <summary>
        /// The animator is only stored: this stub never runs item animations on insert, remove,
        /// move or change, unlike AndroidX, where the item animator animates those changes.
        /// </summary>
        public void SetItemAnimator(ItemAnimator animator) => itemAnimator = animator;

        /// <summary>
        /// Decorations are only kept in a list: Relayout never calls OnDraw, OnDrawOver or
        /// GetItemOffsets, so offsets do not shift rows here, unlike AndroidX, where decorations
        /// draw and add their offsets to each child's bounds.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public void RemoveItemDecoration(ItemDecoration decor) => decorations.Remove(decor);
        public int ItemDecorationCount => decorations.Count;
        public ItemDecoration GetItemDecorationAt(int index) => decorations[index];

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => scrollListeners.Remove(listener);
        public void ClearOnScrollListeners() => scrollListeners.Clear();

        /// <summary>Layout is done at once here, so suppressing it only records the wish.</summary>
        public void SuppressLayout(bool suppress) => LayoutSuppressed = suppress;

        public void StopScroll()
        {
            if (ScrollState != ScrollStateIdle)
            {
                SetScrollState(ScrollStateIdle);
            }
        }

        private void SetScrollState(int state)
        {
            ScrollState = state;
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrollStateChanged(this, state);
            }
        }

        private void DispatchOnScrolled(int dx, int dy)
        {
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrolled(this, dx, dy);
            }
        }

        /// <summary>Makes the item visible: the window moves just enough to show it.</summary>
        public virtual void ScrollToPosition(int position)
        {
            layoutManager?.ScrollToPosition(position);
        }

        public virtual void SmoothScrollToPosition(int position)
        {
            // The window jumps to the item at once, with settling then idle reported around the
            // jump, whereas AndroidX animates a smooth scroll over several frames before going
            // idle.
            SetScrollState(ScrollStateSettling);
            ScrollToPosition(position);
            SetScrollState(ScrollStateIdle);
        }

        /// <summary>A scroll by the device's finger: dy pixels, ItemHeight to a row.</summary>
        public virtual void ScrollBy(int x, int y)
        {
            if (layoutManager == null || adapter == null)
            {
                return;
            }
            // The x distance is ignored and the scroll state goes to dragging and back to idle,
            // unlike AndroidX, where ScrollBy scrolls along either axis the layout manager
            // supports and does not change the scroll state.
            SetScrollState(ScrollStateDragging);
            int before = layoutManager.FirstPosition;
            // The window moves only in whole rows, with the division truncating toward zero: y =
            // 250 with ItemsPerRow 3 moves FirstPosition by 2 rows, that is 6 items, and any y
            // below 100 does not move it at all, unlike AndroidX's pixel-exact scrolling.
            layoutManager.FirstPosition = before + y / ItemHeight * layoutManager.ItemsPerRow;
            Relayout(false);
            int moved = (layoutManager.FirstPosition - before) / layoutManager.ItemsPerRow * ItemHeight;
            DispatchOnScrolled(0, moved);
            SetScrollState(ScrollStateIdle);
        }

        public int ComputeVerticalScrollOffset() => layoutManager == null ? 0 : layoutManager.FirstPosition / layoutManager.ItemsPerRow * ItemHeight;
        public int ComputeVerticalScrollRange() => adapter == null || layoutManager == null ? 0 : (adapter.ItemCount + layoutManager.ItemsPerRow - 1) / layoutManager.ItemsPerRow * ItemHeight;

        public ViewHolder FindViewHolderForAdapterPosition(int position) => shown.FirstOrDefault(h => h.position == position && !h.removed);
        public ViewHolder FindViewHolderForLayoutPosition(int position) => FindViewHolderForAdapterPosition(position);
        public ViewHolder FindViewHolderForItemId(long id) => shown.FirstOrDefault(h => h.ItemId == id);

        public ViewHolder GetChildViewHolder(View child) => child == null ? null : shown.FirstOrDefault(h => h.ItemView == child);
        public ViewHolder FindContainingViewHolder(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    return GetChildViewHolder(v);
                }
            }
            return null;
        }

        public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;
        public int GetChildLayoutPosition(View child) => GetChildAdapterPosition(child);

        /// <summary>The bounds of a row in the plain grid of the window (ItemHeight high, rows one under the other).</summary>
        public void GetDecoratedBoundsWithMargins(View view, Android.Graphics.Rect outBounds)
        {
            var holder = GetChildViewHolder(view);
            int row = holder == null || layoutManager == null ? 0 : (holder.position - layoutManager.FirstPosition) / layoutManager.ItemsPerRow;
            outBounds.Set(0, row * ItemHeight, Width, (row + 1) * ItemHeight);
        }

        /// <summary>The holders of the rows the list shows, in order.</summary>
        public IReadOnlyList<ViewHolder> ShownHolders => shown;

        private void Recycle(ViewHolder holder)
        {
            holder.removed = false;
            holder.invalid = false;
            adapter?.OnViewDetachedFromWindow(holder);
            adapter?.OnViewRecycled(holder);
            holder.position = NoPosition;
            holder.owner = null;
            if (!pool.TryGetValue(holder.ItemViewType, out var stack))
            {
                pool[holder.ItemViewType] = stack = new Stack<ViewHolder>();
            }
            stack.Push(holder);
        }

        private void RecycleAll()
        {
            foreach (var h in shown.ToArray())
            {
                Recycle(h);
            }
            shown.Clear();
            RemoveAllViews();
        }

        internal void ItemsChanged(int start, int count)
        {
            foreach (var h in shown.Where(h => h.position >= start && h.position < start + count))
            {
                h.invalid = true;
            }
            Relayout();
        }

        /// <summary>A list as high as its content (in a scroll view) lays out all its rows and never scrolls.</summary>
        private bool WrapsContent => LayoutParameters?.Height == ViewGroup.LayoutParams.WrapContent;

        internal void ItemsInserted(int start, int count)
        {
            foreach (var h in shown.Where(h => h.position >= start))
            {
                h.position += count;
            }
            if (layoutManager != null && shown.Count > 0 && start <= layoutManager.FirstPosition && !WrapsContent)
            {
                // As on Android, the item the window is anchored on stays in view.
                layoutManager.FirstPosition += count;
            }
            Relayout();
        }

        internal void ItemsRemoved(int start, int count)
        {
            foreach (var h in shown)
            {
                if (h.position >= start + count)
                {
                    h.position -= count;
                }
                else if (h.position >= start)
                {
                    h.removed = true;
                }
            }
            if (layoutManager != null)
            {
                if (layoutManager.FirstPosition >= start + count)
                {
                    layoutManager.FirstPosition -= count;
                }
                else if (layoutManager.FirstPosition > start)
                {
                    layoutManager.FirstPosition = start;
                }
            }
            Relayout();
        }

        internal void ItemMoved(int from, int to)
        {
            foreach (var h in shown)
            {
                if (h.position == from)
                {
                    h.position = to;
                }
                else if (from < to && h.position > from && h.position <= to)
                {
                    h.position--;
                }
                else if (from > to && h.position >= to && h.position < from)
                {
                    h.position++;
                }
            }
            Relayout();
        }

        internal void DataSetChanged()
        {
            foreach (var h in shown)
            {
                h.invalid = true;
            }
            Relayout();
        }

        private bool layoutRequested;

        /// <summary>
        /// Asks for a layout pass, which runs on the UI thread after the current message, as Android
        /// lays out on the next frame: the adapter is asked for its items then, not while it is set.
        /// </summary>
        internal void Relayout()
        {
            if (layoutRequested)
            {
                return;
            }
            layoutRequested = true;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                layoutRequested = false;
                Relayout(true);
            });
        }

        /// <summary>
        /// Binds the window: holders that left it are recycled, changed ones are bound again, new
        /// positions get a holder from the pool or from OnCreateViewHolder; then the rows become the
        /// children in order. A change of the shown range is reported as a scroll of 0, 0.
        /// </summary>
        private void Relayout(bool reportRangeChange)
        {
            if (inLayout)
            {
                return;
            }
            inLayout = true;
            try
            {
                int oldFirst = shown.Count > 0 ? shown.Min(h => h.position) : NoPosition;
                int oldLast = shown.Count > 0 ? shown.Max(h => h.position) : NoPosition;
                int count = adapter?.ItemCount ?? 0;
                if (adapter == null || layoutManager == null)
                {
                    RecycleAll();
                    return;
                }
                layoutManager.Clamp(count);
                int first = WrapsContent ? 0 : layoutManager.FirstPosition;
                int end = WrapsContent ? count : (int)Math.Min(count, (long)first + layoutManager.VisibleItemCount);

                var attached = new List<ViewHolder>();
                var keep = new List<ViewHolder>();
                foreach (var h in shown)
                {
                    if (h.removed || h.position < first || h.position >= end || (h.invalid && adapter.GetItemViewType(h.position) != h.ItemViewType))
                    {
                        Recycle(h);
                    }
                    else
                    {
                        keep.Add(h);
                    }
                }
                shown.Clear();
                for (int p = first; p < end; p++)
                {
                    var holder = keep.FirstOrDefault(h => h.position == p);
                    if (holder != null && !holder.invalid)
                    {
                        shown.Add(holder);
                        continue;
                    }
                    if (holder == null)
                    {
                        int type = adapter.GetItemViewType(p);
                        holder = pool.TryGetValue(type, out var stack) && stack.Count > 0 ? stack.Pop() : adapter.CreateViewHolder(this, type);
                        attached.Add(holder);
                    }
                    holder.position = p;
                    holder.owner = this;
                    holder.invalid = false;
                    shown.Add(holder);
                    adapter.BindViewHolder(holder, p);
                }
                RemoveAllViews();
                foreach (var h in shown)
                {
                    if (h.ItemView.Parent is ViewGroup other)
                    {
                        other.RemoveView(h.ItemView);
                    }
                    AddView(h.ItemView);
                }
                foreach (var h in attached)
                {
                    adapter.OnViewAttachedToWindow(h);
                }
                int newFirst = shown.Count > 0 ? shown[0].position : NoPosition;
                int newLast = shown.Count > 0 ? shown[shown.Count - 1].position : NoPosition;
                if (reportRangeChange && (newFirst != oldFirst || newLast != oldLast))
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => DispatchOnScrolled(0, 0));
                }
            }
            finally
            {
                inLayout = false;
            }
        }

        public class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> owners = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoId;
            /// <summary>
            /// The flag can be changed at any time here, while AndroidX throws
            /// IllegalStateException if stable ids are changed while the adapter has registered
            /// observers.
            /// </summary>
            public bool HasStableIds { get; set; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }

            public const long NoId = -1;

            internal ViewHolder CreateViewHolder(RecyclerView parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType) ?? throw new Java.Lang.IllegalStateException("OnCreateViewHolder returned null");
                if (holder.ItemView.Parent != null)
                {
                    throw new Java.Lang.IllegalStateException("ViewHolder views must not be attached when created. Ensure that you are not passing 'true' to the attachToRoot parameter of LayoutInflater.inflate(..., boolean attachToRoot)");
                }
                holder.ItemViewType = viewType;
                return holder;
            }

            internal void BindViewHolder(ViewHolder holder, int position)
            {
                holder.ItemId = HasStableIds ? GetItemId(position) : NoId;
                // The payload list is always empty, so the three-argument OnBindViewHolder never
                // sees the payloads given to NotifyItemChanged, unlike AndroidX, which passes them
                // on for a partial bind.
                OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            private void Each(Action<RecyclerView> action)
            {
                foreach (var rv in owners.ToArray())
                {
                    action(rv);
                }
            }

            public void NotifyDataSetChanged() => Each(rv => rv.DataSetChanged());
            public void NotifyItemChanged(int position) => Each(rv => rv.ItemsChanged(position, 1));
            /// <summary>
            /// The payload is dropped and the item is simply marked invalid and rebound in full.
            /// </summary>
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Each(rv => rv.ItemsChanged(position, 1));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Each(rv => rv.ItemsChanged(positionStart, itemCount));
            public void NotifyItemInserted(int position) => Each(rv => rv.ItemsInserted(position, 1));
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Each(rv => rv.ItemsInserted(positionStart, itemCount));
            public void NotifyItemRemoved(int position) => Each(rv => rv.ItemsRemoved(position, 1));
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Each(rv => rv.ItemsRemoved(positionStart, itemCount));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Each(rv => rv.ItemMoved(fromPosition, toPosition));
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int position = NoPosition;
            internal RecyclerView owner;
            internal bool invalid;
            internal bool removed;

            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
            public long ItemId { get; internal set; } = Adapter.NoId;
            public int AdapterPosition => owner == null || removed ? NoPosition : position;
            public int BindingAdapterPosition => AdapterPosition;
            public int AbsoluteAdapterPosition => AdapterPosition;
            public int LayoutPosition => owner == null ? NoPosition : position;
            public int OldPosition => NoPosition;
            public bool IsRecyclable { get; private set; } = true;
            /// <summary>
            /// The flag is only recorded: Recycle pools every holder whatever its value, unlike
            /// AndroidX, which keeps a holder marked not recyclable out of the recycled pool.
            /// </summary>
            public void SetIsRecyclable(bool recyclable) => IsRecyclable = recyclable;
        }

        /// <summary>
        /// Where the list's window is: FirstPosition is the scroll position, VisibleItemCount how many
        /// items a screen holds. A plain layout manager shows every item.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView owner;
            private int firstPosition;

            public virtual int VisibleItemCount => int.MaxValue;
            public virtual int ItemsPerRow => 1;

            internal int FirstPosition
            {
                get => firstPosition;
                set => firstPosition = Math.Max(0, value);
            }

            internal void ResetScroll() => firstPosition = 0;

            internal void Clamp(int count)
            {
                int max = Math.Max(0, count - VisibleItemCount);
                max = max / ItemsPerRow * ItemsPerRow + (max % ItemsPerRow == 0 ? 0 : ItemsPerRow);
                firstPosition = Math.Min(firstPosition, max);
                firstPosition -= firstPosition % ItemsPerRow;
            }

            public int ItemCount => owner?.adapter?.ItemCount ?? 0;
            public int ChildCount => owner?.ChildCount ?? 0;
            public View GetChildAt(int index) => owner?.GetChildAt(index);
            public View FindViewByPosition(int position) => owner?.FindViewHolderForAdapterPosition(position)?.ItemView;
            public int GetPosition(View view) => owner?.GetChildViewHolder(view)?.LayoutPosition ?? NoPosition;

            public virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            public virtual bool CanScrollVertically() => true;
            public virtual bool CanScrollHorizontally() => false;

            /// <summary>The window moves just enough for the item to show.</summary>
            public virtual void ScrollToPosition(int position)
            {
                if (owner == null)
                {
                    return;
                }
                if (position < firstPosition)
                {
                    FirstPosition = position;
                }
                else if (VisibleItemCount != int.MaxValue && position >= firstPosition + VisibleItemCount)
                {
                    FirstPosition = position - VisibleItemCount + 1;
                }
                owner.Relayout();
            }

            public void RequestLayout() => owner?.Relayout();
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Android.Graphics.Canvas c, RecyclerView parent, State state) { }
            public virtual void OnDrawOver(Android.Graphics.Canvas c, RecyclerView parent, State state) { }
            public virtual void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public class State : Java.Lang.Object
        {
            public int ItemCount { get; internal set; }
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
            public virtual bool CanReuseUpdatedViewHolder(ViewHolder viewHolder) => true;
            public long AddDuration { get; set; } = 120;
            public long RemoveDuration { get; set; } = 120;
            public long MoveDuration { get; set; } = 250;
            public long ChangeDuration { get; set; } = 250;
        }
    }

    public abstract class SimpleItemAnimator : RecyclerView.ItemAnimator
    {
        public bool SupportsChangeAnimations { get; set; } = true;
    }

    public class DefaultItemAnimator : SimpleItemAnimator
    {
        public override bool CanReuseUpdatedViewHolder(RecyclerView.ViewHolder viewHolder) => !SupportsChangeAnimations || base.CanReuseUpdatedViewHolder(viewHolder);
    }

    /// <summary>Items one under the other (or side by side); a screen holds VisibleRows rows.</summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        /// <summary>How many rows a screen holds on the device stand-in.</summary>
        public const int VisibleRows = 10;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context, attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "orientation") == "horizontal" ? Horizontal : Vertical,
                  attrs?.GetAttributeValue(XmlAttributeSet.AppNs, "reverseLayout") == "true")
        {
            StackFromEnd = attrs?.GetAttributeValue(XmlAttributeSet.AppNs, "stackFromEnd") == "true";
        }

        public int Orientation { get; set; }
        /// <summary>
        /// ReverseLayout and StackFromEnd are stored but never used by Relayout, which always fills
        /// the window from FirstPosition forward, unlike AndroidX, where they reverse or
        /// bottom-anchor the layout.
        /// </summary>
        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }

        public override int VisibleItemCount => VisibleRows * ItemsPerRow;

        public override bool CanScrollVertically() => Orientation == Vertical;
        public override bool CanScrollHorizontally() => Orientation == Horizontal;

        private int LastShown => owner == null || owner.ShownHolders.Count == 0 ? RecyclerView.NoPosition : owner.ShownHolders[owner.ShownHolders.Count - 1].LayoutPosition;
        private int FirstShown => owner == null || owner.ShownHolders.Count == 0 ? RecyclerView.NoPosition : owner.ShownHolders[0].LayoutPosition;

        public int FindFirstVisibleItemPosition() => FirstShown;
        public int FindLastVisibleItemPosition() => LastShown;
        /// <summary>
        /// Every shown holder counts as fully visible, so the "completely visible" queries return
        /// the same positions as the plain visible ones, unlike AndroidX, which leaves out partly
        /// clipped items.
        /// </summary>
        public int FindFirstCompletelyVisibleItemPosition() => FirstShown;
        public int FindLastCompletelyVisibleItemPosition() => LastShown;

        public void ScrollToPositionWithOffset(int position, int offset)
        {
            // The offset is ignored, and the item becomes the first of the window, clamped at the
            // next layout, whereas AndroidX places the item at that pixel offset from the start
            // edge.
            FirstPosition = position;
            RequestLayout();
        }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private int spanCount;

        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SpanCount = int.TryParse(attrs?.GetAttributeValue(XmlAttributeSet.AppNs, "spanCount"), out var n) ? n : 1;
        }

        public int SpanCount
        {
            get => spanCount;
            set
            {
                if (value < 1)
                {
                    throw new Java.Lang.IllegalArgumentException("Span count should be at least 1. Provided " + value);
                }
                if (spanCount != value)
                {
                    spanCount = value;
                    RequestLayout();
                }
            }
        }

        public override int ItemsPerRow => spanCount;
    }

    /// <summary>
    /// Drag and swipe on a list's rows. The device drags with Drag(from, to): the callback hears the
    /// drag start, one OnMove a step, then the end, as on Android.
    /// </summary>
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;
        public const int Start = 16;
        public const int End = 32;
        public const int ActionStateIdle = 0;
        public const int ActionStateSwipe = 1;
        public const int ActionStateDrag = 2;

        private readonly Callback callback;
        private RecyclerView recyclerView;

        public ItemTouchHelper(Callback callback) { this.callback = callback; }

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            this.recyclerView?.RemoveItemDecoration(this);
            this.recyclerView = recyclerView;
            recyclerView?.AddItemDecoration(this);
        }

        public void StartDrag(RecyclerView.ViewHolder viewHolder) => callback.OnSelectedChanged(viewHolder, ActionStateDrag);

        /// <summary>A long press on the row at from, dragged to the place of the row at to.</summary>
        public bool Drag(int from, int to)
        {
            var holder = recyclerView?.FindViewHolderForAdapterPosition(from);
            if (holder == null || !callback.IsLongPressDragEnabled)
            {
                return false;
            }
            int dragFlags = (callback.GetMovementFlags(recyclerView, holder) >> 16) & 0xFF;
            int direction = recyclerView.GetLayoutManager() is LinearLayoutManager l && l.Orientation == LinearLayoutManager.Horizontal && !(l is GridLayoutManager)
                ? (to > from ? Right : Left)
                : (to > from ? Down : Up);
            if (recyclerView.GetLayoutManager() is GridLayoutManager || recyclerView.GetLayoutManager()?.GetType().Name == "FlexboxLayoutManager")
            {
                direction |= to > from ? Right | Down : Left | Up;
            }
            if ((dragFlags & direction) == 0)
            {
                return false;
            }
            callback.OnSelectedChanged(holder, ActionStateDrag);
            int step = to > from ? 1 : -1;
            for (int p = from; p != to; p += step)
            {
                var target = recyclerView.FindViewHolderForAdapterPosition(holder.AdapterPosition + step);
                if (target == null || !callback.OnMove(recyclerView, holder, target))
                {
                    break;
                }
            }
            callback.OnSelectedChanged(null, ActionStateIdle);
            callback.ClearView(recyclerView, holder);
            return true;
        }

        /// <summary>A swipe of the row at position in the given direction.</summary>
        public bool Swipe(int position, int direction)
        {
            var holder = recyclerView?.FindViewHolderForAdapterPosition(position);
            if (holder == null || !callback.IsItemViewSwipeEnabled || (((callback.GetMovementFlags(recyclerView, holder) >> 8) & 0xFF) & direction) == 0)
            {
                return false;
            }
            callback.OnSelectedChanged(holder, ActionStateSwipe);
            callback.OnSwiped(holder, direction);
            callback.OnSelectedChanged(null, ActionStateIdle);
            callback.ClearView(recyclerView, holder);
            return true;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual bool IsLongPressDragEnabled => true;
            public virtual bool IsItemViewSwipeEnabled => true;
            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }

            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                MakeFlag(ActionStateIdle, swipeFlags | dragFlags) | MakeFlag(ActionStateSwipe, swipeFlags) | MakeFlag(ActionStateDrag, dragFlags);

            public static int MakeFlag(int actionState, int directions) => directions << (actionState * 8);
        }
    }
}
