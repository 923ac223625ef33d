// Stand-in for the Maps SDK utility library's marker clustering (Xamarin.GoogleMapsUtils): items
// within 100 dp of each other at the camera's zoom are grouped, and the renderer puts one marker on
// the map per cluster or per single item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.Runtime;

namespace Android.Gms.Maps.Utils.Clustering
{
    /// <summary>
    /// Imitates marker clustering synchronously: ClusterManager.Cluster groups items in world
    /// coordinates at the floored camera zoom and hands the groups to DefaultClusterRenderer. The
    /// renderer replaces all its markers and records which cluster or item each marker stands for,
    /// so that OnMarkerClick reaches the matching listener.
    /// </summary>
    public interface IClusterItem : IJavaObject
    {
        LatLng Position { get; }
        string Title { get; }
        string Snippet { get; }
    }

    public interface ICluster : IJavaObject
    {
        LatLng Position { get; }
        ICollection Items { get; }
        int Size { get; }
    }

    internal class StaticCluster : Java.Lang.Object, ICluster
    {
        private readonly List<IClusterItem> items = new List<IClusterItem>();

        public StaticCluster(LatLng center) { Position = center; }

        public LatLng Position { get; }
        public ICollection Items => items;
        public int Size => items.Count;

        public void Add(IClusterItem item) => items.Add(item);
    }

    public class ClusterManager : Java.Lang.Object, GoogleMap.IOnCameraIdleListener, GoogleMap.IOnMarkerClickListener
    {
        private const int MaxDistanceDp = 100;

        private readonly GoogleMap map;
        private readonly List<IClusterItem> items = new List<IClusterItem>();
        private DefaultClusterRenderer renderer;
        private IOnClusterClickListener clusterClickListener;
        private IOnClusterItemClickListener clusterItemClickListener;
        private float clusteredZoom = -1;

        public ClusterManager(Context context, GoogleMap map)
        {
            this.map = map;
            renderer = new DefaultClusterRenderer(context, map, this);
        }

        public DefaultClusterRenderer Renderer
        {
            get => renderer;
            set
            {
                renderer?.Clear();
                renderer = value;
                Cluster();
            }
        }

        public void SetOnClusterClickListener(IOnClusterClickListener listener) => clusterClickListener = listener;
        public void SetOnClusterItemClickListener(IOnClusterItemClickListener listener) => clusterItemClickListener = listener;

        public bool AddItems(ICollection newItems)
        {
            items.AddRange(newItems.Cast<IClusterItem>());
            return true;
        }

        /// <summary>Groups the items at the camera's zoom and hands the groups to the renderer.</summary>
        public void Cluster()
        {
            clusteredZoom = map.CameraZoom;
            var zoom = Math.Floor(map.CameraZoom);
            var span = MaxDistanceDp / 2.0;
            var points = items.Select(i => (Item: i, World: Mercator.ToWorld(i.Position, zoom))).ToList();
            var taken = new HashSet<IClusterItem>();
            var clusters = new List<ICluster>();
            foreach (var (item, world) in points)
            {
                if (taken.Contains(item))
                {
                    continue;
                }
                // An item stays in the first cluster that takes it, whereas the library's
                // non-hierarchical algorithm moves an item to a nearer cluster found later.
                var near = points.Where(p => !taken.Contains(p.Item) && Math.Abs(p.World.X - world.X) <= span && Math.Abs(p.World.Y - world.Y) <= span).ToList();
                var cluster = new StaticCluster(item.Position);
                foreach (var p in near)
                {
                    taken.Add(p.Item);
                    cluster.Add(p.Item);
                }
                clusters.Add(cluster);
            }
            // The markers change before Cluster returns, whereas the library clusters on a
            // background task and renders asynchronously.
            renderer.OnClustersChanged(clusters);
        }

        /// <summary>After a zoom the items are grouped anew.</summary>
        public void OnCameraIdle()
        {
            if (Math.Floor(map.CameraZoom) != Math.Floor(clusteredZoom))
            {
                Cluster();
            }
        }

        public bool OnMarkerClick(Marker marker)
        {
            switch (renderer.Owner(marker))
            {
                case ICluster cluster when clusterClickListener != null:
                    return clusterClickListener.OnClusterClick(cluster);
                case IClusterItem item when clusterItemClickListener != null:
                    return clusterItemClickListener.OnClusterItemClick((Java.Lang.Object)item);
                default:
                    return false;
            }
        }

        public interface IOnClusterClickListener : IJavaObject
        {
            bool OnClusterClick(ICluster cluster);
        }

        public interface IOnClusterItemClickListener : IJavaObject
        {
            bool OnClusterItemClick(Java.Lang.Object item);
        }
    }
}

namespace Android.Gms.Maps.Utils.Clustering.View
{
    /// <summary>Puts a marker per cluster (of 4 or more items unless overridden) or per single item.</summary>
    public class DefaultClusterRenderer : Java.Lang.Object
    {
        private readonly GoogleMap map;
        private readonly Dictionary<Marker, object> owners = new Dictionary<Marker, object>();

        public DefaultClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager)
        {
            this.map = map;
        }

        public int MinClusterSize { get; set; } = 4;

        protected virtual bool ShouldRenderAsCluster(ICluster cluster) => cluster.Size >= MinClusterSize;
        protected virtual void OnClusterItemRendered(Java.Lang.Object clusterItem, Marker marker) { }
        protected virtual void OnClusterRendered(ICluster cluster, Marker marker) { }

        internal object Owner(Marker marker) => owners.TryGetValue(marker, out var owner) ? owner : null;

        internal void Clear()
        {
            foreach (var marker in owners.Keys)
            {
                marker.Remove();
            }
            owners.Clear();
        }

        internal void OnClustersChanged(IList<ICluster> clusters)
        {
            Clear();
            foreach (var cluster in clusters)
            {
                if (ShouldRenderAsCluster(cluster))
                {
                    var marker = map.AddMarker(new MarkerOptions().SetPosition(cluster.Position));
                    owners[marker] = cluster;
                    OnClusterRendered(cluster, marker);
                }
                else
                {
                    foreach (IClusterItem item in cluster.Items)
                    {
                        var marker = map.AddMarker(new MarkerOptions().SetPosition(item.Position));
                        owners[marker] = item;
                        OnClusterItemRendered((Java.Lang.Object)item, marker);
                    }
                }
            }
        }
    }
}
