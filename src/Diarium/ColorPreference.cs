/*
 * Shows the current accent color as a tinted swatch in the preference row and, on click, opens a
 * ColorDialog that offers every key of Colors in five columns with no color wheel. The preference
 * acts as the dialog's listener: it registers itself on click, and on attach it registers again on
 * a dialog already shown under the tag "color". A picked color string goes to the change listeners
 * first and is stored only if they accept it.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using MeltaRo;
using System.Collections.Generic;
using System.Linq;

namespace Diarium
{
    [Register("meltaro.ColorPreference")]
    public class ColorPreference : AndroidX.Preference.Preference, ColorDialog.IOnColorSelectedListener
    {
        public ColorPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            WidgetLayoutResource = Resource.Layout.color_layout;
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);

            // The swatch's parent frame loses its background so only the tinted image shows, drawn
            // unchecked with the saved accent color.
            var widgetFrame = holder.FindViewById(Resource.Id.color_image);
            (widgetFrame.Parent as FrameLayout).Background = null;
            SetImageTint((widgetFrame as ImageView), Settings.AccentColor, false);
        }

        public static void SetImageTint(ImageView imageView, string color, bool isChecked)
        {
            // Lookup is by the upper-cased string, so "#3151d3" finds MyTheme_Color1; null or an
            // unknown value falls back to MyTheme_Green.
            var colorValue =
                color != null && Colors.TryGetValue(color.ToUpper(), out var colorV) ? colorV : Resource.Style.MyTheme_Green;
            imageView.SetColorViewValue(
                Resource.Drawable.highlight_off, colorValue, isChecked);
        }

        /// <summary>
        /// amoledChanged is ignored here; newColor can be null when the dialog's default button is
        /// used, and that null is what gets persisted.
        /// </summary>
        public void OnColorSelected(string newColor, bool amoledChanged)
        {
            if (CallChangeListener(newColor))
            {
                PersistString(newColor);
                NotifyChanged();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();

            var dialogFragment = ColorDialog.NewInstance(
                5, Colors.Keys.ToArray(), Settings.AccentColor, Resource.String.accent, false);
            dialogFragment.SetOnColorSelectedListener(this);
            dialogFragment.ShowAllowStateLoss(((FragmentActivity)Context).SupportFragmentManager, "color");
        }

        public override void OnAttached()
        {
            base.OnAttached();

            // The tag must match the one used in OnClick, or an open dialog keeps no listener.
            if (((FragmentActivity)Context).SupportFragmentManager.FindFragmentByTag("color") is ColorDialog c)
                c.SetOnColorSelectedListener(this);
        }

        /// <summary>
        /// Keys must stay upper-case hex, since SetImageTint upper-cases its input before looking
        /// it up.
        /// </summary>
        public static Dictionary<string, int> Colors = new Dictionary<string, int>() {
            { "#3151D3", Resource.Style.MyTheme_Color1 },
            { "#006397", Resource.Style.MyTheme_Color2 },
            { "#006874", Resource.Style.MyTheme_Color3 },
            { "#006C47", Resource.Style.MyTheme_Color4 },
            { "#426900", Resource.Style.MyTheme_Color5 },
            { "#7E5700", Resource.Style.MyTheme_Color6 },
            { "#BD0B1D", Resource.Style.MyTheme_Color7 },
            { "#B4007D", Resource.Style.MyTheme_Color8 },
            { "#9027C3", Resource.Style.MyTheme_Color9 },
            { "#000000", Resource.Style.MyTheme_Color10 }
        };
    }
}
