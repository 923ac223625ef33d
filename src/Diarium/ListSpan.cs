/*
 * Adds list formatting by paragraph to the rich text editor. ListSpan draws a bullet, or a number
 * for ordered lists, inside a 120-pixel leading margin. ListFormatter toggles lists on the
 * selected lines. It first decides whether to add or remove a list, expands the selection to whole
 * lines, and cuts existing list spans out of that range while keeping their parts outside it. It
 * then appends a zero-width space if the text does not end in one, sets the new span, and merges
 * neighbouring spans of the same kind.
 */
using System;
using Android.Text.Style;
using Android.Graphics;
using Android.Text;
using System.Linq;
using Diarium;

namespace Diarium
{
	public class ListSpan : LeadingMarginSpanStandard
	{
		/// <summary>
		/// This width goes to the base margin span; the marker itself is placed at a fixed 90
		/// inside it.
		/// </summary>
		protected const int leadWidth = 120;
		/// <summary>
		/// Lets GetSpans filter by type. GetSpans matches instances, so the base token finds both
		/// subclasses.
		/// </summary>
		public static Java.Lang.Class JavaClass = Java.Lang.Class.FromType(typeof(ListSpan));

		public ListSpan() : base(leadWidth) { }

		public override void DrawLeadingMargin(Canvas c, Paint p, int x, int dir, int top, int baseline, int bottom, Java.Lang.ICharSequence? text, int start, int end, bool first, Layout? layout)
		{
			// Only the first line of a paragraph gets a marker; wrapped lines only get the indent.
			if (!first) return;

			var marker = "•";
			if (this is OrderedListSpan)
				if (text is ISpanned spanned)
				{
					// The number is found by walking from the span start one newline at a time up
					// to this line. For a span at 0 over "a\nb\nc" and a line start of 4, the walk
					// goes 0→2→4 and gives index 3.
					var spanStart = spanned.GetSpanStart(this);
					int index = 1;
					while (spanStart < start)
					{
						spanStart = TextUtils.IndexOf(text, '\n', spanStart) + 1;
						index++;
					}
					// Right-to-left paragraphs put the period before the number.
					marker = Java.Lang.String.Format(dir < 0 ? ".%d" : "%d.", index);
				}

			float textWidth = p.MeasureText(marker);
			float correction = 90;
			// In left-to-right text the marker ends at 90 pixels; in right-to-left text it starts
			// 90 pixels left of x.
			float xPos = dir < 0 ? x - correction : correction - textWidth;

			c.DrawText(marker, xPos, baseline, p);
		}
	}

	public class OrderedListSpan : ListSpan
	{
		public static new Java.Lang.Class JavaClass = Java.Lang.Class.FromType(typeof(OrderedListSpan));
	}

	public class UnorderedListSpan : ListSpan
	{
		public static new Java.Lang.Class JavaClass = Java.Lang.Class.FromType(typeof(UnorderedListSpan));
	}

	public static class ListFormatter
	{
		/// <summary>
		/// With a caret, true when a span of listClass is at the caret and, unless the caret is at
		/// 0, ends after it. With a selection, true only when exactly one list span is found, its
		/// class is exactly listClass, and it covers the whole selection.
		/// </summary>
		public static bool ContainsList(this RichTextView editor, Java.Lang.Class listClass, int start, int end)
		{
			var editable = editor.EditableText;
			if (start == end)
			{
				var existingList = editable.GetSpans(start, end, listClass).FirstOrDefault();
				return existingList != null && (start == 0 || editable.GetSpanEnd(existingList) > start);
			}
			var spans = editable.GetSpans(start, end, ListSpan.JavaClass);
			return
				spans.Length == 1 &&
				spans[0].Class == listClass &&
				editable.GetSpanStart(spans[0]) <= start &&
				!(editable.GetSpanEnd(spans[0]) < end);
		}

