// Stand-in for android.text of Mono.Android: styled text with spans that follow Android's rules (span
// flags on insert and delete, paragraph spans, text watchers, the selection kept as spans), Html and
// TextUtils. Nothing is drawn: spans only mark ranges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        MarkMark = 0x11,
        MarkPoint = 0x12,
        PointMark = 0x21,
        PointPoint = 0x22,
        InclusiveExclusive = 0x11,
        InclusiveInclusive = 0x12,
        ExclusiveExclusive = 0x21,
        ExclusiveInclusive = 0x22,
        Paragraph = 0x33,
        PointMarkMask = 0x33,
        Composing = 0x100,
        Intermediate = 0x200,
    }

    /// <summary>Marks spans that are not copied with the text (the selection, watchers).</summary>
    public interface INoCopySpan : Android.Runtime.IJavaObject
    {
    }

    public interface ISpanned : ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
        SpanTypes GetSpanFlags(Java.Lang.Object tag);
        int NextSpanTransition(int start, int limit, Class type);
        ICharSequence SubSequenceFormatted(int start, int end);
        string SubSequence(int start, int end);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable
    {
        IEditable Append(char text);
        IEditable Append(string text);
        IEditable Append(ICharSequence text);
        IEditable Insert(int where, string text);
        IEditable Insert(int where, ICharSequence text);
        IEditable Delete(int st, int en);
        IEditable Replace(int st, int en, string text);
        IEditable Replace(int st, int en, ICharSequence text);
        IEditable Replace(int st, int en, ICharSequence source, int start, int end);
        void Clear();
        void ClearSpans();
    }

    public interface ITextWatcher : INoCopySpan
    {
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }

    /// <summary>Who hears of the changes of an editable text (its TextView).</summary>
    internal interface ITextOwner
    {
        void BeforeTextChanged(SpannableStringBuilder text, int start, int count, int after);
        void OnTextChanged(SpannableStringBuilder text, int start, int before, int count);
        void AfterTextChanged(SpannableStringBuilder text);
        void SpansChanged(SpannableStringBuilder text);
    }

    /// <summary>Text with spans: the span table and the queries of android.text.SpannableStringInternal.</summary>
    public abstract class SpannedText : Java.Lang.Object, ISpannable
    {
        internal sealed class Span
        {
            public Java.Lang.Object What;
            public int Start;
            public int End;
            public SpanTypes Flags;
        }

        private const int Point = 2;
        private const int Mark = 1;
        private const int ParagraphFlag = 3;

        internal readonly StringBuilder text = new StringBuilder();
        internal readonly List<Span> spans = new List<Span>();

        protected SpannedText() { }

        /// <summary>The text and the spans of source between start and end (spans that may not be copied stay behind).</summary>
        protected SpannedText(ICharSequence source, int start, int end)
        {
            text.Append(source.ToString(), start, end - start);
            if (source is ISpanned sp)
            {
                foreach (var what in sp.GetSpans(start, end, null))
                {
                    if (what is INoCopySpan)
                    {
                        continue;
                    }
                    int st = Clamp(sp.GetSpanStart(what) - start, 0, end - start);
                    int en = Clamp(sp.GetSpanEnd(what) - start, 0, end - start);
                    PutSpan(what, st, en, sp.GetSpanFlags(what), false);
                }
            }
        }

        private static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;

        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public override string ToString() => text.ToString();
        public IEnumerator<char> GetEnumerator() => text.ToString().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public string SubSequence(int start, int end)
        {
            CheckRange("subSequence", start, end);
            return text.ToString(start, end - start);
        }

        public abstract ICharSequence SubSequenceFormatted(int start, int end);

        internal void CheckRange(string operation, int start, int end)
        {
            if (end < start)
            {
                throw new RuntimeException(operation + " " + Region(start, end) + " has end before start");
            }
            if (start > text.Length || end > text.Length)
            {
                throw new RuntimeException(operation + " " + Region(start, end) + " ends beyond length " + text.Length);
            }
            if (start < 0 || end < 0)
            {
                throw new RuntimeException(operation + " " + Region(start, end) + " starts before 0");
            }
        }

        private static string Region(int start, int end) => "(" + start + " ... " + end + ")";

        private Span Find(Java.Lang.Object what) => what == null ? null : spans.FirstOrDefault(s => ReferenceEquals(s.What, what));

        public int GetSpanStart(Java.Lang.Object tag) => Find(tag)?.Start ?? -1;
        public int GetSpanEnd(Java.Lang.Object tag) => Find(tag)?.End ?? -1;
        public SpanTypes GetSpanFlags(Java.Lang.Object tag) => Find(tag)?.Flags ?? 0;

        private static bool Is(Class type, Java.Lang.Object what) => type == null || type.IsInstance(what);

        /// <summary>The spans of the kind that overlap [start, end], in the order they were first set.</summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Class type)
        {
            var result = new List<Java.Lang.Object>();
            foreach (var s in spans)
            {
                if (s.Start <= end && s.End >= start
                    && (s.Start == s.End || start == end || (s.Start != end && s.End != start))
                    && Is(type, s.What))
                {
                    result.Add(s.What);
                }
            }
            return result.ToArray();
        }

        public int NextSpanTransition(int start, int limit, Class type)
        {
            foreach (var s in spans)
            {
                if (!Is(type, s.What))
                {
                    continue;
                }
                if (s.Start > start && s.Start < limit)
                {
                    limit = s.Start;
                }
                if (s.End > start && s.End < limit)
                {
                    limit = s.End;
                }
            }
            return limit;
        }

        public virtual void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            PutSpan(what, start, end, flags, true);
            SpansChanged();
        }

        internal virtual void SpansChanged() { }

        internal void PutSpan(Java.Lang.Object what, int start, int end, SpanTypes flags, bool enforceParagraph)
        {
            CheckRange("setSpan", start, end);
            var startFlag = ((int)flags & 0x30) >> 4;
            var endFlag = (int)flags & 0x03;
            if (enforceParagraph && startFlag == ParagraphFlag)
            {
                if (start != 0 && start != text.Length && text[start - 1] != '\n')
                {
                    throw new RuntimeException("PARAGRAPH span must start at paragraph boundary");
                }
            }
            if (enforceParagraph && endFlag == ParagraphFlag)
            {
                if (end != 0 && end != text.Length && text[end - 1] != '\n')
                {
                    throw new RuntimeException("PARAGRAPH span must end at paragraph boundary");
                }
            }
            if (startFlag == Point && endFlag == Mark && start == end)
            {
                // As on Android: a zero-length SPAN_EXCLUSIVE_EXCLUSIVE span is ignored.
                return;
            }
            var s = Find(what);
            if (s == null)
            {
                spans.Add(new Span { What = what, Start = start, End = end, Flags = flags });
            }
            else
            {
                s.Start = start;
                s.End = end;
                s.Flags = flags;
            }
        }

        public virtual void RemoveSpan(Java.Lang.Object what)
        {
            if (spans.RemoveAll(s => ReferenceEquals(s.What, what)) > 0)
            {
                SpansChanged();
            }
        }

        /// <summary>
        /// Replaces [start, end) with source[csStart, csEnd) and moves the span boundaries the way
        /// Android's SpannableStringBuilder does: a POINT at the edit sticks to the text after it, a
        /// MARK to the text before it, spans that an edit empties are dropped when they are
        /// EXCLUSIVE_EXCLUSIVE, and paragraph spans keep to paragraph boundaries.
        /// </summary>
        internal void Change(int start, int end, ICharSequence source, int csStart, int csEnd)
        {
            int replacedLength = end - start;
            int replacementLength = csEnd - csStart;
            int length = text.Length;

            foreach (var s in spans.Where(s => (s.Flags & SpanTypes.Paragraph) == SpanTypes.Paragraph).ToArray())
            {
                if (s.Start > start && s.Start <= end)
                {
                    s.Start = NextParagraphStart(end, length);
                }
                if (s.End > start && s.End <= end)
                {
                    s.End = NextParagraphStart(end, length);
                }
            }

            bool atEnd = end == length;
            bool textIsRemoved = replacementLength == 0;

            // A boundary is "inside" the edit when it lies in [start, end] and is not carried along
            // with the text after the edit (a POINT at the end, or a paragraph edge at the very end).
            bool Inside(int offset, int flag) =>
                offset >= start && (offset < end || (offset == end && !(flag == Point || (atEnd && flag == ParagraphFlag))));

            if (replacedLength > 0)
            {
                spans.RemoveAll(s =>
                    ((int)s.Flags & 0x21) == 0x21
                    && Inside(s.Start, ((int)s.Flags & 0x30) >> 4) && Inside(s.End, (int)s.Flags & 0x03)
                    && (textIsRemoved || s.Start > start || s.End < end));
            }

            int Updated(int offset, int flag)
            {
                if (!Inside(offset, flag))
                {
                    return offset > end || (offset == end && offset >= start) ? offset + replacementLength - replacedLength : offset;
                }
                if (replacedLength == 0)
                {
                    return offset;
                }
                if (flag == Point)
                {
                    return textIsRemoved || offset > start ? start + replacementLength : offset;
                }
                if (flag == ParagraphFlag)
                {
                    return atEnd ? start + replacementLength : offset;
                }
                return textIsRemoved || offset < end ? start : start + replacementLength;
            }

            foreach (var s in spans)
            {
                s.Start = Updated(s.Start, ((int)s.Flags & 0x30) >> 4);
                s.End = Updated(s.End, (int)s.Flags & 0x03);
            }

            text.Remove(start, replacedLength);
            text.Insert(start, source.ToString().Substring(csStart, replacementLength));

            if (source is ISpanned sp)
            {
                foreach (var what in sp.GetSpans(csStart, csEnd, null))
                {
                    if (GetSpanStart(what) >= 0)
                    {
                        continue;
                    }
                    int st = System.Math.Max(sp.GetSpanStart(what), csStart);
                    int en = System.Math.Min(sp.GetSpanEnd(what), csEnd);
                    PutSpan(what, st - csStart + start, en - csStart + start, sp.GetSpanFlags(what), false);
                }
            }
        }

        private int NextParagraphStart(int from, int length)
        {
            int i = from;
            for (; i < length; i++)
            {
                if (i > from && text[i - 1] == '\n')
                {
                    break;
                }
            }
            return i;
        }
    }

    /// <summary>Text whose spans, not characters, can change.</summary>
    public class SpannableString : SpannedText
    {
        public SpannableString(string source) : this(new Java.Lang.String(source)) { }
        public SpannableString(ICharSequence source) : base(source, 0, source.Length()) { }
        private SpannableString(ICharSequence source, int start, int end) : base(source, start, end) { }

        public override ICharSequence SubSequenceFormatted(int start, int end)
        {
            CheckRange("subSequence", start, end);
            return new SpannableString(this, start, end);
        }
    }

    /// <summary>Text whose characters and spans are fixed.</summary>
    public sealed class SpannedString : SpannedText
    {
        public SpannedString(ICharSequence source) : base(source, 0, source.Length()) { }
        private SpannedString(ICharSequence source, int start, int end) : base(source, start, end) { }

        public override ICharSequence SubSequenceFormatted(int start, int end)
        {
            CheckRange("subSequence", start, end);
            return new SpannedString(this, start, end);
        }

        /// <summary>
        /// Android's SpannedString does not implement Spannable at all. Here it is ISpannable
        /// through SpannedText, so a cast to ISpannable succeeds and these calls throw at run time
        /// instead.
        /// </summary>
        public override void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => throw new RuntimeException("SpannedString is immutable");
        public override void RemoveSpan(Java.Lang.Object what) => throw new RuntimeException("SpannedString is immutable");
    }

    /// <summary>Editable styled text, as EditText holds it.</summary>
    public class SpannableStringBuilder : SpannedText, IEditable
    {
        internal ITextOwner owner;

        public SpannableStringBuilder() { }
        public SpannableStringBuilder(string text) : this(new Java.Lang.String(text)) { }
        public SpannableStringBuilder(ICharSequence text) : this(text, 0, text.Length()) { }
        public SpannableStringBuilder(ICharSequence text, int start, int end) : base(text, start, end) { }

        public override ICharSequence SubSequenceFormatted(int start, int end)
        {
            CheckRange("subSequence", start, end);
            return new SpannableStringBuilder(this, start, end);
        }

        internal override void SpansChanged() => owner?.SpansChanged(this);

        public IEditable Append(char text) => Append(text.ToString());
        public IEditable Append(string text) => Append(new Java.Lang.String(text));
        public IEditable Append(ICharSequence text) => Replace(Length(), Length(), text, 0, text.Length());
        public IEditable Insert(int where, string text) => Insert(where, new Java.Lang.String(text));
        public IEditable Insert(int where, ICharSequence text) => Replace(where, where, text, 0, text.Length());
        public IEditable Delete(int st, int en) => Replace(st, en, new Java.Lang.String(string.Empty), 0, 0);
        public IEditable Replace(int st, int en, string text) => Replace(st, en, new Java.Lang.String(text));
        public IEditable Replace(int st, int en, ICharSequence text) => Replace(st, en, text, 0, text.Length());

        public IEditable Replace(int st, int en, ICharSequence source, int start, int end)
        {
            CheckRange("replace", st, en);
            int origLen = en - st;
            int newLen = end - start;
            if (origLen == 0 && newLen == 0)
            {
                return this;
            }
            // Only the owner hears of the edit. ITextWatcher objects set on the text as spans are
            // never called, while Android's SpannableStringBuilder sends before, on and after
            // events to every TextWatcher span it holds. No InputFilter runs on the new text here
            // either.
            owner?.BeforeTextChanged(this, st, origLen, newLen);

            // As on Android, a selection edge inside replaced text keeps its relative place.
            bool adjustSelection = origLen != 0 && newLen != 0;
            int selectionStart = Selection.GetSelectionStart(this);
            int selectionEnd = Selection.GetSelectionEnd(this);

            Change(st, en, source, start, end);

            if (adjustSelection)
            {
                if (selectionStart > st && selectionStart < en)
                {
                    PutSpan(Selection.SelectionStart, st + (int)((long)(selectionStart - st) * newLen / origLen), st + (int)((long)(selectionStart - st) * newLen / origLen), SpanTypes.PointPoint, false);
                }
                if (selectionEnd > st && selectionEnd < en)
                {
                    PutSpan(Selection.SelectionEnd, st + (int)((long)(selectionEnd - st) * newLen / origLen), st + (int)((long)(selectionEnd - st) * newLen / origLen), SpanTypes.PointPoint, false);
                }
            }
            owner?.OnTextChanged(this, st, origLen, newLen);
            owner?.AfterTextChanged(this);
            owner?.SpansChanged(this);
            return this;
        }

        public void Clear() => Replace(0, Length(), new Java.Lang.String(string.Empty), 0, 0);

        public void ClearSpans()
        {
            spans.Clear();
            SpansChanged();
        }
    }

    /// <summary>The selection of an editable text, kept as two POINT_POINT spans.</summary>
    public static class Selection
    {
        private sealed class Marker : Java.Lang.Object, INoCopySpan
        {
            private readonly string name;
            public Marker(string name) { this.name = name; }
            public override string ToString() => name;
        }

        internal static readonly Java.Lang.Object SelectionStart = new Marker("SELECTION_START");
        internal static readonly Java.Lang.Object SelectionEnd = new Marker("SELECTION_END");

        public static int GetSelectionStart(ICharSequence text) => text is ISpanned s ? s.GetSpanStart(SelectionStart) : -1;
        public static int GetSelectionEnd(ICharSequence text) => text is ISpanned s ? s.GetSpanEnd(SelectionEnd) : -1;

        public static void SetSelection(ISpannable text, int start, int stop)
        {
            // Both edges are always rewritten, even when they are unchanged, and neither set
            // carries Intermediate. Android's Selection leaves an unchanged selection alone and
            // sets the start edge with SPAN_INTERMEDIATE.
            if (text is SpannedText t)
            {
                t.PutSpan(SelectionStart, start, start, SpanTypes.PointPoint, false);
                t.PutSpan(SelectionEnd, stop, stop, SpanTypes.PointPoint, false);
                t.SpansChanged();
            }
            else
            {
                text.SetSpan(SelectionStart, start, start, SpanTypes.PointPoint);
                text.SetSpan(SelectionEnd, stop, stop, SpanTypes.PointPoint);
            }
        }

        public static void SetSelection(ISpannable text, int index) => SetSelection(text, index, index);
    }

    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
        public static bool IsEmpty(ICharSequence str) => str == null || str.Length() == 0;

        public static int IndexOf(ICharSequence s, char ch) => IndexOf(s, ch, 0);
        public static int IndexOf(ICharSequence s, char ch, int start) => IndexOf(s, ch, start, s.Length());

        public static int IndexOf(ICharSequence s, char ch, int start, int end)
        {
            for (int i = System.Math.Max(start, 0); i < end; i++)
            {
                if (s.CharAt(i) == ch)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int LastIndexOf(ICharSequence s, char ch) => LastIndexOf(s, ch, s.Length() - 1);
        public static int LastIndexOf(ICharSequence s, char ch, int last) => LastIndexOf(s, ch, 0, last);

        public static int LastIndexOf(ICharSequence s, char ch, int start, int last)
        {
            if (last < 0)
            {
                return -1;
            }
            if (last >= s.Length())
            {
                last = s.Length() - 1;
            }
            for (int i = last; i >= start; i--)
            {
                if (s.CharAt(i) == ch)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The texts one after the other, with their spans when any of them has spans.</summary>
        public static ICharSequence ConcatFormatted(params ICharSequence[] text)
        {
            // A single non-null text is still copied into a new String or SpannedString. Android's
            // TextUtils.concat hands back a single argument itself.
            var parts = text.Where(t => t != null).ToArray();
            if (!parts.Any(p => p is ISpanned))
            {
                return new Java.Lang.String(string.Concat(parts.Select(p => p.ToString())));
            }
            var sb = new SpannableStringBuilder();
            foreach (var p in parts)
            {
                sb.Append(p);
            }
            return new SpannedString(sb);
        }
    }

    /// <summary>The lines of a text view's text: one line a paragraph, one column a character.</summary>
    public class Layout : Java.Lang.Object
    {
        /// <summary>The height of a line and the width of a character, in pixels, of this plain grid.</summary>
        public const int LineHeight = 40;
        public const int CharWidth = 20;

        private readonly Func<ICharSequence> text;

        internal Layout(Func<ICharSequence> text) { this.text = text; }

        private string Text => text()?.ToString() ?? string.Empty;

        public int LineCount => Text.Split('\n').Length;

        public int GetLineStart(int line)
        {
            var lines = Text.Split('\n');
            int offset = 0;
            for (int i = 0; i < line && i < lines.Length; i++)
            {
                offset += lines[i].Length + 1;
            }
            return System.Math.Min(offset, Text.Length);
        }

        public int GetLineEnd(int line) => line + 1 < LineCount ? GetLineStart(line + 1) : Text.Length;

        public int GetLineForVertical(int vertical) => System.Math.Max(0, System.Math.Min(LineCount - 1, vertical / LineHeight));

        public int GetLineForOffset(int offset) => Text.Substring(0, System.Math.Min(offset, Text.Length)).Count(c => c == '\n');

        public int GetOffsetForHorizontal(int line, float horiz)
        {
            int start = GetLineStart(line);
            int lineLength = (line + 1 < LineCount ? GetLineStart(line + 1) - 1 : Text.Length) - start;
            // The column is horiz divided by CharWidth, rounded down: horiz 39 gives column 1
            // though the boundary at 40 is nearer. Android's Layout returns the offset closest to
            // horiz, measured over the real glyph widths rather than this fixed grid.
            return start + System.Math.Max(0, System.Math.Min(lineLength, (int)(horiz / CharWidth)));
        }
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
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextFlagCapSentences = 16384, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288,
        TextVariationEmailAddress = 32, TextVariationPassword = 128, TextVariationVisiblePassword = 144,
        NumberFlagDecimal = 8192, NumberFlagSigned = 4096, NumberVariationPassword = 16,
    }
}
namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The device's clock setting; the device console can change it.</summary>
        public static bool DeviceUses24HourFormat { get; set; } = true;

        /// <summary>
        /// The context is ignored and the answer is DeviceUses24HourFormat alone. Android reads the
        /// system time_12_24 setting and falls back to the locale's time pattern when it is unset.
        /// </summary>
        public static bool Is24HourFormat(Android.Content.Context context) => DeviceUses24HourFormat;
    }
}

