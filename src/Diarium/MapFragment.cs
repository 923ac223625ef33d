/*
 * Shows every geotagged entry on a Google map, grouped into clusters. OnCreateView only requests
 * the map from the child SupportMapFragment. OnMapReady then loads the entries, sets up the
 * cluster manager with PictureClusterRenderer, fits the camera and adds the items. The cluster
 * manager is registered as the map's camera-idle and marker-click listener, so it re-clusters
 * after camera moves. It also routes marker taps to the two click callbacks here, which open
 * either one entry or a list of a cluster's entries.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;
using Android.Gms.Maps.Utils.Clustering.View;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using MeltaRo;

namespace Diarium
{
    public class MapFragment : Fragment, IOnMapReadyCallback, ClusterManager.IOnClusterClickListener, ClusterManager.IOnClusterItemClickListener
    {
        private ClusterManager clusterManager;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_map, container, false);

            var mapFrag = ChildFragmentManager.FindFragmentById(Resource.Id.map) as SupportMapFragment;
            mapFrag.GetMapAsync(this);
            return view;
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            // Entries are wrapped in MapEntryWrapper so the cluster manager can handle them as
            // cluster items.
            var geotaggedEntries = DatabaseHelper.GetGeotaggedEntries().Select(x => new MapEntryWrapper(x)).ToList();

            // In a dark theme the map uses the night style from the raw resource.
            if (Helper.IsDarkTheme)
                googleMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(Activity, Resource.Raw.map_style_night));

            googleMap.UiSettings.RotateGesturesEnabled = false;
            googleMap.UiSettings.MapToolbarEnabled = false;

            //https://github.com/googlemaps/android-maps-utils/tree/main/demo
            clusterManager = new ClusterManager(Activity, googleMap);
            clusterManager.Renderer = new PictureClusterRenderer(Activity, googleMap, clusterManager);
            clusterManager.SetOnClusterClickListener(this);
            clusterManager.SetOnClusterItemClickListener(this);

            // When there are entries, the camera is fitted to a box around all their locations
            // with 200 pixels of padding; when there are none, a hint is shown instead.
            if (geotaggedEntries.Count > 0)
            {
                var builder = new LatLngBounds.Builder();
                foreach (var e in geotaggedEntries)
                    builder.Include(e.Entry.Location);

                try
                {
                    googleMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(builder.Build(), 200));
                }
                catch (Java.Lang.IllegalStateException)
                {
                    //in the case that the bound builder can't build the bounds (because all are 0°0' maybe?) (this could probably be avoided if these entries are removed from the list entirely but I don't wanna check that ^^)
                }
            }
            else
                View.FindViewById<TextView>(Resource.Id.noEntriesHint).Visibility = ViewStates.Visible;
                
            // Items are added and clustered once here; afterwards the camera-idle listener
            // re-clusters them.
            clusterManager.AddItems(new Collection<MapEntryWrapper>(geotaggedEntries));
            clusterManager.Cluster();

            googleMap.SetOnCameraIdleListener(clusterManager);
            googleMap.SetOnMarkerClickListener(clusterManager);
        }

        public bool OnClusterItemClick(Java.Lang.Object item)
        {
            // The item is the MapEntryWrapper added above, so its entry id opens the details
            // screen directly.
            var entry = (MapEntryWrapper)item;
            StartActivity(DetailsActivity.GetIntent(entry.Entry.DiaryEntryId));
            return true; //so that the default event doesn't also fire
        }

        public bool OnClusterClick(Android.Gms.Maps.Utils.Clustering.ICluster cluster)
        {
            var entries = cluster.Items.OfType<MapEntryWrapper>().ToList();
            // The list screen gets every entry id as ticks, plus the coordinates of the cluster's
            // first entry.
            StartActivity(new Intent(Activity, typeof(EntryListActivity)).PutExtra("ids", entries.Select(x => x.Entry.DiaryEntryId.Ticks).ToArray()).PutExtra("lat", entries[0].Entry.Latitude).PutExtra("lon", entries[0].Entry.Longitude));
            return true;
        }
    }
}