		public static void ToggleListInternal(this RichTextView editor, TextFormat listMode)
		{
			var editable = editor.EditableText;
			int start = editor.SelectionStart;
			int end = editor.SelectionEnd;

			// Asking for a list type that already covers the selection turns the call into a
			// removal, so the same action toggles the list.
			if (listMode != TextFormat.None && editor.ContainsList(listMode.ToJavaClass(), start, end))
				listMode = TextFormat.None;

			var (rangeStart, rangeEnd) = editor.getBoundsOfText(start, end);
			start = rangeStart.Value;
			end = rangeEnd.Value;

			// With only a caret, the range grows to cover every list span it touches, so the whole
			// list is replaced.
			if (listMode != TextFormat.None && !editor.HasSelection)
			{
				foreach (var span in editable.GetSpans(start, end, ListSpan.JavaClass))
				{
					start = Math.Min(start, editable.GetSpanStart(span));
					end = Math.Max(end, editable.GetSpanEnd(span));
				}
			}

			// Each overlapping list span is removed, and its parts before start and after end are
			// rebuilt as the same kind. For example, a span over 0..30 and a range of 10..20 leave
			// spans over 0..10 and 20..30.
			foreach (var span in editable.GetSpans(start, end, ListSpan.JavaClass))
			{
				var spanStart = editable.GetSpanStart(span);
				var spanEnd = editable.GetSpanEnd(span);
				editable.RemoveSpan(span);
				if (spanStart < start)
				{
					ListSpan listSpan = span is OrderedListSpan ? new OrderedListSpan() : new UnorderedListSpan();
					editable.SetSpan(listSpan, spanStart, start, SpanTypes.Paragraph);
				}
				if (spanEnd > end)
				{
					ListSpan listSpan = span is OrderedListSpan ? new OrderedListSpan() : new UnorderedListSpan();
					editable.SetSpan(listSpan, end, spanEnd, SpanTypes.Paragraph);
				}
			}

			if (listMode == TextFormat.None)
				return;

			var length = editable.Length();
			// If the range reached the old end of the text, it is extended to include the appended
			// character.
			if (length == 0 || editable.CharAt(length - 1) != '\u200B')
			{
				editable.Append('\u200B');
				if (end == length) end++;
			}

			editable.SetSpan(listMode.ToSpan(), start, end, SpanTypes.Paragraph);
			editable.MergeListSpans();
		}

		/// <summary>
		/// Returns the lines touched by the selection, with special cases for a selection that
		/// starts on a newline or ends just after one. For example, in "ab\ncd\nef" with a caret at
		/// 4, the next newline is at 5 and the previous one at 2, so the result is (3, 6), which
		/// covers "cd\n".
		/// </summary>
		private static (Index, Index) getBoundsOfText(this RichTextView editor, int selectionStart, int selectionEnd)
		{
			var editable = editor.EditableText;
			bool isStartingCaretAfterNewline = (selectionStart != selectionEnd) && (selectionStart > 0) && (selectionStart < editable.Length()) && (editable.CharAt(selectionStart) == '\n');
			bool isStartingCaretDoubleAfterNewline = isStartingCaretAfterNewline && (selectionStart > 0) && (selectionStart < editable.Length()) && (editable.CharAt(selectionStart - 1) == '\n');
			bool isEndingCaretAfterNewline = (selectionStart != selectionEnd) && (selectionEnd > 0)
				&& (editable.Length() > selectionEnd) && editable.CharAt(selectionEnd) != '\n'
				&& editable.CharAt(selectionEnd - 1) == '\n';
			int listStartIndex;
			int listEndIndex = TextUtils.IndexOf(editable, '\n', selectionEnd);
			if (isStartingCaretDoubleAfterNewline)
				listStartIndex = selectionStart;
			else if (isStartingCaretAfterNewline)
			{
				listStartIndex = (selectionStart > 1 && editable.CharAt(selectionStart - 1) != '\n' && editable.CharAt(selectionStart - 2) == '\n' || selectionStart == 1)
					? selectionStart - 1
					: TextUtils.LastIndexOf(editable, '\n', selectionStart - 1) + 1;
				if (isEndingCaretAfterNewline)
					listEndIndex = TextUtils.IndexOf(editable, '\n', selectionEnd - 1);
			}
			else if (isEndingCaretAfterNewline)
			{
				listStartIndex = TextUtils.LastIndexOf(editable, '\n', selectionStart - 1) + 1;
				listEndIndex = TextUtils.IndexOf(editable, '\n', selectionEnd - 1);
			}
			else if (listEndIndex > 0)
			{
				listStartIndex = TextUtils.LastIndexOf(editable, '\n', selectionStart - 1) + 1;
			}
			else if (listEndIndex == -1)
			{
				listStartIndex = selectionStart == 0 ? 0 : TextUtils.LastIndexOf(editable, '\n', selectionStart) + 1;
			}
			else
			{
				listStartIndex = TextUtils.LastIndexOf(editable, '\n', selectionStart);
			}

			var resultStartIndex = listStartIndex >= 0 ? listStartIndex : 0;
			// A missing newline (-1) means the last line, so the range runs to the end of the
			// text; otherwise the range includes the newline.
			var resultEndIndex = listEndIndex >= 0 ? listEndIndex + 1 : editable.Length();

			return (resultStartIndex, resultEndIndex);
		}

