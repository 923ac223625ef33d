/*
 * Declares the span types the editor applies, each a subclass of a platform style span that also
 * implements MySpan. Each exposes its Java class in JavaClass, which InlineFormatter passes to
 * span lookups so that only spans of that subclass are returned.
 */
using Android.Text.Style;
using Java.Lang;

namespace Diarium
{
    public class BoldSpan : StyleSpan, MySpan
    {
        public BoldSpan() : base(Android.Graphics.TypefaceStyle.Bold) { }
		
        public static Class JavaClass = Class.FromType(typeof(BoldSpan));
    }

    public class ItalicSpan : StyleSpan, MySpan
    {
        public ItalicSpan() : base(Android.Graphics.TypefaceStyle.Italic) { }
		
        public static Class JavaClass = Class.FromType(typeof(ItalicSpan));
    }

    public class MyUnderlineSpan : UnderlineSpan, MySpan
    {
        public MyUnderlineSpan() : base() { }
		
        public static Class JavaClass = Class.FromType(typeof(MyUnderlineSpan));
    }

    public class MyStrikethroughSpan : StrikethroughSpan, MySpan
    {
        public MyStrikethroughSpan() : base() { }
		
        public static Class JavaClass = Class.FromType(typeof(MyStrikethroughSpan));
    }
}
