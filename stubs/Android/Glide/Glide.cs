// Stand-in for Glide (Xamarin.Android.Glide, Bumptech.Glide): nothing is fetched from the network (such
// a load fails) or drawn; a load reads the image's size from its header and hands over a Bitmap of that size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;

namespace Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        private static Glide instance;

        private Glide() { }

        /// <summary>The last trim level the app passed on.</summary>
        public Android.Content.TrimMemory? LastTrimLevel { get; private set; }

        public static Glide Get(Context context) => instance ??= new Glide();

        /// <summary>
        /// This only records the level in this stub; Glide trims its memory and bitmap caches here.
        /// </summary>
        public void OnTrimMemory(Android.Content.TrimMemory level) => LastTrimLevel = level;

        public static RequestManager With(Context context) => new RequestManager(context);
        public static RequestManager With(Activity activity) => new RequestManager(activity);
        public static RequestManager With(AndroidX.Fragment.App.Fragment fragment) => new RequestManager(fragment.RequireContext());
    }

    public class RequestManager : Java.Lang.Object
    {
        // The load each view is waiting for, so that a new load or Clear drops the old one.
        private static readonly ConditionalWeakTable<ImageView, RequestBuilder.Pending> pending = new ConditionalWeakTable<ImageView, RequestBuilder.Pending>();

        internal RequestManager(Context context) { Context = context; }

        internal Context Context { get; }

        public RequestBuilder AsBitmap() => new RequestBuilder(this, false);
        public RequestBuilder AsGif() => new RequestBuilder(this, true);

        /// <summary>Drops the view's pending load and its image.</summary>
        public void Clear(Android.Views.View view)
        {
            if (view is ImageView image)
            {
                Track(image, null);
                image.SetImageBitmap(null);
            }
        }

        internal static void Track(ImageView view, RequestBuilder.Pending load)
        {
            if (pending.TryGetValue(view, out var old))
            {
                old.Cancelled = true;
                pending.Remove(view);
            }
            if (load != null)
            {
                pending.Add(view, load);
            }
        }
    }

    public class RequestBuilder : Java.Lang.Object
    {
        private readonly RequestManager manager;
        private readonly bool gif;
        private object model;
        private IRequestListener listener;

        internal RequestBuilder(RequestManager manager, bool gif)
        {
            this.manager = manager;
            this.gif = gif;
        }

        public RequestBuilder Load(byte[] bytes) { model = bytes; return this; }
        public RequestBuilder Load(string path) { model = path; return this; }
        public RequestBuilder Load(Android.Net.Uri uri) { model = uri; return this; }

        public RequestBuilder Listener(IRequestListener requestListener) { listener = requestListener; return this; }

        /// <summary>Loads into the view: the view gets the Bitmap on the UI thread, or nothing if the image can't be read.</summary>
        public ViewTarget Into(ImageView view)
        {
            // The view keeps its previous image while the load runs, and keeps it if the load
            // fails; Glide clears the view to its placeholder (none by default) when a load
            // starts.
            var target = new ViewTarget(view);
            var load = new Pending();
            RequestManager.Track(view, load);
            Start(target, 0, 0, bitmap =>
            {
                if (!load.Cancelled)
                {
                    RequestManager.Track(view, null);
                    if (bitmap != null)
                    {
                        view.SetImageBitmap(bitmap);
                    }
                }
            }, () => load.Cancelled);
            return target;
        }

        /// <summary>Loads for the listener, scaled to cover width x height.</summary>
        public IFutureTarget Submit(int width, int height)
        {
            var target = new FutureTarget();
            Start(target, width, height, bitmap => target.Resource = bitmap, () => false);
            return target;
        }

        private void Start(ITarget target, int width, int height, Action<Android.Graphics.Bitmap> deliver, Func<bool> cancelled)
        {
            Android.Graphics.Bitmap bitmap = null;
            GlideException error = null;
            try
            {
                // The stream is opened and its header read on the caller's thread before Into or
                // Submit returns; only the delivery is posted to the main thread. Glide does both
                // the fetch and the decode on background threads.
                var size = ImageHeader.ReadSize(Open());
                if (size == null)
                {
                    error = new GlideException("Failed to load resource: the data is not an image");
                }
                else
                {
                    var (w, h) = size.Value;
                    if (width > 0 && height > 0)
                    {
                        var scale = Math.Max((double)width / w, (double)height / h);
                        w = Math.Max(1, (int)Math.Round(w * scale));
                        h = Math.Max(1, (int)Math.Round(h * scale));
                    }
                    bitmap = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
                }
            }
            catch (Exception e)
            {
                error = new GlideException("Failed to load resource: " + e.Message);
            }

            var modelObject = ModelObject();
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (cancelled())
                {
                    return;
                }
                if (bitmap != null)
                {
                    if (listener == null || !listener.OnResourceReady(bitmap, modelObject, target, DataSource.Local, true))
                    {
                        deliver(bitmap);
                    }
                }
                else if (listener == null || !listener.OnLoadFailed(error, modelObject, target, true))
                {
                    deliver(null);
                }
            });
        }

        private Stream Open()
        {
            switch (model)
            {
                case byte[] bytes:
                    return new MemoryStream(bytes, false);
                case string path when path.StartsWith("/"):
                    return File.OpenRead(path);
                case string text:
                    return manager.Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(text));
                case Android.Net.Uri uri:
                    return manager.Context.ContentResolver.OpenInputStream(uri);
                default:
                    throw new ArgumentException("no model was given to load");
            }
        }

        private Java.Lang.Object ModelObject()
        {
            switch (model)
            {
                case string path:
                    return path;
                case Java.Lang.Object o:
                    return o;
                default:
                    return null;
            }
        }

        internal class Pending
        {
            public bool Cancelled;
        }
    }

    /// <summary>Reads the width and height from the header of a PNG, GIF, JPEG, WebP or BMP image.</summary>
    internal static class ImageHeader
    {
        public static (int Width, int Height)? ReadSize(Stream stream)
        {
            using (stream)
            {
                var head = new byte[30];
                var n = Fill(stream, head);
                if (n >= 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    return (BigEndian(head, 16), BigEndian(head, 20));
                }
                if (n >= 10 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F')
                {
                    return (head[6] | head[7] << 8, head[8] | head[9] << 8);
                }
                if (n >= 26 && head[0] == 'B' && head[1] == 'M')
                {
                    return (BitConverter.ToInt32(head, 18), Math.Abs(BitConverter.ToInt32(head, 22)));
                }
                if (n >= 30 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F' && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P')
                {
                    var chunk = System.Text.Encoding.ASCII.GetString(head, 12, 4);
                    switch (chunk)
                    {
                        case "VP8 ":
                            return ((head[26] | head[27] << 8) & 0x3FFF, (head[28] | head[29] << 8) & 0x3FFF);
                        case "VP8L":
                            var bits = head[21] | head[22] << 8 | head[23] << 16 | head[24] << 24;
                            return ((bits & 0x3FFF) + 1, ((bits >> 14) & 0x3FFF) + 1);
                        case "VP8X":
                            return ((head[24] | head[25] << 8 | head[26] << 16) + 1, (head[27] | head[28] << 8 | head[29] << 16) + 1);
                    }
                    return null;
                }
                if (n >= 4 && head[0] == 0xFF && head[1] == 0xD8)
                {
                    return ReadJpegSize(new MemoryStream(head, 2, n - 2), stream);
                }
                return null;
            }
        }

        // Walks the JPEG markers up to the start-of-frame, which holds the size.
        private static (int, int)? ReadJpegSize(Stream first, Stream rest)
        {
            int Next() => first.Position < first.Length ? first.ReadByte() : rest.ReadByte();
            while (true)
            {
                int b = Next();
                while (b == 0xFF)
                {
                    b = Next();
                    if (b != 0xFF)
                    {
                        break;
                    }
                }
                if (b < 0)
                {
                    return null;
                }
                int marker = b;
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    continue;
                }
                int length = Next() << 8 | Next();
                if (length < 2)
                {
                    return null;
                }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    Next();
                    int height = Next() << 8 | Next();
                    int width = Next() << 8 | Next();
                    return width > 0 && height > 0 ? (width, height) : null;
                }
                for (int i = 0; i < length - 2; i++)
                {
                    if (Next() < 0)
                    {
                        return null;
                    }
                }
            }
        }

        private static int Fill(Stream stream, byte[] buffer)
        {
            int total = 0, read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }

        private static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
    }
}

