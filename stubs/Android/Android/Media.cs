// Stand-in for android.webkit's MIME type map and android.media of Mono.Android.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    /// <summary>The device's table of file extensions and MIME types.</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["webp"] = "image/webp",
            ["heic"] = "image/heic", ["bmp"] = "image/bmp", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["webm"] = "video/webm",
            ["mov"] = "video/quicktime", ["mkv"] = "video/x-matroska", ["m4a"] = "audio/mp4", ["mp3"] = "audio/mpeg", ["aac"] = "audio/aac",
            ["wav"] = "audio/x-wav", ["ogg"] = "audio/ogg", ["pdf"] = "application/pdf", ["zip"] = "application/zip",
            ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html", ["csv"] = "text/comma-separated-values",
            ["json"] = "application/json", ["xml"] = "text/xml", ["db"] = "application/octet-stream",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var t) ? t : null;

        public string GetExtensionFromMimeType(string mimeType) => types.FirstOrDefault(kv => kv.Value == mimeType).Key;

        public static string GetFileExtensionFromUrl(string url)
        {
            var path = url.Split('?', '#')[0];
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1);
        }
    }
}

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height) =>
            Android.Graphics.Bitmap.CreateBitmap(width, height, source.BitmapConfig);
    }
}
