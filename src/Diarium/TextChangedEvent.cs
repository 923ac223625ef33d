/*
 * Records one text change in the shape of the platform's onTextChanged arguments plus derived
 * values. The old text is captured at construction, and OnTextChanged stores the new text and
 * computes the end of the inserted region, the net character count and whether a newline was
 * typed.
 */
using Android.Text;

namespace Diarium
{
	public class TextChangedEvent
	{
		public string prevText;
		public Java.Lang.ICharSequence text;
		public int before;
		public int start;
		public int count;
		public int end;
		public int numberOfAddedCharacters;
		public int inputStart;
		public bool isAddingCharacters;
		public bool isNewline;

		public TextChangedEvent(Java.Lang.ICharSequence oldText)
		{
			prevText = oldText.ToString();
		}

		public void OnTextChanged(Java.Lang.ICharSequence text, int start, int before, int count)
		{
			this.text = text;
			this.before = before;
			this.count = count;
			this.start = start;

			end = start + count;

			// Example: replacing 2 characters with 5 at start 10 gives end 15, a net gain of 3 and
			// inputStart 12.
			numberOfAddedCharacters = count - before;
			isAddingCharacters = numberOfAddedCharacters > 0;
			inputStart = end - numberOfAddedCharacters;
			isNewline = isAddingCharacters && text.CharAt(start) == '\n';
		}
	}
}
