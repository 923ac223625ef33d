using Android.Text;
using System;
using System.Linq;

namespace Diarium
{
	/// <summary>
	/// Html.FromHtml does not handle ul/ol/li here, so ReplaceListTags renames them to custom tags
	/// this handler turns into bullets or numbers.
	/// </summary>
	public class ListTagHandler : Java.Lang.Object, global::Android.Text.Html.ITagHandler
	{
		const string OL_TAG = "ordered";
		const string UL_TAG = "unordered";
		const string LI_TAG = "listitem";

		private bool isBullet; 
		private int itemNumber;
		private int listOpenIndex;

		public void HandleTag(bool opening, string tag, IEditable output, Org.Xml.Sax.IXMLReader xmlReader)
		{ 
			if (tag == UL_TAG || tag == OL_TAG)
			{ 
				itemNumber = 0;

				// Lists start and end on their own line.
				if (output.Length() > 1 && output.Last() != '\n')
				{
					output.Append("\n");
				} 

				if (opening)
				{
					isBullet = tag == UL_TAG;
					listOpenIndex = output.Length();
				} 
			}
			else if (tag == LI_TAG)
			{ 
				if (opening)
				{
					// Items after the first start a new line in place of whatever text (such as
					// whitespace) followed the previous item; listOpenIndex moves past that newline.
					if (itemNumber++ > 0)
					{
						output.Replace(listOpenIndex, output.Length(), "\n");
						listOpenIndex++;
					}

					string insert = isBullet ? "• " : Java.Lang.String.Format("%d. ", itemNumber);
					// Replaces whatever text still lies before this opening (such as whitespace
					// after the list's opening tag) with the marker, e.g. "2. ".
					output.Replace(listOpenIndex, output.Length(), insert);
				}
				else
				{
					listOpenIndex = output.Length();
				} 
			}
		}

		public static string ReplaceListTags(string html)
		{ 
			// An empty paragraph gets a non-breaking space so it is not dropped and still gives a
			// blank line.
			html = html.Replace("<p></p>", "<p>&nbsp;</p>");
			// Attributes on list tags are thrown away, and the matching ignores case.
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)<ul[^>]*>", "<" + UL_TAG + ">");
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)</ul>", "</" + UL_TAG + ">");
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)<ol[^>]*>", "<" + OL_TAG + ">");
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)</ol>", "</" + OL_TAG + ">");
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)<li[^>]*>", "<" + LI_TAG + ">");
			html = System.Text.RegularExpressions.Regex.Replace(html, "(?i)</li>", "</" + LI_TAG + ">");

			return html;
		}
	}
}
