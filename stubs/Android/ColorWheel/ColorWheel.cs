// Stand-in for the colour wheel library (APAndroid.ColorWheelLib): the wheel keeps a hue and saturation
// at full brightness and the gradient bar a colour between its two ends; nothing is drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace APAndroid.ColorWheelLib
{
    [Register("com.apandroid.colorwheel.ColorWheel")]
    public class ColorWheel : View
    {
        private float hue, saturation;
        private Action<int> colorChangeListener;

        public ColorWheel(Context context) : base(context) { }
        public ColorWheel(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The colour at the selected point: the given colour's hue and saturation at full brightness.</summary>
        public int Rgb
        {
            get => Hsv.ToRgb(hue, saturation, 1f);
            set => (hue, saturation, _) = Hsv.FromRgb(value);
        }

        public void SetColorChangeListener(Action<int> listener) => colorChangeListener = listener;

        /// <summary>The user taps the wheel at a colour: its hue and saturation are taken.</summary>
        public void SelectColor(int rgb)
        {
            Rgb = rgb;
            colorChangeListener?.Invoke(Rgb);
        }
    }

    internal static class Hsv
    {
        public static (float H, float S, float V) FromRgb(int rgb)
        {
            float r = ((rgb >> 16) & 0xFF) / 255f, g = ((rgb >> 8) & 0xFF) / 255f, b = (rgb & 0xFF) / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
            float h = 0;
            if (d > 0)
            {
                h = max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
                h *= 60;
                if (h < 0)
                {
                    h += 360;
                }
            }
            return (h, max == 0 ? 0 : d / max, max);
        }

        public static int ToRgb(float h, float s, float v)
        {
            float c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
            float r, g, b;
            if (h < 60) { r = c; g = x; b = 0; }
            else if (h < 120) { r = x; g = c; b = 0; }
            else if (h < 180) { r = 0; g = c; b = x; }
            else if (h < 240) { r = 0; g = x; b = c; }
            else if (h < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return unchecked((int)0xFF000000) | (int)Math.Round((r + m) * 255) << 16 | (int)Math.Round((g + m) * 255) << 8 | (int)Math.Round((b + m) * 255);
        }
    }
}

namespace APAndroid.ColorWheelLib.GradientSeekBars
{
    [Register("com.apandroid.colorwheel.gradientseekbar.GradientSeekBar")]
    public class GradientSeekBar : View
    {
        private int startColor = unchecked((int)0xFF000000), endColor = unchecked((int)0xFFFFFFFF);
        private float offset;
        private Action<float, int> colorChangeListener;

        public GradientSeekBar(Context context) : base(context) { }
        public GradientSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Where the thumb is, from 0 (start colour) to 1 (end colour); the user drags it here too.</summary>
        public float Offset
        {
            get => offset;
            set
            {
                offset = Math.Clamp(value, 0f, 1f);
                Fire();
            }
        }

        /// <summary>The colour under the thumb, between the two ends channel by channel.</summary>
        public int Argb
        {
            get
            {
                int Mix(int shift) => (int)Math.Round(((startColor >> shift) & 0xFF) + (((endColor >> shift) & 0xFF) - ((startColor >> shift) & 0xFF)) * offset) << shift;
                return Mix(24) | Mix(16) | Mix(8) | Mix(0);
            }
        }

        public void SetBlackToColor(int color)
        {
            startColor = unchecked((int)0xFF000000);
            endColor = color;
            Fire();
        }

        public void SetOnColorChangeListener(Action<float, int> listener) => colorChangeListener = listener;

        private void Fire() => colorChangeListener?.Invoke(offset, Argb);
    }
}
