/*
 * Converts between Android spanned text and a small HTML subset in both directions: p paragraphs,
 * ul/ol lists with li items, and strong, em, u, s and a inline tags. ToHtml walks the text line by
 * line and, within each line, from one character-style span transition to the next. It keeps a
 * stack of open tags that OpenTag and CloseTag update in step with the output. FromHtml parses
 * with HtmlAgilityPack, and IterateChildNodes appends text recursively, setting a span over each
 * element's content once its children are in. The marker character that FromHtml appends after the
 * last block is dropped from ToHtml's output, and FromHtml deletes it itself when no list was
 * built.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Android.Text.Style;
using static MeltaRo.Tools;
using System.Linq;
using System.Text;
using Android.Text;
using Java.Lang;
using Android.Webkit;
using static Diarium.Helper;
using StringBuilder = System.Text.StringBuilder;

namespace Diarium
{
    public static class MyHtml
    {
        /// <summary>
        /// FromHtml appends this in place of a newline after the final paragraph or list, so the
        /// last block still ends with a character; ToHtml removes every occurrence from its result.
        /// </summary>
        public const char END_OF_BUFFER_MARKER = '\u200B';

        /// <summary>
        /// Each newline-separated line becomes its own p, or an li when a list span covers it;
        /// consecutive lines of the same list kind share one ul or ol. Inline tags are closed or
        /// opened only where the style differs between span transitions.
        /// </summary>
        public static string ToHtml(this ISpanned text)
        {
            // Every tag written as opening is pushed here, and all closing goes through CloseTag,
            // so the output stays properly nested.
            var openTags = new Stack<string>();
            var sb = new StringBuilder();
            string currentBlockTag = null;
            // URL of the currently open a tag, used to tell two adjacent links apart.
            string openUrl = null;

            Func<Java.Lang.Object, bool> isOrderedListSpan = x => x is OrderedListSpan;
            Func<Java.Lang.Object, bool> isBoldSpan = x => x is BoldSpan;
            Func<Java.Lang.Object, bool> isItalicSpan = x => x is ItalicSpan;
            Func<Java.Lang.Object, bool> isUnderlineSpan = x => x is MyUnderlineSpan;
            Func<Java.Lang.Object, bool> isStrikethroughSpan = x => x is MyStrikethroughSpan;

            int end;
            int currentIndex = 0;
            int length = text.Length();

            // Using "<=" processes one more empty line after a trailing newline. For "ab\n"
            // (length 3) the lines are 0..2 and 3..3, giving "<p>ab</p><p></p>". Empty text still
            // makes one pass and opens a p.
            while (currentIndex <= length)
            {
                // Iterate line by line
                end = TextUtils.IndexOf(text, '\n', currentIndex, length);

                if (end < 0)
                    end = length;

                // Only the first ordered and the first unordered list span overlapping the line
                // are considered.
                var spans = text.GetSpans(currentIndex, end, ListSpan.JavaClass);
                var orderedListSpan = spans.FirstOrDefault(isOrderedListSpan);
                var unorderedListSpan = spans.FirstOrDefault(x => x is UnorderedListSpan);

                int next;
                int localIndex = currentIndex;
                bool atLineStart = true;

                // Iterate every styled span in the current line
                while (true)
                {
                    // The range localIndex..next has one uniform set of character styles, since
                    // next is the following point where any style starts or ends, capped at end.
                    next = text.NextSpanTransition(localIndex, end, InlineFormatter.CharacterStyleClass);

                    var styleSpans = text.GetSpans(localIndex, next, InlineFormatter.CharacterStyleClass);

                    bool isBold = styleSpans.Any(isBoldSpan);
                    bool isItalic = styleSpans.Any(isItalicSpan);
                    bool isUnderline = styleSpans.Any(isUnderlineSpan);
                    bool isStrikethrough = styleSpans.Any(isStrikethroughSpan);
                    // A list span counts only if it ends after this position, so a span ending
                    // exactly at the line start belongs to the previous line; ul wins over ol when
                    // both apply.
                    var isUnOrderedList = unorderedListSpan != null && text.GetSpanEnd(unorderedListSpan) > localIndex;
                    var isOrderedList = orderedListSpan != null && text.GetSpanEnd(orderedListSpan) > localIndex;
                    var blockTag = isUnOrderedList ? "ul" : (isOrderedList ? "ol" : "p");

                    if (atLineStart)
                    {
                        // Close and reopen block level tags if block tag has changed
                        if (blockTag != currentBlockTag || currentBlockTag == "p")
                        {
                            // CloseTag pops everything up to and including the block tag, which
                            // also closes inline tags left open by a previous p line. A p is
                            // closed and reopened on every line, while a ul or ol stays open
                            // across lines. On the first line currentBlockTag is null and the
                            // stack is empty, so nothing is written.
                            CloseTag(currentBlockTag, openTags, sb);
                            currentBlockTag = blockTag;
                            OpenTag(currentBlockTag, openTags, sb);
                        }

                        if (currentBlockTag != "p")
                        {
                            OpenTag("li", openTags, sb);
                        }

                        atLineStart = false;
                    }

                    // Newlines at the slice edges are dropped, so line breaks never reach the HTML
                    // and are expressed only through block and li tags.
                    var slice = text.SubSequence(localIndex, next).Trim('\n');

                    if (slice.Length > 0)
                    {
                        // The loop restarts after each close because CloseTag also pops every tag
                        // opened above the one closed. Example: with stack p, strong, em and an
                        // italic-only slice, closing strong writes </em></strong>, and the restart
                        // reopens em.
                        while (true)
                        {
                            #region Inline styling
                            if (isBold)
                            { if (!openTags.Contains("strong")) OpenTag("strong", openTags, sb); }
                            else if (openTags.Contains("strong")) { CloseTag("strong", openTags, sb); continue; }

                            if (isItalic)
                            { if (!openTags.Contains("em")) OpenTag("em", openTags, sb); }
                            else if (openTags.Contains("em")) { CloseTag("em", openTags, sb); continue; }

                            if (isStrikethrough)
                            { if (!openTags.Contains("s")) OpenTag("s", openTags, sb); }
                            else if (openTags.Contains("s")) { CloseTag("s", openTags, sb); continue; }

                            if (isUnderline)
                            { if (!openTags.Contains("u")) OpenTag("u", openTags, sb); }
                            else if (openTags.Contains("u")) { CloseTag("u", openTags, sb); continue; }

                            // Needs to be the last (first)
                            var url = styleSpans.FirstOrDefault(x => x is URLSpan) as URLSpan;
                            // Because the link is handled after the styles, a is pushed last and
                            // so is innermost; closing a style below it also closes it, and the
                            // restart reopens it.
                            if (url != null)
                            {
                                // A link right after another one closes that one first.
                                if (openTags.Contains("a") && openUrl != url.URL) { CloseTag("a", openTags, sb); continue; }
                                if (!openTags.Contains("a"))
                                {
                                    // The href is HTML-encoded, and openUrl records the raw URL
                                    // for the comparison above.
                                    sb.Append("<a href=\"" + HtmlEncode(url.URL) + "\">");
                                    openTags.Push("a");
                                    openUrl = url.URL;
                                }
                                break;
                            }
                            else if (openTags.Contains("a")) { CloseTag("a", openTags, sb); continue; }
                            break;
                            #endregion
                        }

                        // The text is encoded, and FromHtml decodes it again.
                        sb.Append(HtmlEncode(slice));
                    }


                    // An empty line reaches this immediately, since next equals end.
                    if (next == end)
                        break;
                    else localIndex = next;
                }

                // Closing li pops every inline tag opened inside it, so list items never leave
                // styles open into the next line.
                if (currentBlockTag != "p")
                {
                    CloseTag("li", openTags, sb);
                }

                // Skips the newline itself.
                currentIndex = end + 1;
            }

            // null matches no pushed tag, so the whole stack is closed innermost first.
            CloseTag(null, openTags, sb);

            if (sb.Length > 0)
            {
                var value = sb.ToString();

                value = value.Replace(END_OF_BUFFER_MARKER.ToString(), "");

                return value;
            }
            else
                return "<p></p>";
        }

        /// <summary>
        /// Writing and pushing together keeps the stack matched to the output.
        /// </summary>
        static void OpenTag(string tag, Stack<string> tagStack, StringBuilder sb)
        {
            sb.Append("<" + tag + ">");
            tagStack.Push(tag);
        }

        /// <summary>
        /// Pops and writes closing tags until the given tag itself is closed, so tags nested above
        /// it close first. If the tag is null or not on the stack, the whole stack is emptied; an
        /// empty stack ends the loop.
        /// </summary>
        static void CloseTag(string tag, Stack<string> tagStack, StringBuilder sb)
        {
            string poppedTag;
            do
            {
                if (!tagStack.TryPop(out poppedTag))
                    break;
                sb.Append("</" + poppedTag + ">");
            }
            while (tag != poppedTag);
        }

        #region FromHtml

        /// <summary>
        /// Reverses ToHtml; the "&lt;p&gt;&lt;/p&gt;" string it returns for empty text yields empty
        /// text here.
        /// </summary>
        public static SpannableStringBuilder FromHtml(string html)
        {
            var editable = new SpannableStringBuilder();

            if (html == "<p></p>")
                return editable;

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            IterateChildNodes(doc.DocumentNode, editable);

            int length = editable.Length();
            // List spans are set ExclusiveExclusive during the walk and re-set with the Paragraph
            // flag once all text is in place. Android throws a RuntimeException for paragraph
            // spans whose ends do not fall at a line boundary; such a span is logged with the HTML
            // and keeps its earlier flags.
            var listSpans = editable.GetSpans(0, length, ListSpan.JavaClass).ToList();
            listSpans.ForEach(l =>
            {
                try
                {
                    editable.SetSpan(l, editable.GetSpanStart(l), editable.GetSpanEnd(l), SpanTypes.Paragraph);
                }
                catch (RuntimeException ex)
                {
                    LogException(ex, new Dictionary<string, string> { { "html", html } });
                    LogException(new System.Exception(html), null);
                }
            });

            // Remove the trailing end-of-buffer marker when there is no list; it is only needed after a list
            if (listSpans.Count == 0 && length > 0 && editable.CharAt(length - 1) == END_OF_BUFFER_MARKER)
            {
                editable.Delete(length - 1, length);
            }

            // Merge spans so that their number is decreased heavily
            InlineFormatter.MergeInlineSpans(editable);

            return editable;
        }

        /// <summary>
        /// Children are appended depth-first, so the start captured before each recursive call and
        /// the length after it bound exactly that element's text. li outside ul/ol is ignored, as
        /// are non-li children of ul/ol. Any other element, such as html, body or div, adds only
        /// its children's text, with no newline.
        /// </summary>
        static void IterateChildNodes(HtmlNode parentNode, SpannableStringBuilder editable)
        {
            int listItemCount = 0;
            foreach (var node in parentNode.ChildNodes)
            {
                if (node.Name == "li")
                {
                    switch (parentNode.Name)
                    {
                        case "ul":
                        case "ol":
                            // A newline goes before every item except the first, so items are
                            // separated with no trailing break.
                            if (listItemCount++ > 0)
                            {
                                editable.Append("\n");
                            }
                            IterateChildNodes(node, editable);
                            break;
                    }
                }
                else if (parentNode.Name != "ul" && parentNode.Name != "ol")
                {
                    switch (node.Name)
                    {
                        case "ul":
                        case "ol":
                            {
                                int start = editable.Length();
                                IterateChildNodes(node, editable);
                                // The terminator lies inside the list span, so the span ends on a
                                // line boundary, which the Paragraph flag and ToHtml's span-end
                                // test both need. The marker is used where no sibling follows.
                                editable.Append(node.NextSibling != null ? '\n' : END_OF_BUFFER_MARKER);
                                ListSpan listSpan;

                                if (node.Name == "ul")
                                    listSpan = new UnorderedListSpan();
                                else
                                    listSpan = new OrderedListSpan();

                                editable.SetSpan(listSpan, start, editable.Length(), SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "p":
                            IterateChildNodes(node, editable);
                            // A paragraph ends with a newline only when a sibling follows. The
                            // last one gets the marker only if some text was produced, so an empty
                            // document stays empty.
                            if (node.NextSibling != null)
                                editable.Append('\n');
                            else if (editable.Length() > 0)
                                editable.Append(END_OF_BUFFER_MARKER);
                            break;
                        default:
                            if (node is HtmlTextNode textNode)
                            {
                                // Entities are decoded, reversing ToHtml's encoding.
                                editable.Append(System.Net.WebUtility.HtmlDecode(textNode.Text));
                            }
                            else if (node.Name == "strong")
                            {
                                int start = editable.Length();
                                IterateChildNodes(node, editable);
                                editable.SetSpan(new BoldSpan(), start, editable.Length(), SpanTypes.ExclusiveExclusive);
                            }
                            else if (node.Name == "em")
                            {
                                int start = editable.Length();
                                IterateChildNodes(node, editable);
                                editable.SetSpan(new ItalicSpan(), start, editable.Length(), SpanTypes.ExclusiveExclusive);
                            }
                            else if (node.Name == "u")
                            {
                                int start = editable.Length();
                                IterateChildNodes(node, editable);
                                editable.SetSpan(new MyUnderlineSpan(), start, editable.Length(), SpanTypes.ExclusiveExclusive);
                            }
                            else if (node.Name == "s")
                            {
                                int start = editable.Length();
                                IterateChildNodes(node, editable);
                                editable.SetSpan(new MyStrikethroughSpan(), start, editable.Length(), SpanTypes.ExclusiveExclusive);
                            }
                            else if (node.Name == "a")
                            {
                                var hrefAttr = node.Attributes["href"];
                                // An a without href keeps its text but gets no link span.
                                if (hrefAttr != null)
                                {
                                    int start = editable.Length();
                                    IterateChildNodes(node, editable);
                                    editable.SetSpan(new URLSpan(System.Net.WebUtility.HtmlDecode(hrefAttr.Value)), start, editable.Length(), SpanTypes.ExclusiveExclusive);
                                }
                                else
                                    IterateChildNodes(node, editable);
                            }
                            else
                                IterateChildNodes(node, editable);
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
