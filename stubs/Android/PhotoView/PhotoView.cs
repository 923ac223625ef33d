// Stand-in for Chris Banes' PhotoView (GitHub.ChrisBanes.PhotoViewLib): an image view that keeps its
// zoom scale; nothing is drawn.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace GitHub.ChrisBanes.PhotoViewLib
{
    [Register("com.github.chrisbanes.photoview.PhotoView")]
    public class PhotoView : ImageView
    {
        public PhotoView(Context context) : base(context) { }
        public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public float Scale { get; private set; } = 1f;

        public void SetScale(float scale, bool animate) => Scale = scale;
    }
}
