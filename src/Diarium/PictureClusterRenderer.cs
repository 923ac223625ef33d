/*
 * Draws map markers as round badges with a count, showing an entry photo when one is available.
 * Groups of two or more items render as clusters, and a single item gets the count "1". When a
 * photo exists, the marker is hidden while Glide loads the image at ICONSIZE; MarkerListener then
 * calls DrawIcon with the bitmap and makes the marker visible again. The fill colours are static
 * and set by the constructor, so the static DrawIcon relies on a renderer having been created
 * first.
 */
using System.Linq;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.Graphics;
using Bumptech.Glide;
using Google.Android.Material.Color;

namespace Diarium
{
    public class PictureClusterRenderer : DefaultClusterRenderer
    {
        public const int ICONSIZE = 200;

        private static Color fillColor, onFillColor;
        private RequestManager glide;

        public PictureClusterRenderer(Activity activity, GoogleMap map, ClusterManager clusterManager) : base(activity, map, clusterManager)
        {
            glide = Glide.With(activity);
            // A default of 0 is used if the theme lacks the attribute.
            fillColor = new Color(MaterialColors.GetColor(activity, Resource.Attribute.colorPrimaryContainer, 0));
            onFillColor = new Color(MaterialColors.GetColor(activity, Resource.Attribute.colorOnPrimaryContainer, 0));
        }

        protected override bool ShouldRenderAsCluster(ICluster cluster)
        {
            return cluster.Size > 1;
        }

        public static void DrawIcon(Marker marker, Bitmap img, string text)
        {
            // With padding 4, halfIconSize is 104 and the bitmap is 208 px square. The circle has
            // radius 100 at the centre, leaving the padding free for the shadow, and a photo fills
            // the 200 px square from 4 to 204, which covers the circle exactly.
            var padding = 4;
            var halfIconSize = ICONSIZE / 2 + padding;
            using (var bitmap = Bitmap.CreateBitmap(halfIconSize * 2, halfIconSize * 2, Bitmap.Config.Argb8888))
            {
                var canvas = new Canvas(bitmap);
                var paint = new Paint() {
                    AntiAlias = true,
                    Color = fillColor,
                    TextSize = 45f
                };
                paint.SetTypeface(FontDownloadHelper.CurrentTypeface);
                paint.SetShadowLayer(padding, 0, 0, Color.Black);

                canvas.DrawCircle(halfIconSize, halfIconSize, halfIconSize - padding, paint);

                // Text over a photo is white and keeps the shadow for contrast; on the plain fill
                // it uses the matching on-colour without a shadow.
                paint.Color = img == null ? onFillColor : Color.White;
                if (img != null)
                    using (var circle = Helper.ToCircle(img))
                        canvas.DrawBitmap(circle, null, new Rect(padding, padding, ICONSIZE + padding, ICONSIZE + padding), paint);
                else
                    paint.ClearShadowLayer();

                var bounds = new Rect();
                paint.GetTextBounds(text, 0, text.Length, bounds);
                // Offsetting by the measured bounds centres the glyphs themselves on (104, 104),
                // not the baseline.
                canvas.DrawText(text, (halfIconSize - bounds.Width() / 2.0f - bounds.Left), (halfIconSize + bounds.Height() / 2.0f - bounds.Bottom), paint);

                marker.SetIcon(BitmapDescriptorFactory.FromBitmap(bitmap));
            }
        }

        protected override void OnClusterItemRendered(Java.Lang.Object clusterItem, Marker marker) //if single item was rendered (not later cause of zooming, then it's a cluster)
        {
            var entry = (clusterItem as MapEntryWrapper).Entry;
            if (entry.HasPreviewPic)
            {
                var firstImageMedia = entry.FirstImageMedia;
                if (firstImageMedia != null)
                {
                    // The marker stays invisible until MarkerListener draws the photo and resets
                    // the alpha, so a blank badge never flashes while loading.
                    marker.Alpha = 0;
                    glide.AsBitmap().Load(firstImageMedia.Data).Listener(new MarkerListener(marker, 1)).Submit(ICONSIZE, ICONSIZE);

                    entry.FreeMedia();
                    return;
                }
            }
            // Without a usable photo the plain badge is drawn at once.
            DrawIcon(marker, null, "1");
        }

        protected override void OnClusterRendered(ICluster cluster, Marker marker)
        {
            // The first item with a preview picture supplies the cluster's photo, while the badge
            // shows the total item count.
            var entry = cluster.Items.OfType<MapEntryWrapper>().FirstOrDefault(x => x.Entry.HasPreviewPic)?.Entry;
            if (entry != null)
            {
                var firstImageMedia = entry.FirstImageMedia;
                if (firstImageMedia != null)
                {
                    marker.Alpha = 0;
                    glide.AsBitmap().Load(firstImageMedia.Data).Listener(new MarkerListener(marker, cluster.Items.Count)).Submit(ICONSIZE, ICONSIZE);
                    
                    entry.FreeMedia();
                    return;
                }
            }
            // When no item has a photo, the plain badge shows just the count.
            DrawIcon(marker, null, cluster.Items.Count.ToString());
        }
    }
}
