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
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { ReadTextAttributes(attrs); }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { ReadTextAttributes(attrs); }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { ReadTextAttributes(attrs); }
        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void ReadTextAttributes(IAttributeSet attrs)
        {
            if (attrs == null)
            {
                return;
            }
            string Attr(string name) => attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name);
            if (Attr("inputType") is string inputType)
            {
                InputType = InputTypeOf(inputType);
            }
            // Only the part before the first '|' is read, with "action" removed, so
            // "actionDone|flagNoExtractUi" gives ImeAction.Done and the flags are dropped, unlike
            // Android, which keeps the flag bits in imeOptions.
            if (Attr("imeOptions") is string ime && Enum.TryParse<Android.Views.InputMethods.ImeAction>(ime.Split('|')[0].Replace("action", string.Empty), true, out var action))
            {
                ImeOptions = action;
            }
            if (Attr("hint") is string hint)
            {
                Hint = XmlAttributeSet.Text(hint);
            }
            if (int.TryParse(Attr("maxLines"), out var maxLines))
            {
                MaxLines = maxLines;
            }
            SetText(new Java.Lang.String(XmlAttributeSet.Text(Attr("text")) ?? string.Empty), BufferType.Normal);
        }

        /// <summary>
        /// Only the names listed below are known; any other, such as "textUri" or "textPersonName",
        /// adds nothing, unlike Android, which maps each inputType name to its class and variation
        /// bits.
        /// </summary>
        private static InputTypes InputTypeOf(string value)
        {
            var result = InputTypes.Null;
            foreach (var part in value.Split('|'))
            {
                result |= part switch
                {
                    "text" => InputTypes.ClassText,
                    "textCapSentences" => InputTypes.ClassText | InputTypes.TextFlagCapSentences,
                    "textMultiLine" => InputTypes.ClassText | InputTypes.TextFlagMultiLine,
                    "textNoSuggestions" => InputTypes.ClassText | InputTypes.TextFlagNoSuggestions,
                    "textEmailAddress" => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
                    "textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
                    "textVisiblePassword" => InputTypes.ClassText | InputTypes.TextVariationVisiblePassword,
                    "number" => InputTypes.ClassNumber,
                    "numberDecimal" => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
                    "numberSigned" => InputTypes.ClassNumber | InputTypes.NumberFlagSigned,
                    "numberPassword" => InputTypes.ClassNumber | InputTypes.NumberVariationPassword,
                    "phone" => InputTypes.ClassPhone,
                    "datetime" or "date" or "time" => InputTypes.ClassDatetime,
                    _ => InputTypes.Null,
                };
            }
            return result;
        }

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
            if (keyListener != null)
            {
                value = keyListener.Filter(value);
            }
            if (text is IEditable editable && SelectionStart >= 0)
            {
                int start = System.Math.Min(SelectionStart, SelectionEnd);
                int end = System.Math.Max(SelectionStart, SelectionEnd);
                editable.Replace(start, end, value);
                // A listener may have set another text meanwhile (a PIN field that clears itself).
                if (text == editable && start + value.Length <= editable.Length())
                {
                    Selection.SetSelection(editable, start + value.Length);
                }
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
        /// <summary>The text colours (the theme's default colour until the code sets one).</summary>
        public Android.Content.Res.ColorStateList TextColors { get; private set; } = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black);
        public int CurrentTextColor => TextColors.DefaultColor;
        public Android.Graphics.Color? TextColor { get; private set; }
        public int MaxWidth { get; private set; } = int.MaxValue;
        public float ShadowRadius { get; private set; }
        public Android.Content.Res.ColorStateList CompoundDrawableTintList { get; set; }

        /// <summary>The drawables at the left, top, right and bottom of the text.</summary>
        public Android.Graphics.Drawables.Drawable[] GetCompoundDrawables() => (Android.Graphics.Drawables.Drawable[])compoundDrawables.Clone();

        private Android.Graphics.Drawables.Drawable[] compoundDrawables = new Android.Graphics.Drawables.Drawable[4];

        public void SetCompoundDrawables(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom) =>
            compoundDrawables = new[] { left, top, right, bottom };

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) =>
            compoundDrawables = new[] { left, top, right, bottom }.Select(id => id == 0 ? null : new Android.Graphics.Drawables.Drawable(id)).ToArray();

        public void SetMaxWidth(int maxPixels) => MaxWidth = maxPixels;
        /// <summary>
        /// Only the radius is kept and dx, dy and color are ignored, unlike Android, which stores
        /// the whole shadow layer.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Android.Graphics.Color color) => ShadowRadius = radius;

        public void SetTextColor(Android.Content.Res.ColorStateList colors)
        {
            TextColors = colors ?? throw new ArgumentNullException(nameof(colors));
            TextColor = new Android.Graphics.Color(colors.DefaultColor);
        }
        public int MaxLines { get; set; } = int.MaxValue;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        private Android.Text.Method.IKeyListener keyListener;

        /// <summary>What keys the field takes; setting it also sets the input type, as on Android.</summary>
        public Android.Text.Method.IKeyListener KeyListener
        {
            get => keyListener;
            set
            {
                keyListener = value;
                if (value != null)
                {
                    InputType = value.InputType;
                }
            }
        }
        public bool SaveEnabled { get; set; } = true;
        public Android.Graphics.Typeface Typeface { get; set; }
        /// <summary>
        /// A new Layout is built on every call, so this is never null, unlike Android, where it
        /// stays null until the view has been laid out.
        /// </summary>
        public Layout Layout => new Layout(() => text);
        /// <summary>
        /// This is just the padding, with no room for the compound drawables, unlike Android, which
        /// adds the width and padding of the left (or top) drawable.
        /// </summary>
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;

        public void SetTextColor(Android.Graphics.Color color)
        {
            TextColor = color;
            TextColors = Android.Content.Res.ColorStateList.ValueOf(color);
        }
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) => Typeface = Android.Graphics.Typeface.Create(tf, style);

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key (or Enter) on this view, as the device sends it.</summary>
        public virtual bool OnEditorAction(Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            var args = new EditorActionEventArgs(true, actionId, e);
            EditorAction?.Invoke(this, args);
            // Only the EditorAction handlers run here, unlike Android, which on its own moves the
            // focus for Next and hides the keyboard for Done when no listener takes the action.
            return EditorAction != null && args.Handled;
        }

        /// <summary>A touch goes to the movement method first (it moves the cursor or opens a link), as on Android.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            bool handled = false;
            if (MovementMethod != null && text is ISpannable spannable && Enabled)
            {
                handled = MovementMethod.OnTouchEvent(this, spannable, e);
            }
            return base.OnTouchEvent(e) || handled;
        }

        /// <summary>A tap on the character at offset of the text (on a link, say), in the plain grid of Layout.</summary>
        public bool TapText(int offset)
        {
            var layout = Layout;
            int line = layout.GetLineForOffset(offset);
            float x = TotalPaddingLeft + (offset - layout.GetLineStart(line)) * Android.Text.Layout.CharWidth + 1;
            float y = TotalPaddingTop + line * Android.Text.Layout.LineHeight + 1;
            bool down = DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            bool up = DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, y, 0));
            return down || up;
        }

        // android.R.id of the text context menu's actions.
        private const int IdSelectAll = 0x0102001f;
        private const int IdCut = 0x01020020;
        private const int IdCopy = 0x01020021;
        private const int IdPaste = 0x01020022;
        private const int IdPasteAsPlainText = 0x01020031;

        /// <summary>The text context menu's actions on the selection, with the device's clipboard.</summary>
        public virtual bool OnTextContextMenuItem(int id)
        {
            if (!(text is ISpannable spannable))
            {
                return false;
            }
            int min = Math.Max(0, Math.Min(SelectionStart, SelectionEnd));
            int max = Math.Max(0, Math.Max(SelectionStart, SelectionEnd));
            var clipboard = Context.GetSystemService(Android.Content.Context.ClipboardService) as Android.Content.ClipboardManager;
            switch (id)
            {
                case IdSelectAll:
                    Selection.SetSelection(spannable, 0, spannable.Length());
                    return true;
                case IdCopy:
                case IdCut:
                    if (clipboard == null || min == max)
                    {
                        return false;
                    }
                    clipboard.PrimaryClip = Android.Content.ClipData.NewPlainText(string.Empty, spannable.SubSequence(min, max));
                    if (id == IdCut && text is IEditable cut)
                    {
                        cut.Delete(min, max);
                    }
                    return true;
                case IdPaste:
                case IdPasteAsPlainText:
                    if (!(text is IEditable editable) || clipboard?.PrimaryClip == null || clipboard.PrimaryClip.ItemCount == 0)
                    {
                        return false;
                    }
                    var item = clipboard.PrimaryClip.GetItemAt(0);
                    ICharSequence paste = id == IdPaste ? item.CoerceToStyledTextFormatted(Context) : new Java.Lang.String(item.CoerceToStyledTextFormatted(Context).ToString());
                    editable.Replace(min, max, paste);
                    Selection.SetSelection(editable, min + paste.Length());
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
        protected override bool ClickableByDefault => true;
        protected override bool FocusableByDefault => true;

        /// <summary>The movement method of a text field (it moves the cursor where the touch lands).</summary>
        internal static readonly Android.Text.Method.ArrowKeyMovementMethod DefaultMovement = new Android.Text.Method.ArrowKeyMovementMethod();

        /// <summary>A tap puts the cursor where it lands, gives the field the focus and shows the keyboard.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (MovementMethod == null && Enabled && EditableText is ISpannable s)
            {
                DefaultMovement.OnTouchEvent(this, s, e);
            }
            var handled = base.OnTouchEvent(e);
            if (e.Action == MotionEventActions.Up && Enabled && RequestFocus())
            {
                new Android.Views.InputMethods.InputMethodManager().ShowSoftInput(this, Android.Views.InputMethods.ShowFlags.Implicit);
            }
            return handled;
        }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || start > Length() || stop < 0 || stop > Length())
            {
                // The check covers both ends, but a negative start still gets the "ends beyond
                // length" message, and the exception is a plain RuntimeException, unlike Android,
                // which throws IndexOutOfBoundsException from setSpan.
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
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override bool ClickableByDefault => true;
    }

    public interface ICheckable : Android.Runtime.IJavaObject
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public class CompoundButton : Button, ICheckable
    {
        private bool isChecked;
        private bool broadcasting;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { ReadCheckedAttribute(attrs); }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { ReadCheckedAttribute(attrs); }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { ReadCheckedAttribute(attrs); }

        private void ReadCheckedAttribute(IAttributeSet attrs)
        {
            isChecked = XmlAttributeSet.Bool(attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "checked")) ?? false;
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    // As on Android, a listener that changes the state again is not called back inside itself.
                    if (broadcasting)
                    {
                        return;
                    }
                    broadcasting = true;
                    try
                    {
                        CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                    }
                    finally
                    {
                        broadcasting = false;
                    }
                }
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A click toggles the state, then the click listeners run.</summary>
        public override bool PerformClick()
        {
            Toggle();
            var handled = base.PerformClick();
            return handled;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A radio button is only checked by a tap, never unchecked.</summary>
        public override void Toggle()
        {
            if (!Checked)
            {
                base.Toggle();
            }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public Android.Content.Res.ColorStateList ImageTintList { get; set; }

        public virtual void SetImageResource(int resId)
        {
            Drawable = new Android.Graphics.Drawables.Drawable(resId);
            Bitmap = null;
        }

        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
            Drawable = drawable;
            Bitmap = null;
        }

        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm)
        {
            Bitmap = bm;
            Drawable = null;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Weight = float.TryParse(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var w) ? w : 0;
                Gravity = Gravities(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_gravity"));
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        /// <summary>layout_gravity values such as "center_vertical|end".</summary>
        internal static GravityFlags Gravities(string value)
        {
            var result = GravityFlags.NoGravity;
            foreach (var part in (value ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse<GravityFlags>(part.Replace("_", string.Empty), true, out var g))
                {
                    result |= g;
                }
            }
            return result;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Gravity = LinearLayout.Gravities(attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, "layout_gravity"));
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7,
        AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12,
        CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18,
        AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21,
    }

    public class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        /// <summary>The placement rules of a child (the rules are kept; nothing is laid out).</summary>
        public new class LayoutParams : MarginLayoutParams
        {
            private readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
                {
                    // The rule name becomes its attribute name, so LeftOf, RightOf, StartOf and
                    // EndOf are read from "layout_leftOf", "layout_rightOf", "layout_startOf" and
                    // "layout_endOf"; Android's layout_toLeftOf, layout_toRightOf,
                    // layout_toStartOf and layout_toEndOf are not read and those rules stay 0.
                    var name = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
                    var value = attrs.GetAttributeValue(XmlAttributeSet.AndroidNs, name);
                    if (value == "true")
                    {
                        rules[(int)rule] = True;
                    }
                    else if (value != null && value.StartsWith("@"))
                    {
                        rules[(int)rule] = XmlAttributeSet.IdOf(value);
                    }
                }
            }

            public void AddRule(LayoutRules verb) => rules[(int)verb] = True;
            public void AddRule(LayoutRules verb, int subject) => rules[(int)verb] = subject;
            public void RemoveRule(LayoutRules verb) => rules[(int)verb] = 0;
            public int[] GetRules() => (int[])rules.Clone();
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Only the y offset is stored, with no clamp to the child's height, unlike Android, which
        /// scrolls on both axes and keeps the offset within the content; SmoothScrollTo jumps the
        /// same way and does not animate.
        /// </summary>
        public void ScrollTo(int x, int y) => ScrollY = y;
        public void SmoothScrollTo(int x, int y) => ScrollY = y;
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ColumnCount = int.TryParse(attrs?.GetAttributeValue(XmlAttributeSet.AndroidNs, "columnCount"), out var c) ? c : int.MinValue;
        }

        public int ColumnCount { get; set; } = int.MinValue;
        public int RowCount { get; set; } = int.MinValue;
    }

    /// <summary>The result of a filter pass of an adapter.</summary>
    public class Filter : Java.Lang.Object
    {
        /// <summary>
        /// Android declares both of these abstract; here a subclass that overrides neither gets
        /// empty results, and nothing is published.
        /// </summary>
        protected virtual FilterResults PerformFiltering(ICharSequence constraint) => new FilterResults();
        protected virtual void PublishResults(ICharSequence constraint, FilterResults results) { }

        /// <summary>Filters at once (on Android it runs on a worker thread, then publishes on the UI thread).</summary>
        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));

        public void InvokeFilter(ICharSequence constraint) => PublishResults(constraint, PerformFiltering(constraint));

        public virtual string ConvertResultToString(Java.Lang.Object resultValue) => resultValue?.ToString() ?? string.Empty;

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }

    public interface IFilterable : Android.Runtime.IJavaObject
    {
        Filter Filter { get; }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        /// <summary>
        /// Android's BaseAdapter leaves GetItem and GetItemId for the subclass to write; here they
        /// default to null and to the position.
        /// </summary>
        public virtual Java.Lang.Object GetItem(int position) => null;
        public virtual long GetItemId(int position) => position;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool IsEmpty => Count == 0;
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Invalidation raises the same event as a change, so an adapter view only rebuilds its
        /// rows, unlike Android, which calls onInvalidated on its observers.
        /// </summary>
        public virtual void NotifyDataSetInvalidated() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        internal event EventHandler DataSetChanged;
    }

    /// <summary>A list of items shown one a row, from the row layout the adapter was given.</summary>
    public class ArrayAdapter<T> : BaseAdapter, IFilterable, IListAdapter, ISpinnerAdapter
    {
        private readonly Context context;
        private readonly int resource;
        private readonly int fieldId;
        private int dropDownResource;
        private List<T> items;
        private List<T> originalItems;
        private bool notifyOnChange = true;
        private Filter filter;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<T>()) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : this(context, resource, 0, objects) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.resource = dropDownResource = resource;
            fieldId = textViewResourceId;
            items = new List<T>(objects ?? new List<T>());
        }

        public Context Context => context;
        public override int Count => items.Count;
        public new T GetItem(int position) => items[position];
        public int GetPosition(T item) => items.IndexOf(item);
        public override long GetItemId(int position) => position;
        public virtual Filter Filter => filter ??= new ArrayFilter(this);

        Java.Lang.Object IAdapter.GetItem(int position) => ToJava(items[position]);

        private static Java.Lang.Object ToJava(T item) => item is Java.Lang.Object o ? o : item is string s ? new Java.Lang.String(s) : item == null ? null : new Java.Lang.String(item.ToString());

        private void Changed()
        {
            if (notifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        private List<T> Target => originalItems ?? items;

        public void Add(T item)
        {
            Target.Add(item);
            Changed();
        }

        public void AddAll(ICollection<T> collection)
        {
            Target.AddRange(collection);
            Changed();
        }

        public void AddAll(params T[] values) => AddAll((ICollection<T>)values);

        public void Insert(T item, int index)
        {
            Target.Insert(index, item);
            Changed();
        }

        public void Remove(T item)
        {
            Target.Remove(item);
            Changed();
        }

        public void Clear()
        {
            Target.Clear();
            Changed();
        }

        public void Sort(IComparer<T> comparer)
        {
            Target.Sort(comparer);
            Changed();
        }

        public void SetNotifyOnChange(bool value) => notifyOnChange = value;

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
            notifyOnChange = true;
        }

        public void SetDropDownViewResource(int resource) => dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => ViewFromResource(position, convertView, parent, resource);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => ViewFromResource(position, convertView, parent, dropDownResource);

        /// <summary>As Android does: the row layout is inflated and the item's text goes into its text view.</summary>
        private View ViewFromResource(int position, View convertView, ViewGroup parent, int layout)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(layout, parent, false);
            var text = fieldId == 0 ? view as TextView : view.FindViewById<TextView>(fieldId);
            if (text == null)
            {
                throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            }
            var item = items[position];
            if (item is ICharSequence cs)
            {
                text.TextFormatted = cs;
            }
            else
            {
                text.Text = item?.ToString();
            }
            return view;
        }

        /// <summary>Android's array filter: items whose text, or a word of it, starts with the prefix.</summary>
        private sealed class ArrayFilter : Filter
        {
            private readonly ArrayAdapter<T> adapter;

            public ArrayFilter(ArrayAdapter<T> adapter) { this.adapter = adapter; }

            protected override FilterResults PerformFiltering(ICharSequence prefix)
            {
                var all = adapter.originalItems ?? adapter.items;
                var values = all.ToList();
                if (prefix != null && prefix.Length() > 0)
                {
                    var p = prefix.ToString().ToLowerInvariant();
                    values = all.Where(v =>
                    {
                        var text = v?.ToString().ToLowerInvariant() ?? string.Empty;
                        return text.StartsWith(p) || text.Split(' ').Any(w => w.StartsWith(p));
                    }).ToList();
                }
                return new FilterResults { Values = new FilteredList(values), Count = values.Count };
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                adapter.originalItems ??= adapter.items;
                adapter.items = ((FilteredList)results.Values).Items;
                adapter.NotifyDataSetChanged();
            }

            private sealed class FilteredList : Java.Lang.Object
            {
                public FilteredList(List<T> items) { Items = items; }
                public List<T> Items { get; }
            }
        }
    }

    /// <summary>Rows from maps: the value under each key goes into the view with the matching id.</summary>
    public class SimpleAdapter : BaseAdapter
    {
        private readonly Context context;
        private readonly IList<IDictionary<string, object>> data;
        private readonly int resource;
        private readonly string[] from;
        private readonly int[] to;

        public SimpleAdapter(Context context, IList<IDictionary<string, object>> data, int resource, string[] from, int[] to)
        {
            this.context = context;
            this.data = data;
            this.resource = resource;
            this.from = from;
            this.to = to;
        }

        public override int Count => data.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            var row = data[position];
            for (int i = 0; i < to.Length; i++)
            {
                var target = view.FindViewById(to[i]);
                // Android's SimpleAdapter throws IllegalStateException for a target that is none
                // of these views and for a value a checkable cannot take; here such a target is
                // skipped. An ImageView value that is not a number is also skipped here, where
                // Android loads it as an image URI.
                if (target == null || !row.TryGetValue(from[i], out var value))
                {
                    continue;
                }
                var text = value?.ToString() ?? string.Empty;
                if (target is ICheckable checkable)
                {
                    checkable.Checked = value is bool b ? b : text == "true";
                }
                else if (target is TextView tv)
                {
                    tv.Text = text;
                }
                else if (target is ImageView image && int.TryParse(text, out var res))
                {
                    image.SetImageResource(res);
                }
            }
            return view;
        }
    }

    /// <summary>
    /// A view that shows an adapter's items as its children: whenever the adapter is set or notified
    /// it asks the adapter for every item's view. A tap on a row raises the item click.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        private IAdapter adapter;
        private int selectedPosition = InvalidPosition;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal IAdapter RawAdapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= OnDataSetChanged;
                }
                adapter = value;
                if (adapter is BaseAdapter added)
                {
                    added.DataSetChanged += OnDataSetChanged;
                }
                Refresh();
            }
        }

        private void OnDataSetChanged(object sender, EventArgs e) => Refresh();

        /// <summary>Asks the adapter again for the view of each item.</summary>
        internal virtual void Refresh()
        {
            // Every item gets a view and convertView is always null, unlike Android's list views,
            // which create only the visible rows and reuse scrapped ones.
            RemoveAllViews();
            if (adapter == null)
            {
                return;
            }
            for (int i = 0; i < adapter.Count; i++)
            {
                AddView(adapter.GetView(i, null, this));
            }
        }

        public int Count => adapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => adapter == null || position < 0 ? null : adapter.GetItem(position);
        public long GetItemIdAtPosition(int position) => adapter == null || position < 0 ? long.MinValue : adapter.GetItemId(position);

        public int GetPositionForView(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    return IndexOfChild(v);
                }
            }
            return InvalidPosition;
        }

        public virtual int SelectedItemPosition => selectedPosition;
        public virtual Java.Lang.Object SelectedItem => GetItemAtPosition(selectedPosition);
        public virtual View SelectedView => GetChildAt(selectedPosition);

        public virtual void SetSelection(int position)
        {
            if (position == selectedPosition)
            {
                return;
            }
            selectedPosition = position;
            // The listener runs at once, inside SetSelection, unlike Android's Spinner, which
            // posts the selection callback to run later. NothingSelected is never raised in this
            // stub.
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, GetItemIdAtPosition(position)));
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null)
            {
                return false;
            }
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, args);
            return args.Handled;
        }

        internal override bool HandleTap(View child)
        {
            int position = child == null ? InvalidPosition : IndexOfChild(child);
            if (position >= 0)
            {
                return PerformItemClick(child, position, GetItemIdAtPosition(position));
            }
            return base.HandleTap(child);
        }

        internal override bool HandleLongTap(View child)
        {
            int position = child == null ? InvalidPosition : IndexOfChild(child);
            if (position >= 0)
            {
                return PerformItemLongClick(child, position, GetItemIdAtPosition(position));
            }
            return base.HandleLongTap(child);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
            public AdapterView Parent { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual T Adapter
        {
            get => RawAdapter as T;
            set => RawAdapter = value;
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A spinner: the selected item's view is its child; the device picks another item with SetSelection.</summary>
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override ISpinnerAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                base.Adapter = value;
                if (value != null && value.Count > 0 && SelectedItemPosition == InvalidPosition)
                {
                    SetSelection(0);
                }
            }
        }
    }

    /// <summary>
    /// A text field with a list of suggestions: typing filters the adapter and shows its items in a
    /// drop-down; tapping one puts its text in the field and raises ItemClick.
    /// </summary>
    public class AutoCompleteTextView : EditText
    {
        private IListAdapter adapter;
        private bool blockCompletion;

        public AutoCompleteTextView(Context context) : base(context) { AddTextChangedListener(new Watcher(this)); }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { AddTextChangedListener(new Watcher(this)); }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { AddTextChangedListener(new Watcher(this)); }

        public int Threshold { get; set; } = 2;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.DataSetChanged -= OnDataSetChanged;
                }
                adapter = value;
                if (adapter is BaseAdapter added)
                {
                    added.DataSetChanged += OnDataSetChanged;
                }
                if (IsPopupShowing)
                {
                    OnDataSetChanged(this, EventArgs.Empty);
                }
            }
        }

        public Filter Filter => (adapter as IFilterable)?.Filter;

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>Whether the drop-down is showing, and the views of its rows.</summary>
        public bool IsPopupShowing { get; private set; }
        public List<View> DropDownViews { get; } = new List<View>();
        public int ListSelection { get; set; } = AdapterView.InvalidPosition;

        public bool EnoughToFilter() => Length() >= Threshold;

        public void SetText(string text, bool filter)
        {
            if (filter)
            {
                Text = text;
                return;
            }
            blockCompletion = true;
            try
            {
                Text = text;
            }
            finally
            {
                blockCompletion = false;
            }
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            if (adapter == null || adapter.Count == 0)
            {
                DismissDropDown();
            }
            else if (IsPopupShowing || EnoughToFilter())
            {
                ShowDropDown();
            }
        }

        private void Refresh()
        {
            if (blockCompletion)
            {
                return;
            }
            if (EnoughToFilter())
            {
                if (Filter != null)
                {
                    Filter.InvokeFilter(TextFormatted);
                    if (adapter != null && adapter.Count > 0)
                    {
                        ShowDropDown();
                    }
                    else
                    {
                        DismissDropDown();
                    }
                }
            }
            else
            {
                DismissDropDown();
            }
        }

        public void ShowDropDown()
        {
            DropDownViews.Clear();
            if (adapter != null)
            {
                for (int i = 0; i < adapter.Count; i++)
                {
                    DropDownViews.Add(adapter.GetView(i, null, null));
                }
            }
            IsPopupShowing = true;
        }

        public void DismissDropDown()
        {
            IsPopupShowing = false;
            DropDownViews.Clear();
        }

        public void ClearListSelection() => ListSelection = AdapterView.InvalidPosition;

        /// <summary>Completes with the item under ListSelection, as a tap on that drop-down row does.</summary>
        public void PerformCompletion()
        {
            if (IsPopupShowing && ListSelection >= 0 && adapter != null && ListSelection < adapter.Count)
            {
                int position = ListSelection;
                var view = position < DropDownViews.Count ? DropDownViews[position] : null;
                var item = adapter.GetItem(position);
                blockCompletion = true;
                try
                {
                    Text = Filter != null ? Filter.ConvertResultToString(item) : item?.ToString();
                    SetSelection(Length());
                }
                finally
                {
                    blockCompletion = false;
                }
                // The parent passed to the listener is null, unlike Android, which passes the
                // drop-down's list view.
                ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, view, position, adapter.GetItemId(position)));
            }
            DismissDropDown();
        }

        /// <summary>A tap on the drop-down's row at position.</summary>
        public void ClickDropDownItem(int position)
        {
            ListSelection = position;
            PerformCompletion();
        }

        private sealed class Watcher : Java.Lang.Object, ITextWatcher
        {
            private readonly AutoCompleteTextView view;
            public Watcher(AutoCompleteTextView view) { this.view = view; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) { }
            public void OnTextChanged(ICharSequence s, int start, int before, int count) { }
            public void AfterTextChanged(IEditable s) => view.Refresh();
        }
    }

    /// <summary>Plays a video file (plain stand-in: it keeps the source and the play state; nothing is decoded).</summary>
    public class VideoView : SurfaceView, MediaController.IMediaPlayerControl
    {
        private MediaController controller;

        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string VideoPath { get; private set; }
        public int CurrentPosition { get; private set; }
        /// <summary>
        /// Duration stays -1 even while a video is playing, unlike Android, which gives the length
        /// once the video is prepared. CurrentPosition only moves through SeekTo and StopPlayback,
        /// never by playing.
        /// </summary>
        public int Duration => -1;
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// The audio session id is fixed at 0, unlike Android, which gives the player's own session
        /// id.
        /// </summary>
        public int AudioSessionId => 0;
        public int BufferPercentage => 0;

        public void SetVideoPath(string path) => VideoPath = path;
        public void SetVideoURI(Android.Net.Uri uri) => VideoPath = uri?.ToString();

        public void SetMediaController(MediaController controller)
        {
            this.controller?.Hide();
            this.controller = controller;
            controller?.SetMediaPlayer(this);
            controller?.SetAnchorView(Parent as View ?? this);
        }

        public void Start() => IsPlaying = VideoPath != null;
        public void Pause() => IsPlaying = false;
        public void SeekTo(int msec) => CurrentPosition = Math.Max(0, msec);

        public void StopPlayback()
        {
            IsPlaying = false;
            CurrentPosition = 0;
        }

        public bool CanPause() => true;
        public bool CanSeekBackward() => true;
        public bool CanSeekForward() => true;
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>The play/pause and seek controls of a media player, shown anchored to a view.</summary>
    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }
        /// <summary>
        /// useFastForward is ignored here; on Android it decides whether the fast-forward and
        /// rewind buttons are shown.
        /// </summary>
        public MediaController(Context context, bool useFastForward) : base(context) { }
        public MediaController(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IMediaPlayerControl Player { get; private set; }
        public View Anchor { get; private set; }
        public bool IsShowing { get; private set; }

        public virtual void SetMediaPlayer(IMediaPlayerControl player) => Player = player;
        public virtual void SetAnchorView(View view) => Anchor = view;
        public virtual void Show() => IsShowing = true;
        /// <summary>
        /// The timeout is ignored and the controls stay shown until Hide, unlike Android, which
        /// hides them once the timeout has passed.
        /// </summary>
        public virtual void Show(int timeout) => Show();
        public virtual void Hide() => IsShowing = false;

        /// <summary>A tap on the play/pause button.</summary>
        public void PerformPlayPause()
        {
            if (Player == null)
            {
                return;
            }
            if (Player.IsPlaying)
            {
                Player.Pause();
            }
            else
            {
                Player.Start();
            }
        }

        public interface IMediaPlayerControl : Android.Runtime.IJavaObject
        {
            int AudioSessionId { get; }
            int BufferPercentage { get; }
            int CurrentPosition { get; }
            int Duration { get; }
            bool IsPlaying { get; }
            bool CanPause();
            bool CanSeekBackward();
            bool CanSeekForward();
            void Pause();
            void SeekTo(int pos);
            void Start();
        }
    }
}
