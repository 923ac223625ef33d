using Android.Gms.Maps.Model;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using MeltaRo;

namespace Diarium
{
    /// <summary>
    /// Glide callback that draws the loaded photo into a marker that was hidden while the image
    /// loaded.
    /// </summary>
    public class MarkerListener : Java.Lang.Object, IRequestListener
    {
        private Marker marker;
        private int amount;

        public MarkerListener(Marker marker, int amount)
        {
            this.marker = marker;
            this.amount = amount;
        }

        public bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3)
        {
            return false; //should be ignored because this only triggers after the normal event has already been called, at which point the image can no longer be set because marker.IsRemoved is already true
        }

        public bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2, DataSource p3, bool p4)
        {
            Tools.RunOnUiThread(() => {
                // Runs on the UI thread because marker changes must happen there; the marker is
                // shown again only after the photo icon is drawn.
                PictureClusterRenderer.DrawIcon(marker, p0 as Android.Graphics.Bitmap, amount.ToString());
                marker.Alpha = 1f;
            });
            return true; //so glide doesn't set the image after this somehow
        }
    }
}