namespace Bumptech.Glide.Load
{
    public enum DataSource { Local, Remote, DataDiskCache, ResourceDiskCache, MemoryCache }
}

namespace Bumptech.Glide.Load.Engine
{
    public class GlideException : Java.Lang.Exception
    {
        public GlideException(string message) : base(message) { }
    }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public static class TransformationUtils
    {
        /// <summary>Whether an EXIF orientation needs the image turned or flipped (2 to 8).</summary>
        public static bool IsExifOrientationRequired(int exifOrientation) => exifOrientation >= 2 && exifOrientation <= 8;

        /// <summary>The clockwise rotation of an EXIF orientation.</summary>
        public static int GetExifOrientationDegrees(int exifOrientation)
        {
            switch (exifOrientation)
            {
                case 3:
                case 4:
                    return 180;
                case 5:
                case 6:
                    return 90;
                case 7:
                case 8:
                    return 270;
                default:
                    return 0;
            }
        }
    }
}

namespace Bumptech.Glide.Request
{
    public interface IRequestListener : Android.Runtime.IJavaObject
    {
        bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3);
        bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2, DataSource p3, bool p4);
    }

    public interface IFutureTarget : ITarget
    {
    }

    /// <summary>The target of Submit: it holds the loaded Bitmap unless a listener took it.</summary>
    internal class FutureTarget : Java.Lang.Object, IFutureTarget
    {
        public Android.Graphics.Bitmap Resource { get; set; }
    }
}

namespace Bumptech.Glide.Request.Target
{
    public interface ITarget : Android.Runtime.IJavaObject
    {
    }

    public class ViewTarget : Java.Lang.Object, ITarget
    {
        internal ViewTarget(ImageView view) { View = view; }
        public ImageView View { get; }
    }
}
