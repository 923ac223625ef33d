// Stand-in for Google's Material Components (Xamarin.Google.Android.Material): app bar, toolbar,
// the alert dialog builder, text input, circular progress indicator, snackbar, colours and slider.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    [global::Android.Runtime.Register("com.google.android.material.appbar.AppBarLayout")]
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Only stored here; Material's AppBarLayout reads these flags to scroll or collapse
            /// the child along with the content.
            /// </summary>
            public int ScrollFlags { get; set; }
        }

        /// <summary>
        /// Empty here, so it does nothing; Material's ScrollingViewBehavior lays the scrolling view
        /// out below the AppBarLayout and moves it with the bar.
        /// </summary>
        public class ScrollingViewBehavior : AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior
        {
        }
    }

    [global::Android.Runtime.Register("com.google.android.material.appbar.MaterialToolbar")]
    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context) : base(context) { }
        public MaterialToolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    /// <summary>
    /// Derives from View here, unlike Material, whose indicator is a ProgressBar subclass, so this
    /// one draws nothing and inherits no ProgressBar members.
    /// </summary>
    [global::Android.Runtime.Register("com.google.android.material.progressindicator.CircularProgressIndicator")]
    public class CircularProgressIndicator : View
    {
        public CircularProgressIndicator(Context context) : base(context) { }
        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Indeterminate = Attributes.Get(attrs, Attributes.Android, "indeterminate") == "true";
        }

        public int TrackCornerRadius { get; set; }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    [global::Android.Runtime.Register("com.google.android.material.textfield.TextInputEditText")]
    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TextInputEditText(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.Dialog
{
    using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

    /// <summary>The Material builder: the AppCompat builder whose setters return it for chaining.</summary>
    public class MaterialAlertDialogBuilder : AlertDialog.Builder
    {
        /// <summary>
        /// The context is passed on as it is, while Material's builder wraps it in a Material theme
        /// overlay and gives the dialog its shaped background and insets.
        /// </summary>
        public MaterialAlertDialogBuilder(Context context) : base(context) { }

        public new MaterialAlertDialogBuilder SetTitle(string title) { base.SetTitle(title); return this; }
        public new MaterialAlertDialogBuilder SetTitle(int titleId) { base.SetTitle(titleId); return this; }
        public new MaterialAlertDialogBuilder SetMessage(string message) { base.SetMessage(message); return this; }
        public new MaterialAlertDialogBuilder SetMessage(int messageId) { base.SetMessage(messageId); return this; }
        public new MaterialAlertDialogBuilder SetView(View view) { base.SetView(view); return this; }
        public new MaterialAlertDialogBuilder SetCancelable(bool cancelable) { base.SetCancelable(cancelable); return this; }
        public new MaterialAlertDialogBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { base.SetItems(items, handler); return this; }
        public new MaterialAlertDialogBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { base.SetPositiveButton(text, handler); return this; }
        public new MaterialAlertDialogBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { base.SetPositiveButton(textId, handler); return this; }
        public new MaterialAlertDialogBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { base.SetNegativeButton(text, handler); return this; }
        public new MaterialAlertDialogBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { base.SetNegativeButton(textId, handler); return this; }
        public new MaterialAlertDialogBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { base.SetNeutralButton(text, handler); return this; }
        public new MaterialAlertDialogBuilder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { base.SetNeutralButton(textId, handler); return this; }
    }
}

namespace Google.Android.Material.DatePicker
{
    public interface IMaterialPickerOnPositiveButtonClickListener : global::Android.Runtime.IJavaObject
    {
        void OnPositiveButtonClick(Java.Lang.Object selection);
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private readonly string text;
        private Snackbar(string text) { this.text = text; }

        /// <summary>
        /// The view and the duration are ignored here. Material's Make looks for a suitable parent
        /// from the view and throws if it finds none, and its Show displays the bar for that
        /// duration. This stub only adds the text to Host.Toasts and passes it to Host.Raise.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public void Show()
        {
            lock (global::Android.Host.Toasts)
            {
                global::Android.Host.Toasts.Add(text);
            }
            global::Android.Host.Raise("snackbar: " + text);
        }
    }
}

namespace Google.Android.Material
{
    /// <summary>The layout attributes that the Material views read in their (Context, IAttributeSet) constructors.</summary>
    internal static class Attributes
    {
        public const string Android = "http://schemas.android.com/apk/res/android";
        public const string App = "http://schemas.android.com/apk/res-auto";

        public static string Get(IAttributeSet attrs, string ns, string name) => attrs?.GetAttributeValue(ns, name);

        /// <summary>A text: a literal or a @string resource.</summary>
        public static string Text(IAttributeSet attrs, string ns, string name)
        {
            var value = Get(attrs, ns, name);
            return value != null && value.StartsWith("@") ? global::Android.Content.Res.ResourceTable.Resolve(value) : value;
        }

        /// <summary>The id of a resource reference such as @menu/name (0 for none).</summary>
        public static int Resource(IAttributeSet attrs, string ns, string name)
        {
            var value = Get(attrs, ns, name);
            if (value == null || !value.StartsWith("@") || !value.Contains('/'))
            {
                return 0;
            }
            var slash = value.IndexOf('/');
            return global::Android.Content.Res.ResourceTable.IdOf(value.Substring(1, slash - 1), value.Substring(slash + 1));
        }

        /// <summary>A number in the android or the app namespace.</summary>
        public static float? Float(IAttributeSet attrs, string name)
        {
            var value = Get(attrs, Android, name) ?? Get(attrs, App, name);
            return float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : (float?)null;
        }
    }

    /// <summary>The Material library's own resource ids that the app names.</summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int ColorPrimary = 0x7d010000;
            public const int ColorOnPrimary = 0x7d010001;
        }
    }
}

