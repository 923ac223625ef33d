// Stand-in for AndroidX CoordinatorLayout and Core's view helpers (pairs, insets): they keep what the
// code gives them; the device has no system bars or keyboard insets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            public Behavior Behavior { get; set; }
        }

        public abstract class Behavior : Java.Lang.Object
        {
        }
    }
}

namespace AndroidX.Core.Util
{
    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second)
        {
            First = first;
            Second = second;
        }

        public Java.Lang.Object First { get; }
        public Java.Lang.Object Second { get; }
    }
}

namespace AndroidX.Core.Graphics
{
    public class Insets : Java.Lang.Object
    {
        internal Insets(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace AndroidX.Core.View
{
    public interface IOnApplyWindowInsetsListener : Android.Runtime.IJavaObject
    {
        WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
    }

    /// <summary>Window insets: the device has no system bars or keyboard that take room.</summary>
    public class WindowInsetsCompat : Java.Lang.Object
    {
        /// <summary>
        /// The type mask is ignored in this stub, and every call gives zero on all four sides,
        /// whereas AndroidX reports the room that the requested bars or keyboard take.
        /// </summary>
        public AndroidX.Core.Graphics.Insets GetInsets(int typeMask) => new AndroidX.Core.Graphics.Insets(0, 0, 0, 0);

        public static class Type
        {
            public static int Ime() => 8;
        }
    }
}