namespace Android.Text.Method
{
    using Android.Views;
    using Android.Widget;
    using Android.Text.Style;

    public interface IKeyListener : Android.Runtime.IJavaObject
    {
        InputTypes InputType { get; }

        /// <summary>The typed text with the characters the listener does not take left out.</summary>
        string Filter(string typed);
    }

    /// <summary>Takes only the given characters (digits and separators, say).</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        private readonly string accepted;

        private DigitsKeyListener(string accepted) { this.accepted = accepted; }

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);

        public InputTypes InputType => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;

        public string Filter(string typed) => new string((typed ?? string.Empty).Where(c => accepted.IndexOf(c) >= 0).ToArray());
    }

    public interface IMovementMethod : Android.Runtime.IJavaObject
    {
        bool OnTouchEvent(TextView widget, ISpannable text, MotionEvent e);
    }

    /// <summary>Moves the cursor of an editable text to where the touch lands.</summary>
    public class ArrowKeyMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public virtual bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up && widget.Layout is Layout layout)
            {
                // Only the Up event moves the cursor, and the view's scroll offset is not counted.
                // Android's ArrowKeyMovementMethod also extends the selection while dragging and
                // accounts for the scroll position when finding the offset.
                int x = (int)e.GetX() - widget.TotalPaddingLeft;
                int y = (int)e.GetY() - widget.TotalPaddingTop;
                Selection.SetSelection(buffer, layout.GetOffsetForHorizontal(layout.GetLineForVertical(y), x));
                return true;
            }
            return false;
        }
    }

    /// <summary>Opens the link under a tap (its ClickableSpan's OnClick).</summary>
    public class LinkMovementMethod : ArrowKeyMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();

        public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Down)
            {
                var layout = widget.Layout;
                // Android also counts the scroll offset here. When no link is under the touch,
                // Android removes the selection and passes the event on to ArrowKeyMovementMethod.
                // This returns false instead, so a tap off a link neither clears the selection nor
                // moves the cursor.
                int offset = layout.GetOffsetForHorizontal(layout.GetLineForVertical((int)e.GetY() - widget.TotalPaddingTop), (int)e.GetX() - widget.TotalPaddingLeft);
                var link = buffer.GetSpans(offset, offset, Java.Lang.Class.FromType(typeof(ClickableSpan))).FirstOrDefault() as ClickableSpan;
                if (link != null)
                {
                    if (e.Action == MotionEventActions.Up)
                    {
                        link.OnClick(widget);
                    }
                    else
                    {
                        Selection.SetSelection(buffer, buffer.GetSpanStart(link), buffer.GetSpanEnd(link));
                    }
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Android.Text.Style
{
    using Android.Graphics;

    public abstract class CharacterStyle : Java.Lang.Object
    {
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
    }

    /// <summary>Marks spans that style whole paragraphs.</summary>
    public interface IParagraphStyle : Android.Runtime.IJavaObject
    {
    }

    public interface ILeadingMarginSpan : IParagraphStyle
    {
        int GetLeadingMargin(bool first);
        void DrawLeadingMargin(Canvas c, Paint p, int x, int dir, int top, int baseline, int bottom, ICharSequence text, int start, int end, bool first, Layout layout);
    }

    public class StyleSpan : MetricAffectingSpan
    {
        public StyleSpan(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
    }

    public class UnderlineSpan : CharacterStyle
    {
    }

    public class StrikethroughSpan : CharacterStyle
    {
    }

    public class RelativeSizeSpan : MetricAffectingSpan
    {
        public RelativeSizeSpan(float proportion) { SizeChange = proportion; }
        public float SizeChange { get; }
    }

    public class TypefaceSpan : MetricAffectingSpan
    {
        public TypefaceSpan(string family) { Family = family; }
        public string Family { get; }
    }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    /// <summary>A link: a tap opens its URL with an ACTION_VIEW intent.</summary>
    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }
        public string URL { get; }

        /// <summary>
        /// Android also puts the app's package name in Browser.EXTRA_APPLICATION_ID and catches
        /// ActivityNotFoundException with a logged warning. Here no extra is added and nothing
        /// around StartActivity catches a failure.
        /// </summary>
        public override void OnClick(Android.Views.View widget) =>
            widget.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(URL)));
    }

    public class ImageSpan : MetricAffectingSpan
    {
        public ImageSpan(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; }
        public ImageSpan(Android.Graphics.Drawables.Drawable drawable, string source) : this(drawable) { Source = source; }
        public Android.Graphics.Drawables.Drawable Drawable { get; }
        public string Source { get; }
    }

    public class BulletSpan : Java.Lang.Object, ILeadingMarginSpan
    {
        public BulletSpan() : this(2) { }
        public BulletSpan(int gapWidth) { GapWidth = gapWidth; }
        public int GapWidth { get; }
        public virtual int GetLeadingMargin(bool first) => 2 * 3 + GapWidth;
        public virtual void DrawLeadingMargin(Canvas c, Paint p, int x, int dir, int top, int baseline, int bottom, ICharSequence text, int start, int end, bool first, Layout layout) { }
    }

    public class QuoteSpan : Java.Lang.Object, IParagraphStyle
    {
    }

    public class LeadingMarginSpanStandard : Java.Lang.Object, ILeadingMarginSpan
    {
        private readonly int first;
        private readonly int rest;

        public LeadingMarginSpanStandard(int every) : this(every, every) { }
        public LeadingMarginSpanStandard(int first, int rest)
        {
            this.first = first;
            this.rest = rest;
        }

        public virtual int GetLeadingMargin(bool first) => first ? this.first : rest;
        public virtual void DrawLeadingMargin(Canvas c, Paint p, int x, int dir, int top, int baseline, int bottom, ICharSequence text, int start, int end, bool first, Layout layout) { }
    }
}