namespace Google.Android.Material.Color
{
    public static class MaterialColors
    {
        /// <summary>The colour of a theme attribute in the context's theme, or the default.</summary>
        public static int GetColor(Context context, int attrResId, int defaultValue)
        {
            var theme = context is ContextThemeWrapper w ? w.ThemeResId : 0;
            var attribute = global::Android.Content.Res.ResourceTable.NameOf(attrResId).Name;
            var value = global::Android.Content.Res.ResourceTable.ThemeAttribute(theme, attribute);
            return value == null ? defaultValue : global::Android.Graphics.Color.ParseColor(value).ToArgb();
        }

        /// <summary>The colour roles of a seed colour: its hue and chroma at the tones of the theme.</summary>
        public static ColorRoles GetColorRoles(int color, bool isLightTheme) =>
            new ColorRoles(Tone.Set(color, isLightTheme ? 90 : 30));
    }

    public class ColorRoles : Java.Lang.Object
    {
        internal ColorRoles(int accentContainer) { AccentContainer = accentContainer; }

        public int AccentContainer { get; }
    }

    /// <summary>Dynamic colour needs the system's wallpaper palette, which the device stand-in has not.</summary>
    public static class DynamicColors
    {
        public static bool IsDynamicColorAvailable => false;

        /// <summary>Applies nothing, as dynamic colour is not available.</summary>
        public static void ApplyToActivityIfAvailable(global::Android.App.Activity activity) { }
    }

    /// <summary>
    /// A colour at another tone (CIELAB lightness L*, 0 black to 100 white) with its hue kept; the
    /// chroma is lowered as far as needed to stay within sRGB.
    /// </summary>
    internal static class Tone
    {
        public static int Set(int argb, double tone)
        {
            var (_, a, b) = ToLab(argb);
            var chroma = Math.Sqrt(a * a + b * b);
            var hue = Math.Atan2(b, a);
            for (var c = chroma; ; c = Math.Max(0, c - 1))
            {
                var rgb = FromLab(tone, c * Math.Cos(hue), c * Math.Sin(hue));
                if (rgb != null || c == 0)
                {
                    return unchecked((int)0xFF000000) | (rgb ?? Gray(tone));
                }
            }
        }

        private static int Gray(double tone)
        {
            var v = Encode(YFromL(tone));
            return v << 16 | v << 8 | v;
        }

        private static (double L, double A, double B) ToLab(int argb)
        {
            double r = Linear((argb >> 16) & 0xFF), g = Linear((argb >> 8) & 0xFF), bl = Linear(argb & 0xFF);
            double x = (0.41233895 * r + 0.35762064 * g + 0.18051042 * bl) / 0.95047;
            double y = 0.2126 * r + 0.7152 * g + 0.0722 * bl;
            double z = (0.01932141 * r + 0.11916382 * g + 0.95034478 * bl) / 1.08883;
            double fx = F(x), fy = F(y), fz = F(z);
            return (116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
        }

        // The sRGB colour of a Lab colour, or null when it lies outside sRGB.
        private static int? FromLab(double l, double a, double b)
        {
            double fy = (l + 16) / 116, fx = fy + a / 500, fz = fy - b / 200;
            double x = FInverse(fx) * 0.95047, y = YFromL(l), z = FInverse(fz) * 1.08883;
            double r = 3.2413774792388685 * x - 1.5376652402851851 * y - 0.49885366846268053 * z;
            double g = -0.9691452513005321 * x + 1.8758853451067872 * y + 0.04156585616912061 * z;
            double bl = 0.05562093689691305 * x - 0.20395524564742123 * y + 1.0571799111220335 * z;
            const double e = 1e-4;
            if (r < -e || r > 1 + e || g < -e || g > 1 + e || bl < -e || bl > 1 + e)
            {
                return null;
            }
            return Encode(r) << 16 | Encode(g) << 8 | Encode(bl);
        }

        private static double Linear(int channel)
        {
            var c = channel / 255.0;
            return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        private static int Encode(double linear)
        {
            linear = Math.Clamp(linear, 0, 1);
            var c = linear <= 0.0031308 ? linear * 12.92 : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
            return (int)Math.Round(c * 255);
        }

        private static double F(double t) => t > 216.0 / 24389 ? Math.Cbrt(t) : (24389.0 / 27 * t + 16) / 116;
        private static double FInverse(double t) => t * t * t > 216.0 / 24389 ? t * t * t : (116 * t - 16) / (24389.0 / 27);
        private static double YFromL(double l) => FInverse((l + 16) / 116);
    }
}

namespace Google.Android.Material.Elevation
{
    /// <summary>
    /// The tint that Material lays over a surface by its elevation: the theme's elevationOverlayColor
    /// (in Material 3 themes, colorPrimary) at 4.5 ln(dp + 1) + 2 percent.
    /// </summary>
    public class ElevationOverlayProvider : Java.Lang.Object
    {
        private readonly bool enabled;
        private readonly int overlayColor;
        private readonly int surfaceColor;
        private readonly float density;

