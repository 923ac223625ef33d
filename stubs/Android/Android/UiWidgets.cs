// Stand-in for android.widget of Mono.Android: widgets keep what the code sets and raise their events when
// the device taps or types; adapter views ask their adapters for their items. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using ICharSequence = Java.Lang.ICharSequence;

namespace Android.Widget
{
    using Android.Views;
    using Android.Text;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    /// <summary>
    /// A text view: its text (plain or styled), the text watchers and events Android sends on each
    /// change, and for an editable text the selection. The device types into it with TypeText.
    /// </summary>
    public class TextView : View, ITextOwner
    {
        private ICharSequence text = new Java.Lang.String(string.Empty);
        private readonly List<ITextWatcher> listeners = new List<ITextWatcher>();
        private int lastSelectionStart = -1;
        private int lastSelectionEnd = -1;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Whether the text is kept editable (EditText).</summary>
        protected virtual bool DefaultEditable => false;

        public virtual string Text
        {
            get => text.ToString();
            set => SetText(new Java.Lang.String(value ?? string.Empty), BufferType.Normal);
        }

        public ICharSequence TextFormatted
        {
            get => text;
            set => SetText(value ?? new Java.Lang.String(string.Empty), BufferType.Normal);
        }

        public IEditable EditableText => text as IEditable;

        public int Length() => text.Length();

        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetText(string value, BufferType type) => SetText(new Java.Lang.String(value ?? string.Empty), type);

        public void SetText(ICharSequence value, BufferType type)
        {
            int oldLength = text.Length();
            SendBeforeTextChanged(text, 0, oldLength, value.Length());
            if (text is SpannableStringBuilder old && old.owner == this)
            {
                old.owner = null;
            }
            if (DefaultEditable || type == BufferType.Editable || listeners.Count > 0)
            {
                var editable = new SpannableStringBuilder(value);
                text = editable;
                if (DefaultEditable)
                {
                    Selection.SetSelection(editable, 0);
                }
                editable.owner = this;
                lastSelectionStart = lastSelectionEnd = -1;
            }
            else if (value is ISpanned || type == BufferType.Spannable || MovementMethod != null)
            {
                text = new SpannableString(value);
            }
            else
            {
                text = new Java.Lang.String(value.ToString());
            }
            SendOnTextChanged(text, 0, oldLength, text.Length());
            if (text is SpannableStringBuilder e)
            {
                SendAfterTextChanged(e);
                CheckSelection(e);
            }
        }

        public void Append(string value)
        {
            if (text is IEditable editable)
            {
                editable.Append(value);
            }
            else
            {
                SetText(TextUtils.ConcatFormatted(text, new Java.Lang.String(value)), BufferType.Normal);
            }
        }

        public void AddTextChangedListener(ITextWatcher watcher)
        {
            listeners.Add(watcher);
            if (!(text is IEditable))
            {
                // As on Android, a text view with listeners keeps its text editable to report changes.
                var editable = new SpannableStringBuilder(text) { owner = this };
                text = editable;
            }
        }

        public void RemoveTextChangedListener(ITextWatcher watcher) => listeners.Remove(watcher);

        private void SendBeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
            foreach (var l in listeners.ToArray())
            {
                l.BeforeTextChanged(s, start, count, after);
            }
        }

