/*
 * Lets the user pick a color with a color wheel and a black-to-color gradient bar, and previews
 * the result in a card. The start color and the title resource arrive through the arguments. The
 * wheel sets the bar's gradient, and the bar's color is what Save sends as a hex string to the
 * listener set through SetOnColorSelectedListener.
 */
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using APAndroid.ColorWheelLib;
using APAndroid.ColorWheelLib.GradientSeekBars;
using Google.Android.Material.Card;
using MeltaRo;
using System;
using Color = Android.Graphics.Color;

namespace Diarium;

public class ColorWheelDialog : DialogFragment
{
    private ColorDialog.IOnColorSelectedListener listener;
    private const string TITLE_RESOURCE_ID = "title_id";
    private const string SELECTED_COLOR_KEY = "selected_color";

    public static ColorWheelDialog NewInstance(string colorHex, int titleResourceId)
    {
        Bundle args = new(2);
        args.PutInt(TITLE_RESOURCE_ID, titleResourceId);

        // A null hex starts from white.
        int colorInt = colorHex == null ? Color.White : Color.ParseColor(colorHex);
        args.PutInt(SELECTED_COLOR_KEY, colorInt);

        return new ColorWheelDialog
        {
            Arguments = args
        };
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_colorwheel, null);

        MaterialCardView preview = view.FindViewById<MaterialCardView>(Resource.Id.dialog_color_preview);
        GradientSeekBar gradientSeekBar = view.FindViewById<GradientSeekBar>(Resource.Id.dialog_color_seekbar);
        ColorWheel colorWheel = view.FindViewById<ColorWheel>(Resource.Id.dialog_color_wheel);

        var color = new Color(Arguments.GetInt(SELECTED_COLOR_KEY));
        colorWheel.Rgb = color;
        preview.SetCardBackgroundColor(color);
        gradientSeekBar.SetBlackToColor(colorWheel.Rgb);
        var colorAtMax = new Color(colorWheel.Rgb);

        // set the offset to a good default based on the current color
        var useDivisor = 3;
        // Each channel of the start color is divided by the wheel's channel; a 0/0 gives NaN,
        // which counts as 0 and is dropped from the average. Example: start (64, 32, 0) and wheel
        // (128, 64, 0) give 0.5, 0.5 and NaN, so the offset is (0.5 + 0.5 + 0) / 2 = 0.5.
        var rPercent = (float)color.R / colorAtMax.R;
        var gPercent = (float)color.G / colorAtMax.G;
        var bPercent = (float)color.B / colorAtMax.B;
        if (float.IsNaN(rPercent))
        {
            rPercent = 0;
            useDivisor--;
        }
        if (float.IsNaN(gPercent))
        {
            gPercent = 0;
            useDivisor--;
        }
        if (float.IsNaN(bPercent))
        {
            bPercent = 0;
            useDivisor--;
        }
        var percentage = (rPercent + gPercent + bPercent) / useDivisor;
        gradientSeekBar.Offset = percentage;

        // Turning the wheel recolors the preview and rebuilds the bar's gradient; moving the bar
        // only recolors the preview.
        colorWheel.SetColorChangeListener((int rgb) =>
        {
            preview.SetCardBackgroundColor(rgb);
            gradientSeekBar.SetBlackToColor(rgb);
        });
        gradientSeekBar.SetOnColorChangeListener((float offset, int argb) => preview.SetCardBackgroundColor(argb));

        return new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(Activity).SetTitle(Arguments.GetInt(TITLE_RESOURCE_ID))
            .SetView(view).SetNegativeButton(Resource.String.cancel)
            .SetPositiveButton(Resource.String.save, (s, e) =>
            {
                // The listener lives in a field, not in the arguments, so it has to be set after
                // creation; without it, Save does nothing. The bar's Argb is the value sent, with
                // false as the second argument.
                listener?.OnColorSelected(new Color(gradientSeekBar.Argb).ToSystemColor().ToHex(true), false);
            }).Create();
    }

    public void SetOnColorSelectedListener(ColorDialog.IOnColorSelectedListener l)
    {
        listener = l;
    }
}
