/*
 * Adds link support to the rich text views. A movement method opens or highlights the URL span
 * under a touch. Extension methods check for links, and they add, edit or remove links in a
 * RichTextView through a dialog. The dialog is filled in from a link touching the selection or, if
 * there is none, from a web URL on the clipboard. The result is handed to the editor's SetLink.
 */
using System;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;
using Google.Android.Material.Dialog;
using System.Linq;
using static MeltaRo.Tools;

namespace Diarium
{
	public class EnhancedMovementMethod : Android.Text.Method.ArrowKeyMovementMethod
	{
		public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent ev)
		{
			var action = ev.Action;
			// Only Up and Down are checked for links; every other action goes straight to the base
			// behavior.
			if (action is MotionEventActions.Up or MotionEventActions.Down)
			{
				// Converts touch coordinates into the text layout's space, scrolled text included,
				// so the offset matches the character under the finger.
				int x = (int)ev.GetX() - widget.TotalPaddingLeft + widget.ScrollX;
				int y = (int)ev.GetY() - widget.TotalPaddingTop + widget.ScrollY;

				var offset = widget.Layout.GetOffsetForHorizontal(widget.Layout.GetLineForVertical(y), x);
				// Only the first URL span at the touched offset is acted on.
				if (buffer.GetSpans(offset, offset, LinkFormatter.URLSpanClass).FirstOrDefault() is URLSpan urlSpan)
				{
					if (action == MotionEventActions.Up)
					{
						LaunchUri(urlSpan.URL);
					}
					else if (action == MotionEventActions.Down)
					{
						// On Down the whole link is selected. The guard skips a span that is no
						// longer attached, for which the start is -1.
						var spanStart = buffer.GetSpanStart(urlSpan);
						var spanEnd = buffer.GetSpanEnd(urlSpan);
						if (spanStart >= 0 && spanEnd >= spanStart)
							Android.Text.Selection.SetSelection(buffer, spanStart, spanEnd);
					}
					// Returning true here means the base method never handles these touches on a
					// link.
					return true;
				}
			}
			return base.OnTouchEvent(widget, buffer, ev);
		}
	}

	public static class LinkFormatter
	{
		/// <summary>
		/// Java class token for querying URLSpan instances through GetSpans.
		/// </summary>
		public static Java.Lang.Class URLSpanClass = Java.Lang.Class.FromType(typeof(URLSpan));

		/// <summary>
		/// Returns the text of the first clip item only when the whole text matches the platform
		/// web URL pattern. With no clip or no match it returns an empty string.
		/// </summary>
		private static string GetUrlFromClipboard()
		{
			var clipboard = Android.App.Application.Context.GetSystemService("clipboard") as Android.Content.ClipboardManager;
			if (!clipboard.HasPrimaryClip || clipboard.PrimaryClip == null || clipboard.PrimaryClip.ItemCount <= 0)
				return "";

			var url = clipboard.PrimaryClip.GetItemAt(0).Text ?? "";
			if (!Android.Util.Patterns.WebUrl.Matcher(url).Matches())
				return "";

			return url;
		}

		public static void ShowLinkDialog(this RichTextView editor)
		{
			string url = "";
			string anchor = "";
			var editable = editor.EditableText;
			int start, end;

			start = editor.SelectionStart;
			end = editor.SelectionEnd;

			//only edit urls at cursor:
			var urlSpan = editable.GetSpans(start, end, URLSpanClass).FirstOrDefault() as URLSpan;
			// Widens the range to the whole link so that editing replaces all of it. For example,
			// a caret at 5 inside a link over 3..10 gives start 3 and end 10.
			if (urlSpan != null)
			{
				start = Math.Min(start, editable.GetSpanStart(urlSpan));
				end = Math.Max(end, editable.GetSpanEnd(urlSpan));
				url = urlSpan.URL;
			}
			else
			{
				url = GetUrlFromClipboard();
			}
			anchor = editable.SubSequence(start, end);

			var view = LayoutInflater.From(editor.Context)!.Inflate(Resource.Layout.dialog_link, null)!;
			var urlInput = view.FindViewById<TextInputEditText>(Resource.Id.linkUrl);
			var anchorInput = view.FindViewById<TextInputEditText>(Resource.Id.linkAnchor);
			urlInput.Text = url;
			anchorInput.Text = anchor;

			var builder = new MaterialAlertDialogBuilder(editor.Context)
				.SetView(view)
				.SetPositiveButton(Resource.String.textOk, (s, e) =>
				{
					// A blank URL becomes "#" and a blank anchor takes the URL, so the new link
					// always has visible text.
					url = urlInput.Text.Trim();
					url = url == "" ? "#" : url;
					anchor = anchorInput.Text.Trim();
					anchor = anchor == "" ? url : anchor;
					var text = new Android.Text.SpannableStringBuilder(anchor);
					// Exclusive bounds keep text typed just before or after the link out of it.
					text.SetSpan(new URLSpan(url), 0, anchor.Length, SpanTypes.ExclusiveExclusive);
					// Passes the original span, which is null for a new link, together with the
					// widened range.
					editor.SetLink(urlSpan, text, start, end);
				})
				.SetTitle(Resource.String.linkDialogTitle)
				.SetNegativeButton(Resource.String.textCancel);
			// Remove is offered only when an existing link is being edited; it calls SetLink with
			// null text.
			if (urlSpan != null)
				builder.SetNeutralButton(Resource.String.removeText, (s, e) => editor.SetLink(urlSpan, null, start, end));
			builder.Show();
		}

		public static bool ContainsLink(this RichTextView editor, int start, int end)
		{
			var editable = editor.EditableText;
			// True when GetSpans finds a URL span in start..end.
			return editable.GetSpans(start, end, URLSpanClass).FirstOrDefault() is URLSpan;
		}
	}
}