        private void SendOnTextChanged(ICharSequence s, int start, int before, int count)
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnTextChanged(s, start, before, count);
            }
            OnTextChanged(s, start, before, count);
        }

        private void SendAfterTextChanged(IEditable s)
        {
            foreach (var l in listeners.ToArray())
            {
                l.AfterTextChanged(s);
            }
        }

        void ITextOwner.BeforeTextChanged(SpannableStringBuilder s, int start, int count, int after) => SendBeforeTextChanged(s, start, count, after);
        void ITextOwner.OnTextChanged(SpannableStringBuilder s, int start, int before, int count) => SendOnTextChanged(s, start, before, count);
        void ITextOwner.AfterTextChanged(SpannableStringBuilder s) => SendAfterTextChanged(s);
        void ITextOwner.SpansChanged(SpannableStringBuilder s) => CheckSelection(s);

        private void CheckSelection(SpannableStringBuilder s)
        {
            int start = Selection.GetSelectionStart(s);
            int end = Selection.GetSelectionEnd(s);
            if (start < 0 || (start == lastSelectionStart && end == lastSelectionEnd))
            {
                return;
            }
            lastSelectionStart = start;
            lastSelectionEnd = end;
            OnSelectionChanged(start, end);
        }

        protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter) { }

        protected virtual void OnSelectionChanged(int selStart, int selEnd) { }

        public int SelectionStart => Selection.GetSelectionStart(text);
        public int SelectionEnd => Selection.GetSelectionEnd(text);
        public bool HasSelection => SelectionStart >= 0 && SelectionEnd > 0 && SelectionStart != SelectionEnd;

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged
        {
            add => AddTextChangedListener(new EventWatcher(this, value, null, null));
            remove => listeners.RemoveAll(l => l is EventWatcher w && w.Before == value);
        }

        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add => AddTextChangedListener(new EventWatcher(this, null, value, null));
            remove => listeners.RemoveAll(l => l is EventWatcher w && w.On == value);
        }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged
        {
            add => AddTextChangedListener(new EventWatcher(this, null, null, value));
            remove => listeners.RemoveAll(l => l is EventWatcher w && w.After == value);
        }

        private sealed class EventWatcher : Java.Lang.Object, ITextWatcher
        {
            private readonly TextView view;

            public EventWatcher(TextView view, EventHandler<TextChangedEventArgs> before, EventHandler<TextChangedEventArgs> on, EventHandler<AfterTextChangedEventArgs> after)
            {
                this.view = view;
                Before = before;
                On = on;
                After = after;
            }

            public EventHandler<TextChangedEventArgs> Before { get; }
            public EventHandler<TextChangedEventArgs> On { get; }
            public EventHandler<AfterTextChangedEventArgs> After { get; }

            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) => Before?.Invoke(view, new TextChangedEventArgs(s, start, count, after));
            public void OnTextChanged(ICharSequence s, int start, int before, int count) => On?.Invoke(view, new TextChangedEventArgs(s, start, before, count));
            public void AfterTextChanged(IEditable s) => After?.Invoke(view, new AfterTextChangedEventArgs(s));
        }

        /// <summary>
        /// What the keyboard does when the user types: the selection is replaced by the text and the
        /// cursor goes after it. A text that is not editable is set as a whole.
        /// </summary>
        public void TypeText(string value)
        {
            if (text is IEditable editable && SelectionStart >= 0)
            {
                int start = System.Math.Min(SelectionStart, SelectionEnd);
                int end = System.Math.Max(SelectionStart, SelectionEnd);
                editable.Replace(start, end, value);
                Selection.SetSelection((ISpannable)text, start + value.Length);
            }
            else
            {
                Text = value;
            }
        }

        public string Hint { get; set; }
        public ICharSequence HintFormatted { get => Hint == null ? null : new Java.Lang.String(Hint); set => Hint = value?.ToString(); }
        public void SetHint(int resId) => Hint = Context.GetString(resId);
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Android.Graphics.Color? TextColor { get; private set; }
        public int MaxLines { get; set; } = int.MaxValue;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public Android.Graphics.Typeface Typeface { get; set; }
        public Layout Layout => new Layout(() => text);
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) => Typeface = Android.Graphics.Typeface.Create(tf, style);

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key (or Enter) on this view, as the device sends it.</summary>
        public virtual bool OnEditorAction(Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            var args = new EditorActionEventArgs(true, actionId, e);
            EditorAction?.Invoke(this, args);
            return EditorAction != null && args.Handled;
        }

        /// <summary>The context menu's text actions; the device has no clipboard of its own here, so only Select all is done.</summary>
        public virtual bool OnTextContextMenuItem(int id)
        {
            if (id == 0x0102001f /* android.R.id.selectAll */ && text is ISpannable s)
            {
                Selection.SetSelection(s, 0, s.Length());
                return true;
            }
            return false;
        }

        /// <summary>A key on a hardware keyboard: Del deletes, Enter adds a line or sends the editor action.</summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (text is IEditable editable && Enabled)
            {
                int start = System.Math.Min(SelectionStart, SelectionEnd);
                int end = System.Math.Max(SelectionStart, SelectionEnd);
                if (keyCode == Keycode.Del)
                {
                    if (start != end)
                    {
                        editable.Delete(start, end);
                        return true;
                    }
                    if (start > 0)
                    {
                        editable.Delete(start - 1, start);
                        return true;
                    }
                    return false;
                }
                if (keyCode == Keycode.Enter)
                {
                    if (InputType.HasFlag(InputTypes.TextFlagMultiLine))
                    {
                        TypeText("\n");
                        return true;
                    }
                    return OnEditorAction(ImeOptions, e);
                }
            }
            return base.OnKeyDown(keyCode, e);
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
        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override bool DefaultEditable => true;

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || start > Length() || stop < 0 || stop > Length())
            {
                throw new Java.Lang.RuntimeException("setSpan (" + start + " ... " + stop + ") ends beyond length " + Length());
            }
            Selection.SetSelection(EditableText, start, stop);
        }

        public void SelectAll() => SetSelection(0, Length());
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