namespace Org.Xml.Sax
{
    /// <summary>The SAX reader that Html hands to a tag handler (no members are used).</summary>
    public interface IXMLReader : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Text
{
    using Android.Text.Style;

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        SeparatorLineBreakParagraph = 1,
        SeparatorLineBreakHeading = 2,
        SeparatorLineBreakListItem = 4,
        SeparatorLineBreakList = 8,
        SeparatorLineBreakDiv = 16,
        SeparatorLineBreakBlockquote = 32,
        ModeCompact = 63,
        OptionUseCssColors = 256,
    }

    /// <summary>
    /// android.text.Html's conversion of HTML into styled text: the same block, inline and list
    /// handling, whitespace folding and paragraph spans; tags it does not know go to the tag handler.
    /// </summary>
    public static class Html
    {
        public interface ITagHandler : Android.Runtime.IJavaObject
        {
            void HandleTag(bool opening, string tag, IEditable output, Org.Xml.Sax.IXMLReader xmlReader);
        }

        public interface IImageGetter : Android.Runtime.IJavaObject
        {
            Android.Graphics.Drawables.Drawable GetDrawable(string source);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source, flags, null, null);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler) =>
            new Converter(source, flags, imageGetter, tagHandler).Convert();

        private sealed class Converter
        {
            private static readonly float[] HeadingSizes = { 1.5f, 1.4f, 1.3f, 1.2f, 1.1f, 1f };
            private static readonly HashSet<string> VoidTags = new HashSet<string> { "br", "img", "hr", "meta", "link", "input", "wbr" };

