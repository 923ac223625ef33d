// Stand-in for AndroidX Core's text and resource helpers: HtmlCompat over the Html conversion, and
// ResourcesCompat's fonts (fonts are placeholders: a font resource gives a typeface of its name).
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace AndroidX.Core.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;
        public const int FromHtmlModeCompact = 63;
        public const int FromHtmlSeparatorLineBreakParagraph = 1;

        public static Android.Text.ISpanned FromHtml(string source, int flags) => FromHtml(source, flags, null, null);

        public static Android.Text.ISpanned FromHtml(string source, int flags, Android.Text.Html.IImageGetter imageGetter, Android.Text.Html.ITagHandler tagHandler) =>
            Android.Text.Html.FromHtml(source, (Android.Text.FromHtmlOptions)flags, imageGetter, tagHandler);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        /// <summary>The typeface of a font resource; throws Resources.NotFoundException for an unknown id, as on Android.</summary>
        public static Typeface GetFont(Context context, int id)
        {
            var (type, name) = Android.Content.Res.ResourceTable.NameOf(id);
            if (type != "font")
            {
                throw new Android.Content.Res.ResourcesNotFoundException("Resource ID #0x" + id.ToString("x") + " is not a font");
            }
            return Typeface.Create(name, TypefaceStyle.Normal);
        }

        /// <summary>Loads the font and tells the callback on the handler's thread (the UI thread for null).</summary>
        public static void GetFont(Context context, int id, FontCallback fontCallback, Handler handler)
        {
            Typeface typeface = null;
            try
            {
                typeface = GetFont(context, id);
            }
            catch (Android.Content.Res.ResourcesNotFoundException)
            {
            }
            var target = handler ?? new Handler(Looper.MainLooper);
            target.Post(() =>
            {
                if (typeface != null)
                {
                    fontCallback.OnFontRetrieved(typeface);
                }
                else
                {
                    fontCallback.OnFontRetrievalFailed(FontCallback.FailReasonFontNotFound);
                }
            });
        }

        public abstract class FontCallback : Java.Lang.Object
        {
            public const int FailReasonFontNotFound = 1;

            public abstract void OnFontRetrieved(Typeface typeface);
            public abstract void OnFontRetrievalFailed(int reason);
        }
    }
}
