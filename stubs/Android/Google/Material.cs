// Stand-in for Google's Material Components (Xamarin.Google.Android.Material): app bar, toolbar,
// buttons, the alert dialog builder, text fields, progress indicator, date picker and snackbar.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public int ScrollFlags { get; set; }
        }

        public class ScrollingViewBehavior : AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior
        {
        }
    }

    public class MaterialToolbar : AndroidX.AppCompat.Widget.Toolbar
    {
        public MaterialToolbar(Context context) : base(context) { }
        public MaterialToolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public global::Android.Graphics.Drawables.Drawable Icon { get; set; }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class CircularProgressIndicator : View
    {
        public CircularProgressIndicator(Context context) : base(context) { }
        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TrackCornerRadius { get; set; }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Dialog
{
    using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

    /// <summary>The Material builder: the AppCompat builder whose setters return it for chaining.</summary>
    public class MaterialAlertDialogBuilder : AlertDialog.Builder
    {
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
    /// <summary>The Material library's own resource ids that the app names.</summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int ColorPrimary = 0x7d010000;
            public const int ColorOnPrimary = 0x7d010001;
            public const int ColorSurface = 0x7d010002;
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
    }
}

namespace Google.Android.Material.Elevation
{
    public class ElevationOverlayProvider : Java.Lang.Object
    {
        private readonly Context context;
        public ElevationOverlayProvider(Context context) { this.context = context; }

        /// <summary>The theme's surface colour; the stand-in draws no elevation overlay.</summary>
        public int CompositeOverlayWithThemeSurfaceColorIfNeeded(float elevation) =>
            Color.MaterialColors.GetColor(context, Resource.Attribute.ColorSurface, global::Android.Graphics.Color.White.ToArgb());
    }
}

namespace Google.Android.Material.Slider
{
    public interface IBaseOnChangeListener : global::Android.Runtime.IJavaObject
    {
        void OnValueChange(Java.Lang.Object slider, float value, bool fromUser);
    }

    public class Slider : View
    {
        private readonly System.Collections.Generic.List<IBaseOnChangeListener> listeners = new System.Collections.Generic.List<IBaseOnChangeListener>();
        private float value;

        public Slider(Context context) : base(context) { }
        public Slider(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
            value = newValue;
            foreach (var l in listeners.ToArray())
            {
                l.OnValueChange(this, newValue, fromUser);
            }
        }

        public void AddOnChangeListener(Java.Lang.Object listener) => listeners.Add((IBaseOnChangeListener)listener);
    }
}