		/// <summary>
		/// Walks the text from one list span transition to the next. Where several list spans
		/// overlap, all but the first one GetSpans returns are removed. Each kept span is merged
		/// with the last one of its kind.
		/// </summary>
		public static void MergeListSpans(this IEditable editable)
		{
			var length = editable.Length();
			UnorderedListSpan lastUnordered = null;
			OrderedListSpan lastOrdered = null;

			for (var i = 0; i < length; i = editable.NextSpanTransition(i, length, ListSpan.JavaClass))
			{
				ListSpan group = null;
				foreach (var span in editable.GetSpans(i, editable.NextSpanTransition(i, length, ListSpan.JavaClass), ListSpan.JavaClass))
				{
					if (group == null)
						group = span as ListSpan;
					if (group != span)
					{
						editable.RemoveSpan(span);
						continue;
					}
					if (span is UnorderedListSpan unordered)
						lastUnordered = TryMerge<UnorderedListSpan>(editable, lastUnordered, unordered);
					else if (span is OrderedListSpan ordered)
						lastOrdered = TryMerge<OrderedListSpan>(editable, lastOrdered, ordered);
				}
			}
		}

		/// <summary>
		/// Returns the span to remember as the last of its kind: lastSpan when both are the same
		/// span, null after dropping an empty span, and otherwise newSpan. When the two touch or
		/// overlap it widens lastSpan instead, so 0..10 and 10..20 become 0..20, and returns
		/// lastSpan.
		/// </summary>
		private static T? TryMerge<T>(this IEditable editable, T lastSpan, T newSpan) where T : ListSpan
		{
			if (ReferenceEquals(lastSpan, newSpan))
				return lastSpan;

			var spanStart = editable.GetSpanStart(newSpan);
			var spanEnd = editable.GetSpanEnd(newSpan);
			// Dropping an empty span also resets the tracking, so the next span of this kind
			// starts a new group.
			if (spanStart == spanEnd)
			{
				editable.RemoveSpan(newSpan);
				return default(T);
			}

			if (lastSpan == null)
				return newSpan;

			var lastEnd = editable.GetSpanEnd(lastSpan);
			if (lastEnd >= spanStart)
			{
				var lastStart = editable.GetSpanStart(lastSpan);
				editable.SetSpan(lastSpan, Math.Min(lastStart, spanStart), Math.Max(lastEnd, spanEnd), SpanTypes.Paragraph);
				editable.RemoveSpan(newSpan);
				return lastSpan;
			}

			return newSpan;
		}
	}
}