            private readonly string source;
            private readonly FromHtmlOptions flags;
            private readonly IImageGetter imageGetter;
            private readonly ITagHandler tagHandler;
            private readonly SpannableStringBuilder text = new SpannableStringBuilder();

            private sealed class Mark : Java.Lang.Object
            {
                public string Kind;
                public int Newlines;
                public int Level;
                public string Href;
            }

            public Converter(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler)
            {
                this.source = source ?? string.Empty;
                this.flags = flags;
                this.imageGetter = imageGetter;
                this.tagHandler = tagHandler;
            }

            private int Margin(FromHtmlOptions separator) => (flags & separator) != 0 ? 1 : 2;

            public SpannableStringBuilder Convert()
            {
                int i = 0;
                while (i < source.Length)
                {
                    if (source[i] == '<')
                    {
                        if (string.CompareOrdinal(source, i, "<!--", 0, 4) == 0)
                        {
                            int close = source.IndexOf("-->", i + 4, StringComparison.Ordinal);
                            i = close < 0 ? source.Length : close + 3;
                            continue;
                        }
                        int end = source.IndexOf('>', i + 1);
                        if (end < 0)
                        {
                            Characters(source.Substring(i));
                            break;
                        }
                        Tag(source.Substring(i + 1, end - i - 1));
                        i = end + 1;
                    }
                    else
                    {
                        int next = source.IndexOf('<', i);
                        if (next < 0)
                        {
                            next = source.Length;
                        }
                        Characters(System.Net.WebUtility.HtmlDecode(source.Substring(i, next - i)));
                        i = next;
                    }
                }

                foreach (var span in text.GetSpans(0, text.Length(), Java.Lang.Class.FromType(typeof(IParagraphStyle))))
                {
                    int start = text.GetSpanStart(span);
                    int end = text.GetSpanEnd(span);
                    // If the last line of the range is blank, back off by one.
                    if (end - 2 >= 0 && text.CharAt(end - 1) == '\n' && text.CharAt(end - 2) == '\n')
                    {
                        end--;
                    }
                    if (end == start)
                    {
                        text.RemoveSpan(span);
                    }
                    else
                    {
                        text.SetSpan(span, start, end, SpanTypes.Paragraph);
                    }
                }
                // Tags still open at the end of the input keep their internal Mark spans and add
                // no style, so "<b>hi" returns hi unbolded. Android's TagSoup parser closes open
                // elements at the end of the input, so there hi comes out bold.
                return text;
            }

