// Stand-in for Google Maps (Xamarin.GooglePlayServices.Maps): a map that draws nothing but keeps its
// camera, markers, style and settings, works out what the camera shows on a screen-sized view, and
// takes the device's taps on the map and its markers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Gms.Maps
{
    /// <summary>
    /// Keeps a map's state in GoogleMap, where a camera update is a function of the current map
    /// that MoveCamera applies before posting the camera-idle callback to the main looper.
    /// Projection turns the camera into bounds through Web Mercator at the padded display size.
    /// Click, ClickMarker and DragMarker play the user's gestures through the same listeners and
    /// events the app registers.
    /// </summary>
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>A map view: its map is ready, on the UI thread, after GetMapAsync.</summary>
    [Register("com.google.android.gms.maps.MapView")]
    public class MapView : Android.Widget.FrameLayout
    {
        private GoogleMap map;

        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The map of this view, for the device to look at and tap.</summary>
        public GoogleMap Map => map ??= new GoogleMap(Context);

        /// <summary>
        /// These lifecycle calls do nothing here, so the map works whether or not they are made,
        /// unlike the real view, which needs them forwarded.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }

        public void GetMapAsync(IOnMapReadyCallback callback) => new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(Map));
    }

    /// <summary>A fragment that shows a map view.</summary>
    [Register("com.google.android.gms.maps.SupportMapFragment")]
    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        private MapView mapView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => mapView ??= new MapView(inflater.Context);

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            mapView ??= new MapView(RequireContext());
            mapView.GetMapAsync(callback);
        }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0;
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeTerrain = 3;
        public const int MapTypeHybrid = 4;

        private readonly List<Marker> markers = new List<Marker>();
        private IOnCameraIdleListener cameraIdleListener;
        private IOnMarkerClickListener markerClickListener;

        internal GoogleMap(Context context)
        {
            // The size comes from the whole display rather than the laid-out view, as in the real
            // map, so visible bounds and fitted zooms assume the map fills the screen.
            var metrics = context.Resources.DisplayMetrics;
            ViewWidth = metrics.WidthPixels;
            ViewHeight = metrics.HeightPixels;
            Density = metrics.Density;
        }

        /// <summary>The size the map is taken to have on screen (the display's), in pixels.</summary>
        internal int ViewWidth { get; }
        internal int ViewHeight { get; }
        internal float Density { get; }

        /// <summary>The map's size inside its padding and the extra padding, in dp (world units at zoom 0 are 256 dp).</summary>
        internal (double Width, double Height) InnerSizeDp(int extraPadding) =>
            ((ViewWidth - Padding.Left - Padding.Right - 2 * extraPadding) / Density,
             (ViewHeight - Padding.Top - Padding.Bottom - 2 * extraPadding) / Density);

        public int MapType { get; set; } = MapTypeNormal;
        public UiSettings UiSettings { get; } = new UiSettings();
        public MapStyleOptions MapStyle { get; private set; }
        public Android.Graphics.Rect Padding { get; } = new Android.Graphics.Rect();
        public LatLng CameraTarget { get; private set; } = new LatLng(0, 0);
        public float CameraZoom { get; private set; } = 2;

        /// <summary>The markers on the map, in the order they were added.</summary>
        public IReadOnlyList<Marker> Markers
        {
            get
            {
                markers.RemoveAll(m => m.IsRemoved);
                return markers.ToList();
            }
        }

        public Projection Projection => new Projection(this);

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MarkerDragEventArgs> MarkerDrag;

        /// <summary>Keeps the style if it is a JSON array of style rules, as the map does.</summary>
        public bool SetMapStyle(MapStyleOptions style)
        {
            try
            {
                if (style != null && System.Text.Json.JsonDocument.Parse(style.Json).RootElement.ValueKind != System.Text.Json.JsonValueKind.Array)
                {
                    return false;
                }
            }
            catch (System.Text.Json.JsonException)
            {
                return false;
            }
            MapStyle = style;
            return true;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding.Left = left;
            Padding.Top = top;
            Padding.Right = right;
            Padding.Bottom = bottom;
        }

        public void MoveCamera(CameraUpdate update)
        {
            (CameraTarget, CameraZoom) = update.Apply(this);
            new Handler(Looper.MainLooper).Post(() => cameraIdleListener?.OnCameraIdle());
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public void SetOnCameraIdleListener(IOnCameraIdleListener listener) => cameraIdleListener = listener;
        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => markerClickListener = listener;

        /// <summary>The user taps the map at a point.</summary>
        public void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>The user taps a marker; without a taker, the camera moves onto it.</summary>
        public void ClickMarker(Marker marker)
        {
            bool handled;
            if (markerClickListener != null)
            {
                handled = markerClickListener.OnMarkerClick(marker);
            }
            else
            {
                var args = new MarkerClickEventArgs(marker);
                MarkerClick?.Invoke(this, args);
                handled = MarkerClick != null && args.Handled;
            }
            // An unhandled tap only moves the camera here, whereas the real map can also open the
            // marker's info window.
            if (!handled)
            {
                MoveCamera(CameraUpdateFactory.NewLatLng(marker.Position));
            }
        }

        /// <summary>The user drags a draggable marker to a point.</summary>
        public void DragMarker(Marker marker, LatLng point)
        {
            if (!marker.Draggable)
            {
                return;
            }
            marker.Position = point;
            // Only MarkerDrag fires here, once, at the final point, whereas the real map also
            // raises drag start and end events and reports positions along the way.
            MarkerDrag?.Invoke(this, new MarkerDragEventArgs(marker));
        }

        public interface IOnCameraIdleListener : IJavaObject
        {
            void OnCameraIdle();
        }

        public interface IOnMarkerClickListener : IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
            public bool Handled { get; set; } = true;
        }

        public class MarkerDragEventArgs : EventArgs
        {
            public MarkerDragEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
    }

    /// <summary>Web Mercator world coordinates (256 dp wide at zoom 0), which the camera and the clustering use.</summary>
    internal static class Mercator
    {
        public static (double X, double Y) ToWorld(LatLng p, double zoom)
        {
            var scale = 256 * Math.Pow(2, zoom);
            var sin = Math.Clamp(Math.Sin(p.Latitude * Math.PI / 180), -0.9999, 0.9999);
            return ((p.Longitude + 180) / 360 * scale, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * scale);
        }

        public static LatLng FromWorld(double x, double y, double zoom)
        {
            var scale = 256 * Math.Pow(2, zoom);
            var lng = x / scale * 360 - 180;
            var n = Math.PI - 2 * Math.PI * y / scale;
            return new LatLng(180 / Math.PI * Math.Atan(Math.Sinh(n)), lng);
        }
    }

    public class Projection : Java.Lang.Object
    {
        private readonly GoogleMap map;
        internal Projection(GoogleMap map) { this.map = map; }

        /// <summary>What the camera shows of the map, inside the padding.</summary>
        public VisibleRegion VisibleRegion
        {
            get
            {
                var (cx, cy) = Mercator.ToWorld(map.CameraTarget, map.CameraZoom);
                var (width, height) = map.InnerSizeDp(0);
                var southWest = Mercator.FromWorld(cx - width / 2.0, cy + height / 2.0, map.CameraZoom);
                var northEast = Mercator.FromWorld(cx + width / 2.0, cy - height / 2.0, map.CameraZoom);
                return new VisibleRegion(new LatLngBounds(southWest, northEast));
            }
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        private readonly Func<GoogleMap, (LatLng, float)> apply;
        internal CameraUpdate(Func<GoogleMap, (LatLng, float)> apply) { this.apply = apply; }
        internal (LatLng Target, float Zoom) Apply(GoogleMap map) => apply(map);
    }

    public static class CameraUpdateFactory
    {
        private const float MaxZoom = 21;

        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(map => (latLng, map.CameraZoom));

        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(map => (latLng, Math.Clamp(zoom, 2, MaxZoom)));

        /// <summary>The camera that shows the bounds with the padding (pixels) left at each edge.</summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(map =>
        {
            var (width, height) = map.InnerSizeDp(padding);
            // Only the padding can make the size too small here, since the display size is always
            // known; the real map also throws when the view has not been laid out yet.
            if (width <= 0 || height <= 0)
            {
                throw new Java.Lang.IllegalStateException("Error using newLatLngBounds(LatLngBounds, int): View size is too small after padding is applied.");
            }
            var (x1, y1) = Mercator.ToWorld(bounds.Southwest, 0);
            var (x2, y2) = Mercator.ToWorld(bounds.Northeast, 0);
            var spanX = x2 - x1;
            if (spanX < 0)
            {
                spanX += 256;
            }
            var spanY = Math.Abs(y1 - y2);
            var zoom = MaxZoom;
            if (spanX > 0 || spanY > 0)
            {
                zoom = (float)Math.Min(MaxZoom, Math.Log(Math.Min(spanX > 0 ? width / spanX : double.MaxValue, spanY > 0 ? height / spanY : double.MaxValue), 2));
            }
            return (bounds.Center, Math.Max(0, zoom));
        });
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Clamp(latitude, -90, 90);
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is LatLng o && o.Latitude.Equals(Latitude) && o.Longitude.Equals(Longitude);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public override string ToString() => "lat/lng: (" + Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            // No check is made here that the south latitude is at most the north one, whereas the
            // real constructor throws IllegalArgumentException.
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public LatLng Center
        {
            get
            {
                var lng = Southwest.Longitude <= Northeast.Longitude ? (Southwest.Longitude + Northeast.Longitude) / 2 : (Southwest.Longitude + Northeast.Longitude + 360) / 2;
                return new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, lng);
            }
        }

        public sealed class Builder : Java.Lang.Object
        {
            private double south = double.PositiveInfinity, north = double.NegativeInfinity, west = double.NaN, east = double.NaN;

            public Builder Include(LatLng point)
            {
                south = Math.Min(south, point.Latitude);
                north = Math.Max(north, point.Latitude);
                var lng = point.Longitude;
                if (double.IsNaN(west))
                {
                    west = east = lng;
                }
                else if (!Contains(lng))
                {
                    // Widen on the side that adds less longitude, as the maps library does.
                    if (((west - lng) % 360 + 360) % 360 < ((lng - east) % 360 + 360) % 360)
                    {
                        west = lng;
                    }
                    else
                    {
                        east = lng;
                    }
                }
                return this;
            }

            private bool Contains(double lng) => west <= east ? west <= lng && lng <= east : west <= lng || lng <= east;

            public LatLngBounds Build()
            {
                if (double.IsNaN(west))
                {
                    throw new Java.Lang.IllegalStateException("no included points");
                }
                return new LatLngBounds(new LatLng(south, west), new LatLng(north, east));
            }
        }
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }

    /// <summary>A map style: the JSON text of a raw resource.</summary>
    public sealed class MapStyleOptions : Java.Lang.Object
    {
        public MapStyleOptions(string json) { Json = json; }

        public string Json { get; }

        public static MapStyleOptions LoadRawResourceStyle(Context context, int resourceId)
        {
            using var reader = new System.IO.StreamReader(context.Resources.OpenRawResource(resourceId));
            return new MapStyleOptions(reader.ReadToEnd());
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; }
        public Android.Graphics.Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor(image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng position;
        internal BitmapDescriptor icon;
        internal bool draggable;
        internal float zIndex;

        public MarkerOptions SetPosition(LatLng latLng) { position = latLng; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { icon = iconDescriptor; return this; }
        public MarkerOptions Draggable(bool value) { draggable = value; return this; }
        public MarkerOptions InvokeZIndex(float value) { zIndex = value; return this; }
        /// <summary>
        /// The anchor is ignored here, whereas the real marker keeps it.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.position ?? throw new Java.Lang.IllegalArgumentException("no position in MarkerOptions");
            Icon = options.icon;
            Draggable = options.draggable;
            ZIndex = options.zIndex;
        }

        public LatLng Position { get; set; }
        public float Alpha { get; set; } = 1f;
        public bool Draggable { get; set; }
        public float ZIndex { get; set; }
        public BitmapDescriptor Icon { get; private set; }
        public bool IsRemoved { get; private set; }

        public void SetIcon(BitmapDescriptor iconDescriptor) => Icon = iconDescriptor;
        public void Remove() => IsRemoved = true;
    }
}
