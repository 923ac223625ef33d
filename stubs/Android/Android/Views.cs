// Stand-in for android.view, android.widget and android.text of Mono.Android: views keep what the code
// sets (text, visibility, checked, enabled, tag, colours) and raise their events when the device taps
// or types. Nothing is drawn or measured.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Animation
{
    public enum LayoutTransitionType { ChangeAppearing = 0, ChangeDisappearing = 1, Appearing = 2, Disappearing = 3, Changing = 4 }

    /// <summary>Which layout changes a view group animates (kept; nothing is animated).</summary>
    public class LayoutTransition : Java.Lang.Object
    {
        private readonly HashSet<LayoutTransitionType> enabled = new HashSet<LayoutTransitionType>
        {
            LayoutTransitionType.ChangeAppearing, LayoutTransitionType.ChangeDisappearing, LayoutTransitionType.Appearing, LayoutTransitionType.Disappearing,
        };

        public void EnableTransitionType(LayoutTransitionType transitionType) => enabled.Add(transitionType);
        public void DisableTransitionType(LayoutTransitionType transitionType) => enabled.Remove(transitionType);
        public bool IsTransitionTypeEnabled(LayoutTransitionType transitionType) => enabled.Contains(transitionType);
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80,
        Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112,
    }

    public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public class View : Java.Lang.Object
    {
        private Java.Lang.Object tag;
        private readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();

        public const int NoId = -1;

        /// <summary>
        /// The counter starts at 1 and Increment returns the new value, so the first id handed out
        /// is 2; Android's generateViewId hands out 1 first and wraps back to 1 before reaching the
        /// resource-id range.
        /// </summary>
        private static int nextGeneratedId = 1;

        /// <summary>A fresh id for a view made in code (below the range of resource ids).</summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId);

        public OverScrollMode OverScrollMode { get; set; }

        /// <summary>How far the content is scrolled; scroll views move it.</summary>
        public int ScrollX { get; protected set; }
        public int ScrollY { get; protected set; }

        public View(Context context)
        {
            Context = context;
            Clickable = ClickableByDefault;
            Focusable = FocusableByDefault;
        }

        /// <summary>Whether the kind of view takes the focus without being told (text fields do).</summary>
        protected virtual bool FocusableByDefault => false;

        /// <summary>Whether the kind of view takes taps without being told (buttons do).</summary>
        protected virtual bool ClickableByDefault => false;
        public View(Context context, IAttributeSet attrs) : this(context) { ReadAttributes(attrs); }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        /// <summary>
        /// The Java handle and its ownership are ignored, and the view is built on the application
        /// context.
        /// </summary>
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this(Android.App.Application.Context) { }

        /// <summary>The attributes a plain view reads from its layout element.</summary>
        private void ReadAttributes(IAttributeSet attrs)
        {
            if (attrs == null)
            {
                return;
            }
            string Attr(string name) => attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name);
            Id = XmlAttributeSet.IdOf(Attr("id"));
            if (Attr("visibility") is string visibility)
            {
                this.visibility = XmlAttributeSet.Visibility(visibility);
            }
            Enabled = XmlAttributeSet.Bool(Attr("enabled")) ?? true;
            Clickable = XmlAttributeSet.Bool(Attr("clickable")) ?? Clickable;
            LongClickable = XmlAttributeSet.Bool(Attr("longClickable")) ?? LongClickable;
            Focusable = XmlAttributeSet.Bool(Attr("focusable")) ?? Focusable;
            if (Attr("tag") is string tag)
            {
                Tag = XmlAttributeSet.Text(tag);
            }
            if (Attr("contentDescription") is string description)
            {
                ContentDescription = XmlAttributeSet.Text(description);
            }
        }

        /// <summary>Called when the inflater has made the view's children.</summary>
        protected internal virtual void OnFinishInflate() { }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = NoId;
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        private ViewStates visibility;

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RequestLayout();
                }
            }
        }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public bool IsFocused { get; private set; }
        public float Alpha { get; set; } = 1f;
        public float TranslationY { get; set; }
        public Android.Graphics.Drawables.Drawable Foreground { get; set; }
        public float Elevation { get; set; }
        public string ContentDescription { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>Nothing is measured: a root view fills the window, the views inside it have no size.</summary>
        public int Width => Parent == null ? Resources.DisplayMetrics.WidthPixels : 0;
        public int Height => Parent == null ? Resources.DisplayMetrics.HeightPixels : 0;
        public int MeasuredHeight { get; private set; }
        public int MeasuredWidth { get; private set; }
        public Android.Graphics.Color? BackgroundColor { get; private set; }

        public Java.Lang.Object Tag { get => tag; set => tag = value; }

        private EventHandler click;
        private EventHandler<LongClickEventArgs> longClick;

        public event EventHandler Click
        {
            add
            {
                // As in Xamarin, the event is the view's one click listener: it replaces a listener set before.
                clickListener = null;
                click += value;
                Clickable = true;
            }
            remove => click -= value;
        }

        public event EventHandler<LongClickEventArgs> LongClick
        {
            add
            {
                longClickListener = null;
                longClick += value;
                LongClickable = true;
            }
            remove => longClick -= value;
        }
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        private IOnClickListener clickListener;

        public void SetOnClickListener(IOnClickListener listener)
        {
            click = null;
            clickListener = listener;
            if (listener != null)
            {
                Clickable = true;
            }
        }

        public bool HasOnClickListeners => click != null || clickListener != null;

        public event EventHandler<TouchEventArgs> Touch;

        private IOnTouchListener touchListener;
        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        /// <summary>A touch on the view: the touch listeners first, then the view's own handling.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickable = Clickable || LongClickable;
            if (!Enabled)
            {
                return clickable;
            }
            // Any Up action clicks here, with or without a Down before it; Android clicks only on
            // an Up that ends a press it saw begin, and starts a long click when the press is
            // held.
            if (clickable && e.Action == MotionEventActions.Up)
            {
                PerformClick();
            }
            return clickable;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        private ViewTreeObserver viewTreeObserver;

        /// <summary>The observer of the whole tree the view is in (kept by its root).</summary>
        public ViewTreeObserver ViewTreeObserver => Parent is View p ? p.ViewTreeObserver : viewTreeObserver ??= new ViewTreeObserver();
        public bool HasOnLongClickListeners => longClick != null || longClickListener != null;

        private IOnLongClickListener longClickListener;

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            longClick = null;
            longClickListener = listener;
            if (listener != null)
            {
                LongClickable = true;
            }
        }

        /// <summary>The click listeners run (Android's performClick; whether the view is enabled is the caller's matter).</summary>
        public virtual bool PerformClick()
        {
            if (click == null && clickListener == null)
            {
                return false;
            }
            click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }

        public bool CallOnClick() => PerformClick();

        public virtual bool PerformLongClick()
        {
            if (longClickListener != null)
            {
                return longClickListener.OnLongClick(this);
            }
            if (longClick == null)
            {
                return false;
            }
            var args = new LongClickEventArgs(true);
            longClick(this, args);
            return args.Handled;
        }

        /// <summary>
        /// A tap on the view, as a finger gives it: the touch goes to the view, and when the view
        /// does not take it, to its parent, and so on up (a row of a list raises the item click).
        /// </summary>
        public bool Tap()
        {
            View child = null;
            for (var v = this; v != null; child = v, v = v.Parent as View)
            {
                if (v.HandleTap(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A long press on the view, passed up the same way as a tap.</summary>
        public bool LongTap()
        {
            View child = null;
            for (var v = this; v != null; child = v, v = v.Parent as View)
            {
                if (v.HandleLongTap(child))
                {
                    return true;
                }
            }
            return false;
        }

        internal virtual bool HandleTap(View child)
        {
            if (!DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0)))
            {
                return false;
            }
            DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0));
            return true;
        }

        internal virtual bool HandleLongTap(View child)
        {
            if (Enabled && LongClickable)
            {
                PerformLongClick();
                return true;
            }
            return Clickable || LongClickable;
        }

        public event EventHandler<UnhandledKeyEventEventArgs> UnhandledKeyEvent;

        /// <summary>A key: OnKeyDown or OnKeyUp, then the unhandled-key listeners if the view did not use it.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            var handled = e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
            if (!handled && UnhandledKeyEvent != null)
            {
                var args = new UnhandledKeyEventEventArgs(false, e);
                UnhandledKeyEvent(this, args);
                handled = args.Handled;
            }
            return handled;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// Only stores the values; Android also requests a layout when the padding changes.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Only records the colour and leaves Background as it was; Android sets the background to
        /// a colour drawable.
        /// </summary>
        public virtual void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;
        /// <summary>
        /// A resid of 0 still makes a drawable here, while Android takes 0 as removing the
        /// background.
        /// </summary>
        public void SetBackgroundResource(int resid) => Background = new Android.Graphics.Drawables.Drawable(resid);
        /// <summary>
        /// Empty: Android keeps the flag and lets the system window insets become the view's
        /// padding.
        /// </summary>
        public void SetFitsSystemWindows(bool fitSystemWindows) { }
        public void RequestLayout() => ViewTreeObserver.PostLayout();

        /// <summary>The part of the window not covered by the soft keyboard.</summary>
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect)
        {
            var metrics = Resources.DisplayMetrics;
            outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels - (Android.Views.InputMethods.InputMethodManager.KeyboardShown ? Android.Views.InputMethods.InputMethodManager.KeyboardHeight : 0));
        }

        /// <summary>The view takes the focus from the view of its tree that had it (when it can take focus).</summary>
        public bool RequestFocus()
        {
            if (!Focusable || !Enabled || Visibility != ViewStates.Visible)
            {
                return false;
            }
            if (IsFocused)
            {
                return true;
            }
            FindFocus(RootView)?.ClearFocus();
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        private static View FindFocus(View v)
        {
            if (v.IsFocused)
            {
                return v;
            }
            return v is ViewGroup g ? g.Children.Select(FindFocus).FirstOrDefault(f => f != null) : null;
        }

        public View FindFocus() => FindFocus(this);

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public bool Post(Action action) => new Handler(Looper.MainLooper).Post(action);
        public bool PostDelayed(Action action, long delayMillis) => new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);

        public View RootView => Parent is View p ? p.RootView : this;

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Always null here; on Android an attached view gives its window's token, and only a
        /// detached one gives null.
        /// </summary>
        public IBinder WindowToken => null;

        /// <summary>
        /// Takes the size of each spec whatever its mode; Android's default onMeasure gives the
        /// suggested minimum size when the mode is Unspecified.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }


        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public interface IOnLongClickListener : Android.Runtime.IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class UnhandledKeyEventEventArgs : EventArgs
        {
            public UnhandledKeyEventEventArgs(bool handled, KeyEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public KeyEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        IViewParent Parent { get; }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "animateLayoutChanges") == "true")
            {
                LayoutTransition = new Android.Animation.LayoutTransition();
            }
        }

        /// <summary>The animations of layout changes (android:animateLayoutChanges); nothing is animated here.</summary>
        public Android.Animation.LayoutTransition LayoutTransition { get; set; }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        /// <summary>
        /// A child without layout parameters keeps null here; Android gives it the group's default
        /// ones, wrap content for both sides.
        /// </summary>
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            RequestLayout();
            // An index past the end appends here; Android throws IndexOutOfBoundsException for it.
            if (index < 0 || index > children.Count)
            {
                children.Add(child);
            }
            else
            {
                children.Insert(index, child);
            }
        }

        public virtual void AddView(View child, int index, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child, index);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
                RequestLayout();
            }
        }


        /// <summary>
        /// Unlike RemoveView this requests no layout, so it posts no global layout pass; Android's
        /// removeAllViews requests one.
        /// </summary>
        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
            {
                c.Parent = null;
            }
            children.Clear();
        }

        /// <summary>The children, in order.</summary>
        public IReadOnlyList<View> Children => children;

        /// <summary>The layout parameters of a child, from the layout_* attributes of its element.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public override View FindViewById(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var c in children.ToArray())
            {
                var found = c.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = XmlAttributeSet.Dimension(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_width"));
                Height = XmlAttributeSet.Dimension(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_height"));
            }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                int Margin(string name) => XmlAttributeSet.Dimension(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name) ?? "0px");
                var all = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_margin");
                if (all != null)
                {
                    SetMargins(Margin("layout_margin"), Margin("layout_margin"), Margin("layout_margin"), Margin("layout_margin"));
                    return;
                }
                LeftMargin = Margin(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_marginStart") != null ? "layout_marginStart" : "layout_marginLeft");
                RightMargin = Margin(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_marginEnd") != null ? "layout_marginEnd" : "layout_marginRight");
                TopMargin = Margin("layout_marginTop");
                BottomMargin = Margin("layout_marginBottom");
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            /// <summary>
            /// Start and end are the same as left and right here; Android keeps them apart and
            /// resolves them by layout direction, so a right-to-left layout puts the start margin
            /// on the right.
            /// </summary>
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

    /// <summary>A touch at a point of a view.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float GetX() => x;
        public float GetY() => y;
        /// <summary>
        /// The raw coordinates are the view coordinates here; Android gives raw ones relative to
        /// the screen.
        /// </summary>
        public float RawX => x;
        public float RawY => y;
        public void Recycle() { }
    }

    /// <summary>The listeners of a view tree; the global layout listeners run after a layout pass is requested.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> globalLayout = new List<IOnGlobalLayoutListener>();
        private bool layoutPosted;

        /// <summary>
        /// Always true; Android's observer dies once its tree is merged into another, and its
        /// methods then throw.
        /// </summary>
        public bool IsAlive => true;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => globalLayout.Add(listener);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => globalLayout.Remove(listener);

        /// <summary>Runs the global layout listeners (a layout pass of the tree).</summary>
        public void DispatchOnGlobalLayout()
        {
            layoutPosted = false;
            foreach (var l in globalLayout.ToArray())
            {
                l.OnGlobalLayout();
            }
        }

        internal void PostLayout()
        {
            if (!layoutPosted && globalLayout.Count > 0)
            {
                layoutPosted = true;
                new Handler(Looper.MainLooper).Post(DispatchOnGlobalLayout);
            }
        }

        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Enter = 66, Back = 4, Del = 67 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    namespace InputMethods
    {
        [Flags]
        public enum ShowFlags { None = 0, Implicit = 1, Forced = 2 }

        [Flags]
        public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

        public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

        /// <summary>The soft keyboard: it only remembers whether it is shown and for which view.</summary>
        public class InputMethodManager : Java.Lang.Object
        {
            /// <summary>The height the keyboard takes when shown, in pixels.</summary>
            public const int KeyboardHeight = 900;

            private static View shownFor;

            public static bool KeyboardShown => shownFor != null;

            public View ShownFor { get => shownFor; private set => shownFor = value; }

            /// <summary>
            /// Flags are ignored and it always returns true; Android returns false when the view is
            /// not the one the input method serves.
            /// </summary>
            public bool ShowSoftInput(View view, ShowFlags flags)
            {
                ShownFor = view;
                view?.RequestLayout();
                return true;
            }

            /// <summary>
            /// The token and flags are ignored and the keyboard hides whatever it was shown for;
            /// Android hides it only when the token is that of the focused window.
            /// </summary>
            public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
            {
                ShownFor?.RequestLayout();
                ShownFor = null;
                return true;
            }
        }
    }
}
