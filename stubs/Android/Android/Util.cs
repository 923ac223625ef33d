// Stand-in for android.util of Mono.Android: Base64, Log, attribute sets, display metrics and sizes.
using System;

namespace Android.Util
{
    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2, Crlf = 4, UrlSafe = 8 }

    public static class Base64
    {
        public static byte[] Decode(string str, Base64Flags flags)
        {
            var s = str.Replace("\n", "").Replace("\r", "").Replace(" ", "");
            if (flags.HasFlag(Base64Flags.UrlSafe))
            {
                s = s.Replace('-', '+').Replace('_', '/');
            }
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            try
            {
                return Convert.FromBase64String(s);
            }
            catch (FormatException e)
            {
                throw new Java.Lang.IllegalArgumentException("bad base-64: " + e.Message);
            }
        }

        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var s = Convert.ToBase64String(input);
            if (flags.HasFlag(Base64Flags.UrlSafe))
            {
                s = s.Replace('+', '-').Replace('/', '_');
            }
            if (flags.HasFlag(Base64Flags.NoPadding))
            {
                s = s.TrimEnd('=');
            }
            // Without NoWrap only one newline is added at the end, and Crlf is ignored; Android
            // also breaks the output into lines of 76 characters and ends them with CR LF when
            // Crlf is set.
            return flags.HasFlag(Base64Flags.NoWrap) ? s : s + "\n";
        }
    }

    public static class Log
    {
        /// <summary>Where log lines go; the device console prints them when asked.</summary>
        public static event Action<string> Written;

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            Written?.Invoke(level + "/" + tag + ": " + msg);
            // Always 0 here, where Android returns the number of bytes written to the log.
            return 0;
        }
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string ns, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2160;
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class Patterns
    {
        /// <summary>A web address: an optional http(s), rtsp or ftp scheme, a host name or IPv4 address, an optional port and path.</summary>
        public static readonly Java.Util.Regex.Pattern WebUrl = Java.Util.Regex.Pattern.Compile(
            @"(?:(?:https?|rtsp|ftp)://(?:(?:[\w$\-_.+!*'(),;?&=]|%[0-9a-fA-F]{2}){1,64}(?::(?:[\w$\-_.+!*'(),;?&=]|%[0-9a-fA-F]{2}){0,25})?@)?)?"
            + @"(?:(?:[a-zA-Z0-9\u00a0-\uffff](?:[a-zA-Z0-9\u00a0-\uffff\-]{0,61}[a-zA-Z0-9\u00a0-\uffff])?\.)+[a-zA-Z\u00a0-\uffff]{2,63}|(?:\d{1,3}\.){3}\d{1,3})"
            + @"(?::\d{1,5})?(?:[/?#][^\s]*)?");
    }
}
