// Stand-in for android.view, android.widget and android.text of Mono.Android: views keep what the code
// sets (text, visibility, checked, enabled, tag, colours) and raise their events when the device taps
// or types. Nothing is drawn or measured.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80,
        Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112,
    }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public class View : Java.Lang.Object
    {
        private Java.Lang.Object tag;
        private readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = -1;
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public bool Activated { get; set; }
        public bool IsFocused { get; private set; }
        public float Alpha { get; set; } = 1f;
        public float Elevation { get; set; }
        public string ContentDescription { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Width => 0;
        public int Height => 0;
        public int MeasuredHeight { get; private set; }
        public int MeasuredWidth { get; private set; }
        public Android.Graphics.Color? BackgroundColor { get; private set; }

        public Java.Lang.Object Tag { get => tag; set => tag = value; }
        public Java.Lang.Object GetTag(int key) => keyedTags.TryGetValue(key, out var v) ? v : null;
        public void SetTag(int key, Java.Lang.Object value) => keyedTags[key] = value;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        private IOnClickListener clickListener;
        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;

        public bool HasOnClickListeners => Click != null || clickListener != null;
        public bool HasOnLongClickListeners => LongClick != null;

        /// <summary>A tap: the click listeners run when the view is enabled.</summary>
        public virtual bool PerformClick()
        {
            if (!Enabled || (Click == null && clickListener == null))
            {
                return false;
            }
            OnPerformClick();
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }

        internal virtual void OnPerformClick() { }

        public virtual bool PerformLongClick()
        {
            if (!Enabled || LongClick == null)
            {
                return false;
            }
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public virtual void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;
        public void SetBackgroundResource(int resid) => Background = new Android.Graphics.Drawables.Drawable(resid);
        public void SetFitsSystemWindows(bool fitSystemWindows) { }
        public void RequestLayout() { }
        public void Invalidate() { }

        public bool RequestFocus()
        {
            IsFocused = true;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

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

        public IBinder WindowToken => null;

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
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

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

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
            }
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);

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
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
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
            public View ShownFor { get; private set; }

            public bool ShowSoftInput(View view, ShowFlags flags)
            {
                ShownFor = view;
                return true;
            }

            public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
            {
                ShownFor = null;
                return true;
            }
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextFlagCapSentences = 16384, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288,
        TextVariationEmailAddress = 32, TextVariationPassword = 128, TextVariationVisiblePassword = 144,
        NumberFlagDecimal = 8192, NumberFlagSigned = 4096, NumberVariationPassword = 16,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The device's clock setting; the device console can change it.</summary>
        public static bool DeviceUses24HourFormat { get; set; } = true;

        public static bool Is24HourFormat(Android.Content.Context context) => DeviceUses24HourFormat;
    }
}

namespace Android.Text.Method
{
    public class LinkMovementMethod : Java.Lang.Object
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Widget
{
    using Android.Views;
    using Android.Text;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetText(string value, BufferType type) => Text = value;

        public string Hint { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Android.Graphics.Color? TextColor { get; private set; }
        public int MaxLines { get; set; } = int.MaxValue;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key (or Enter) on this view, as the device sends it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            var args = new EditorActionEventArgs(true, actionId, e);
            EditorAction?.Invoke(this, args);
            return EditorAction != null && args.Handled;
        }

        public enum BufferType { Normal, Spannable, Editable }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public void SetSelection(int index) => SelectionStart = SelectionEnd = index;
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private bool isChecked;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        internal override void OnPerformClick() => Checked = !Checked;

        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            if (!base.PerformClick())
            {
                OnPerformClick();
            }
            return true;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public Android.Content.Res.ColorStateList ImageTintList { get; set; }

        public void SetImageResource(int resId) => Drawable = new Android.Graphics.Drawables.Drawable(resId);
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;

        public void SetImageBitmap(Android.Graphics.Bitmap bm)
        {
            Bitmap = bm;
            Drawable = null;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>The result of a filter pass of an adapter.</summary>
    public class Filter : Java.Lang.Object
    {
        protected virtual FilterResults PerformFiltering(Java.Lang.ICharSequence constraint) => new FilterResults();
        protected virtual void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results) { }

        public void InvokeFilter(string constraint)
        {
            var c = constraint == null ? null : new Java.Lang.String(constraint);
            PublishResults(c, PerformFiltering(c));
        }

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual long GetItemId(int position) => position;
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        internal event EventHandler DataSetChanged;
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly Context context;
        private readonly int resource;
        private readonly int textViewResourceId;
        private readonly IList<T> items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            items = objects;
        }

        public Context Context => context;
        public override int Count => items.Count;
        public T GetItem(int position) => items[position];
        public virtual Filter Filter => new Filter();

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(context) { Id = textViewResourceId != 0 ? textViewResourceId : Android.Resource.Id.Text1 };
            view.Text = items[position]?.ToString();
            return view;
        }
    }
}
