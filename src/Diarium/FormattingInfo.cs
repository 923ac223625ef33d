/*
 * Holds on/off states for bold, italic, underline, strikethrough, link and both list kinds; every
 * flag starts true.
 */
using MeltaRo;

namespace Diarium
{
	public class FormattingInfo
	{
		public bool IsBold { get; set; } = true;
		public bool IsItalic { get; set; } = true;
		public bool IsUnderline { get; set; } = true;
		public bool IsStrikethrough { get; set; } = true;
		public bool HasLink { get; set; } = true;
		public bool IsUnorderedList { get; set; } = true;
		public bool IsOrderedList { get; set; } = true;
	}
}
