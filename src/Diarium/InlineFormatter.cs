/*
 * Turns bold, italic, underline, strikethrough and list formats on and off over a range of a
 * RichTextView's text by adding, trimming and joining spans. Toggle asks ContainsInlineStyle
 * whether the range is covered; if so it removes the covering span and re-adds the parts outside
 * the range, otherwise ApplyInlineStyle creates or widens one span that also absorbs same-type
 * spans touching the range. ToJavaClass and ToSpan map a TextFormat to the span class used for
 * lookups and to a new span instance. MergeInlineSpans walks the whole text and joins overlapping
 * or touching spans of the four inline types so each run is held by one span.
 */
using Android.Text;
using Android.Text.Style;
using Java.Lang;
using System;
using System.Linq;
using Math = System.Math;

namespace Diarium
{
    public static class InlineFormatter
    {
        public static void Toggle(RichTextView editor, TextFormat textFormat, int start, int end)
        {
            if (editor.ContainsInlineStyle(textFormat, start, end))
            {
                var editable = editor.EditableText;
                // The first span of this type found in the range is the one that gets split.
                var span = editable.GetSpans(start, end, textFormat.ToJavaClass()).FirstOrDefault();
				
				if (span != null)
				{
					int spanStart = editable.GetSpanStart(span);
					int spanEnd = editable.GetSpanEnd(span);
					
					editable.RemoveSpan(span);
					
					// Example: a span over 2–10 toggled off for 4–6 is removed, then 2–4 and 6–10
					// are added back, leaving 4–6 plain.
					if (spanStart < start) editable.SetSpan(textFormat.ToSpan(), spanStart, start, SpanTypes.ExclusiveExclusive);
					// The tail is ExclusiveInclusive so typing at its end extends it; the head is
					// ExclusiveExclusive so text typed at the cut point stays plain.
					if (spanEnd > end) editable.SetSpan(textFormat.ToSpan(), end, spanEnd, SpanTypes.ExclusiveInclusive);
				}
            }
            else if (start < end) editor.ApplyInlineStyle(textFormat, start, end);
        }

        public static bool ContainsInlineStyle(this RichTextView editor, TextFormat textFormat, int start, int end)
        {
            var editable = editor.EditableText;
            var span = editable.GetSpans(start, end, textFormat.ToJavaClass()).FirstOrDefault();
            if (span == null) return false;

            var spanStart = editable.GetSpanStart(span);
            // With a bare cursor, the style counts as on when the span starts before the cursor,
            // or when the cursor is at 0 and a span was found.
            if (start == end) return start == 0 || spanStart < start;
			
            var spanEnd = editable.GetSpanEnd(span);
            // Covered when the span starts at or before start and ends at or after end; e.g. a
            // span over 2–10 covers 4–6 but not 1–6.
            return spanStart <= start && !(spanEnd < end);
        }