        public ElevationOverlayProvider(Context context)
        {
            var theme = context is ContextThemeWrapper w ? w.ThemeResId : 0;
            string Attribute(string name) => global::Android.Content.Res.ResourceTable.ThemeAttribute(theme, name);
            int ColorOf(string value, int fallback) => value == null ? fallback : global::Android.Graphics.Color.ParseColor(value).ToArgb();
            // A theme without elevationOverlayEnabled counts as enabled here, unlike Material,
            // which treats a missing attribute as false.
            enabled = (Attribute("elevationOverlayEnabled") ?? "true") == "true";
            overlayColor = ColorOf(Attribute("elevationOverlayColor") ?? Attribute("colorPrimary"), 0);
            surfaceColor = ColorOf(Attribute("colorSurface"), global::Android.Graphics.Color.White.ToArgb());
            density = context.Resources.DisplayMetrics.Density;
        }

        /// <summary>The theme's surface colour with the overlay for the elevation (pixels), if the theme uses overlays.</summary>
        public int CompositeOverlayWithThemeSurfaceColorIfNeeded(float elevation) => enabled ? CompositeOverlay(surfaceColor, elevation) : surfaceColor;

        /// <summary>The colour with the overlay for the elevation (pixels) laid over it; its alpha is kept.</summary>
        public int CompositeOverlay(int backgroundColor, float elevation)
        {
            float fraction = 0;
            if (density > 0 && elevation > 0)
            {
                fraction = Math.Min((4.5f * (float)Math.Log(elevation / density + 1) + 2f) / 100f, 1f);
            }
            float alpha = ((overlayColor >> 24) & 0xFF) / 255f * fraction;
            int Mix(int shift) => (int)Math.Round(((overlayColor >> shift) & 0xFF) * alpha + ((backgroundColor >> shift) & 0xFF) * (1 - alpha)) << shift;
            return (backgroundColor & unchecked((int)0xFF000000)) | Mix(16) | Mix(8) | Mix(0);
        }
    }
}

namespace Google.Android.Material.Slider
{
    public interface IBaseOnChangeListener : global::Android.Runtime.IJavaObject
    {
        void OnValueChange(Java.Lang.Object slider, float value, bool fromUser);
    }

    [global::Android.Runtime.Register("com.google.android.material.slider.Slider")]
    public class Slider : View
    {
        private readonly System.Collections.Generic.List<IBaseOnChangeListener> listeners = new System.Collections.Generic.List<IBaseOnChangeListener>();
        private float value;

        public Slider(Context context) : base(context) { }
        public Slider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ValueFrom = Attributes.Float(attrs, "valueFrom") ?? ValueFrom;
            ValueTo = Attributes.Float(attrs, "valueTo") ?? ValueTo;
            StepSize = Attributes.Float(attrs, "stepSize") ?? StepSize;
            value = Attributes.Float(attrs, "value") ?? ValueFrom;
        }

        public float ValueFrom { get; set; }
        public float ValueTo { get; set; } = 1;
        public float StepSize { get; set; }

        public float Value
        {
            get => value;
            set => SetValue(value, false);
        }

        /// <summary>The user drags the slider to a value.</summary>
        public void SetValue(float newValue, bool fromUser)
        {
            // Listeners run on every call, even when the value is unchanged, and the value is not
            // checked against the range or the step. Material's Slider does not notify for an
            // unchanged value and rejects an out-of-range or off-step value with an exception.
            value = newValue;
            foreach (var l in listeners.ToArray())
            {
                l.OnValueChange(this, newValue, fromUser);
            }
        }

        public void AddOnChangeListener(Java.Lang.Object listener) => listeners.Add((IBaseOnChangeListener)listener);

        /// <summary>A finger drags the thumb to the value (kept in range and on a step), then lifts.</summary>
        public void Drag(float to)
        {
            DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(0, 0, global::Android.Views.MotionEventActions.Down, 0, 0, 0));
            to = Math.Clamp(to, ValueFrom, ValueTo);
            SetValue(StepSize > 0 ? ValueFrom + (float)Math.Round((to - ValueFrom) / StepSize) * StepSize : to, true);
            DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(0, 0, global::Android.Views.MotionEventActions.Up, 0, 0, 0));
        }
    }
}