            private void Tag(string body)
            {
                body = body.Trim();
                if (body.StartsWith("!") || body.StartsWith("?"))
                {
                    return;
                }
                bool closing = body.StartsWith("/");
                if (closing)
                {
                    body = body.Substring(1).TrimStart();
                }
                bool selfClosing = body.EndsWith("/");
                if (selfClosing)
                {
                    body = body.Substring(0, body.Length - 1);
                }
                int nameEnd = 0;
                while (nameEnd < body.Length && !char.IsWhiteSpace(body[nameEnd]))
                {
                    nameEnd++;
                }
                var name = body.Substring(0, nameEnd).ToLowerInvariant();
                if (name.Length == 0)
                {
                    return;
                }
                if (closing)
                {
                    EndTag(name);
                    return;
                }
                StartTag(name, Attributes(body.Substring(nameEnd)));
                if (selfClosing || VoidTags.Contains(name))
                {
                    EndTag(name);
                }
            }

            private static Dictionary<string, string> Attributes(string s)
            {
                var result = new Dictionary<string, string>();
                var m = System.Text.RegularExpressions.Regex.Matches(s, "([^\\s=]+)(?:\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s\"'>]+)))?");
                foreach (System.Text.RegularExpressions.Match a in m)
                {
                    var value = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
                    result[a.Groups[1].Value.ToLowerInvariant()] = System.Net.WebUtility.HtmlDecode(value);
                }
                return result;
            }