        public static Class ToJavaClass(this TextFormat format)
        {
            switch (format)
            {
                case TextFormat.Bold:
                    return BoldSpan.JavaClass;
                case TextFormat.Italic:
                    return ItalicSpan.JavaClass;
                case TextFormat.Strikethrough:
                    return MyStrikethroughSpan.JavaClass;
                case TextFormat.Underline:
                    return MyUnderlineSpan.JavaClass;
                case TextFormat.OrderedList:
                    return OrderedListSpan.JavaClass;
                case TextFormat.UnorderedList:
                    return UnorderedListSpan.JavaClass;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format));
            }
        }

        public static Java.Lang.Object ToSpan(this TextFormat textFormat)
        {
            switch (textFormat)
            {
                case TextFormat.Bold:
                    return new BoldSpan();
                case TextFormat.Italic:
                    return new ItalicSpan();
                case TextFormat.Strikethrough:
                    return new MyStrikethroughSpan();
                case TextFormat.Underline:
                    return new MyUnderlineSpan();
                case TextFormat.OrderedList:
                    return new OrderedListSpan();
                case TextFormat.UnorderedList:
                    return new UnorderedListSpan();
                default:
                    throw new ArgumentOutOfRangeException(nameof(textFormat));
            }
        }

        public static void ApplyInlineStyle(this RichTextView editor, TextFormat textFormat, int start, int end)
        {
            var editable = editor.EditableText;

            // The lookup range is widened by one character on each side, within the text bounds,
            // so same-type spans just before or after the range are found and joined.
            int lastRangeStart = start > 0 ? start - 1 : start;
            int lastRangeEnd = editor.Length() > end ? end + 1 : end;

            var lastSpans = editable.GetSpans(lastRangeStart, lastRangeEnd, textFormat.ToJavaClass());
            // Example: bold over 0–4 and applying 4–7 gives a lookup over 3–8 that finds it, so
            // start becomes 0 and end stays 7.
            start = Math.Min(start, lastSpans.Select(x => editable.GetSpanStart(x)).DefaultIfEmpty(start).Min());
            end = Math.Max(end, lastSpans.Select(x => editable.GetSpanEnd(x)).DefaultIfEmpty(end).Max());

            // The first found span is reused with the merged bounds and the rest are removed, so
            // one span of this type covers the whole range.
            var existingSpan = lastSpans.FirstOrDefault();
            foreach (var s in lastSpans.Skip(1)) editable.RemoveSpan(s);

            editable.SetSpan(existingSpan ?? textFormat.ToSpan(), start, end, SpanTypes.ExclusiveInclusive);
        }
		
		public static Class CharacterStyleClass = Class.FromType(typeof(CharacterStyle));

        public static void MergeInlineSpans(this IEditable editable)
        {
            int length = editable.Length();
            BoldSpan lastBoldSpan = null;
            ItalicSpan lastItalicSpan = null;
            MyUnderlineSpan lastUnderlineSpan = null;
            MyStrikethroughSpan lastStrikethroughSpan = null;

            int i, transition;
            // Steps from one span transition to the next; a span is seen in every segment it
            // covers, and the last tracked span per type carries across segments.
            for (i = 0; i < length; i = transition)
            {
                transition = editable.NextSpanTransition(i, length, CharacterStyleClass);
                var spans = editable.GetSpans(i, transition, CharacterStyleClass);
				
                foreach (var span in spans)
                {
                    if (span is BoldSpan bold) lastBoldSpan = editable.TryMerge(lastBoldSpan, bold);
                    else if (span is ItalicSpan italic) lastItalicSpan = editable.TryMerge(lastItalicSpan, italic);
                    else if (span is MyUnderlineSpan underlined) lastUnderlineSpan = editable.TryMerge(lastUnderlineSpan, underlined);
                    else if (span is MyStrikethroughSpan strikethrough) lastStrikethroughSpan = editable.TryMerge(lastStrikethroughSpan, strikethrough);
                }
            }
        }

        private static T TryMerge<T>(this IEditable editable, T lastSpan, T newSpan) where T : CharacterStyle
        {
            // The same span met again in a later segment needs no merge.
            if (lastSpan == newSpan) return lastSpan;
			
            int lastSpanEnd = editable.GetSpanEnd(lastSpan);
            int newSpanStart = editable.GetSpanStart(newSpan);
			
            // Overlapping or touching spans merge: bold over 0–4 and 4–9 becomes one span over 0–9
            // held by the earlier one.
            if (lastSpanEnd >= newSpanStart)
            {
                int lastSpanStart = editable.GetSpanStart(lastSpan);
                int newSpanEnd = editable.GetSpanEnd(newSpan);
				
                editable.SetSpan(lastSpan, Math.Min(lastSpanStart, newSpanStart), Math.Max(lastSpanEnd, newSpanEnd), SpanTypes.ExclusiveInclusive);
                editable.RemoveSpan(newSpan);
				
                return lastSpan;
            }
            
			// With a gap between them, the new span becomes the one tracked for later merges.
			return newSpan;
        }
    }
}