            private void StartTag(string tag, Dictionary<string, string> attributes)
            {
                switch (tag)
                {
                    case "br":
                    case "span":
                    case "big":
                    case "small":
                    case "font":
                    case "tt":
                    case "sup":
                    case "sub":
                    case "html":
                    case "body":
                    case "head":
                        break;
                    // The style attribute is not read for p, div, li, blockquote or headings.
                    // Android reads text-align from it into an AlignmentSpan, and for p and li
                    // also reads CSS color and text-decoration.
                    case "p":
                        StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakParagraph));
                        break;
                    case "ul":
                        StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakList));
                        break;
                    case "li":
                        StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakListItem));
                        Start(new Mark { Kind = "bullet" });
                        break;
                    case "div":
                        StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakDiv));
                        break;
                    case "blockquote":
                        StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakBlockquote));
                        Start(new Mark { Kind = "blockquote" });
                        break;
                    case "strong":
                    case "b":
                        Start(new Mark { Kind = "bold" });
                        break;
                    case "em":
                    case "cite":
                    case "dfn":
                    case "i":
                        Start(new Mark { Kind = "italic" });
                        break;
                    case "a":
                        Start(new Mark { Kind = "href", Href = attributes.TryGetValue("href", out var href) ? href : null });
                        break;
                    case "u":
                        Start(new Mark { Kind = "underline" });
                        break;
                    case "del":
                    case "s":
                    case "strike":
                        Start(new Mark { Kind = "strikethrough" });
                        break;
                    case "img":
                        attributes.TryGetValue("src", out var src);
                        // With no getter, or a getter that returns null, an empty Drawable with no
                        // bounds is used. Android uses its built-in unknown-image drawable, with
                        // bounds set to its intrinsic size.
                        var drawable = imageGetter?.GetDrawable(src) ?? new Android.Graphics.Drawables.Drawable();
                        int len = text.Length();
                        text.Append("\uFFFC");
                        text.SetSpan(new ImageSpan(drawable, src), len, text.Length(), SpanTypes.ExclusiveExclusive);
                        break;
                    default:
                        if (tag.Length == 2 && tag[0] == 'h' && tag[1] >= '1' && tag[1] <= '6')
                        {
                            StartBlock(Margin(FromHtmlOptions.SeparatorLineBreakHeading));
                            Start(new Mark { Kind = "heading", Level = tag[1] - '1' });
                        }
                        else
                        {
                            // The xmlReader argument is always null here. Android passes the
                            // TagSoup reader that is parsing the HTML, both here and for closing
                            // tags.
                            tagHandler?.HandleTag(true, tag, text, null);
                        }
                        break;
                }
            }

            private void EndTag(string tag)
            {
                switch (tag)
                {
                    case "br":
                        text.Append("\n");
                        break;
                    // These tags add no span here. Android's converter styles them: big and small
                    // with RelativeSizeSpan 1.25 and 0.8, tt with a monospace TypefaceSpan, sup
                    // and sub with SuperscriptSpan and SubscriptSpan, font with its color and
                    // face, and span with its CSS color and decoration.
                    case "span":
                    case "big":
                    case "small":
                    case "font":
                    case "tt":
                    case "sup":
                    case "sub":
                    case "html":
                    case "body":
                    case "head":
                    case "img":
                        break;
                    case "p":
                    case "ul":
                    case "div":
                        EndBlock();
                        break;
                    case "li":
                        EndBlock();
                        End("bullet", new BulletSpan(10));
                        break;
                    case "blockquote":
                        EndBlock();
                        End("blockquote", new QuoteSpan());
                        break;
                    case "strong":
                    case "b":
                        End("bold", new StyleSpan(Android.Graphics.TypefaceStyle.Bold));
                        break;
                    case "em":
                    case "cite":
                    case "dfn":
                    case "i":
                        End("italic", new StyleSpan(Android.Graphics.TypefaceStyle.Italic));
                        break;
                    case "a":
                        if (Last("href") is Mark h && h.Href != null)
                        {
                            SetFromMark(h, new URLSpan(h.Href));
                        }
                        break;
                    case "u":
                        End("underline", new UnderlineSpan());
                        break;
                    case "del":
                    case "s":
                    case "strike":
                        End("strikethrough", new StrikethroughSpan());
                        break;
                    default:
                        if (tag.Length == 2 && tag[0] == 'h' && tag[1] >= '1' && tag[1] <= '6')
                        {
                            if (Last("heading") is Mark heading)
                            {
                                SetFromMark(heading, new RelativeSizeSpan(HeadingSizes[heading.Level]), new StyleSpan(Android.Graphics.TypefaceStyle.Bold));
                            }
                            EndBlock();
                        }
                        else
                        {
                            tagHandler?.HandleTag(false, tag, text, null);
                        }
                        break;
                }
            }

            private void Characters(string chars)
            {
                var sb = new StringBuilder();
                foreach (var c in chars)
                {
                    if (c == ' ' || c == '\n' || c == '\r' || c == '\t')
                    {
                        char pred;
                        if (sb.Length == 0)
                        {
                            pred = text.Length() == 0 ? '\n' : text.CharAt(text.Length() - 1);
                        }
                        else
                        {
                            pred = sb[sb.Length - 1];
                        }
                        if (pred != ' ' && pred != '\n')
                        {
                            sb.Append(' ');
                        }
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                if (sb.Length > 0)
                {
                    text.Append(sb.ToString());
                }
            }

            private void AppendNewlines(int minNewline)
            {
                int len = text.Length();
                if (len == 0)
                {
                    return;
                }
                int existing = 0;
                for (int i = len - 1; i >= 0 && text.CharAt(i) == '\n'; i--)
                {
                    existing++;
                }
                for (int j = existing; j < minNewline; j++)
                {
                    text.Append("\n");
                }
            }

            private void StartBlock(int margin)
            {
                if (margin > 0)
                {
                    AppendNewlines(margin);
                    Start(new Mark { Kind = "newline", Newlines = margin });
                }
            }

            private void EndBlock()
            {
                if (Last("newline") is Mark n)
                {
                    AppendNewlines(n.Newlines);
                    text.RemoveSpan(n);
                }
            }

            private void Start(Mark mark)
            {
                int len = text.Length();
                text.SetSpan(mark, len, len, SpanTypes.InclusiveExclusive);
            }

            private Mark Last(string kind) =>
                text.GetSpans(0, text.Length(), Java.Lang.Class.FromType(typeof(Mark))).OfType<Mark>().LastOrDefault(m => m.Kind == kind);

            private void End(string kind, Java.Lang.Object replacement)
            {
                if (Last(kind) is Mark mark)
                {
                    SetFromMark(mark, replacement);
                }
            }

            private void SetFromMark(Mark mark, params Java.Lang.Object[] replacements)
            {
                int where = text.GetSpanStart(mark);
                text.RemoveSpan(mark);
                int len = text.Length();
                if (where != len)
                {
                    foreach (var span in replacements)
                    {
                        text.SetSpan(span, where, len, SpanTypes.ExclusiveExclusive);
                    }
                }
            }
        }
    }
}
