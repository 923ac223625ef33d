/*
 * Lets the user pick a location on a Google map and returns it to the calling screen. The caller
 * passes an entry id as ticks, the current coordinates and a hasLocation flag. OnMapReady places a
 * draggable marker there, or at a fallback when latitude is 0, and also adds markers for other
 * geotagged entries. Typing in the search box restarts a 500 ms timer whose tick asks Places
 * Autocomplete for suggestions. Picking a suggestion fetches its coordinates with the same session
 * token and moves the marker. OnBackPressed compares the marker with the starting position to
 * decide the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Timers;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using MeltaRo;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Diarium
{
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
	public class LocationActivity : AppCompatActivity, IOnMapReadyCallback, ILocationListener
	{
		const string PlacesApiKey = "YOUR_PLACES_API_KEY";
		private Marker marker;
		private GoogleMap googleMap;
		private MaterialAutoCompleteTextView locSearch;
		/// <summary>
		/// Single-shot timer used as a debounce, so a query is sent only after typing has paused
		/// for 500 ms.
		/// </summary>
		private Timer timer = new Timer(500) { AutoReset = false };
		private ActivityResultLauncher requestLocationPermission;
		/// <summary>
		/// Starting coordinates from the intent, set only in OnCreate; OnBackPressed compares the
		/// marker against them.
		/// </summary>
		private LatLng position;
		/// <summary>
		/// Its index order matches the adapter rows, so AutoCompleteOption_Click can use e.Position
		/// to find the clicked place_id.
		/// </summary>
		private List<Prediction> predictions;
		/// <summary>
		/// Built from the "entryId" ticks; this entry is left out of the location suggestion and of
		/// the nearby markers.
		/// </summary>
		private DateTime idToExclude;
		/// <summary>
		/// Created on the first autocomplete query and reused for the details request, then reset,
		/// so one search and its pick share a single Places session.
		/// </summary>
		private string sessionToken;
		/// <summary>
		/// Set by Save, Delete and the dialog's Save button to skip the unsaved-change dialog in
		/// OnBackPressed.
		/// </summary>
		private bool forceSaveLocation;
		private bool hasLocation;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.location);

			var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
			toolbar.NavigationClick += (s, e) => OnBackPressed();
			toolbar.MenuItemClick += Toolbar_MenuItemClick;

			((AppBarLayout)toolbar.Parent).SetBackgroundColor(Helper.GetToolbarColor(this));

			var saveBtn = FindViewById<Google.Android.Material.FloatingActionButton.ExtendedFloatingActionButton>(Resource.Id.save_btn);
			saveBtn.Click += (s, e) =>
			{
				forceSaveLocation = true;
				OnBackPressed();
			};

			// The permission launcher is registered in OnCreate because AndroidX requires
			// registration before the activity starts. A granted permission goes straight on to
			// the device search.
			requestLocationPermission = RegisterForActivityResult(new ActivityResultContracts.RequestPermission(), new RequestPermissionCallback(x =>
			{
				if (x)
				{
					SearchDevicePosition();
				}
			}));

			locSearch = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.location);
			((TextInputLayout)locSearch.Parent.Parent).EndIconMode = TextInputLayout.EndIconClearText;

			locSearch.Adapter = new NoFilterArrayAdapter<string>(this, Resource.Layout.simple_spinner_item, new string[0]);
			locSearch.ItemClick += AutoCompleteOption_Click;
			// Each keystroke stops the pending query; the timer restarts only for non-blank text,
			// so clearing the box cancels the search.
			locSearch.TextChanged += (s, e) =>
			{
				timer.Stop();
				if (!string.IsNullOrWhiteSpace(e.Text.ToString()))
				{
					timer.Start();
				}
			};
			// Threshold 0 lets the dropdown show without a minimum number of typed characters.
			locSearch.Threshold = 0;


			idToExclude = new DateTime(Intent.GetLongExtra("entryId", 0));
			var loc = Intent.GetDoubleArrayExtra("location");
			hasLocation = Intent.GetBooleanExtra("hasLocation", false);

			// Index 0 is latitude and index 1 is longitude; (0,0) stands for no location, which is
			// also what Delete sets.
			position = new LatLng(loc[0], loc[1]);

			((SupportMapFragment)SupportFragmentManager.FindFragmentById(Resource.Id.map)).GetMapAsync(this);

			// Elapsed runs on a thread-pool thread, so the work moves to the UI thread before
			// reading the map and changing the adapter. If the map isn't ready yet, googleMap is
			// null and the query ends in the catch.
			timer.Elapsed += (s, e) =>
			{
				RunOnUiThread(async () =>
				{
					try
					{
						// Invariant culture keeps the decimal point, giving "48.2,16.37" rather
						// than "48,2,16,37", which would break the location parameter.
						var searchText = googleMap.Projection.VisibleRegion.LatLngBounds.Center.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
							googleMap.Projection.VisibleRegion.LatLngBounds.Center.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);

						if (sessionToken is null)
						{
							sessionToken = Guid.NewGuid().ToString();
						}

						// radius=50000 biases suggestions toward a 50 km area around the visible
						// map centre.
						var url = $"https://maps.googleapis.com/maps/api/place/autocomplete/json?input={WebUtility.UrlEncode(locSearch.Text)}&location={searchText}&radius=50000&key={PlacesApiKey}&sessiontoken={sessionToken}&language={Tools.CurrentCulture.TwoLetterISOLanguageName}";
						var json = await Tools.HttpClient.GetStringAsync(url);
						// Duplicate descriptions are removed so every adapter row has a distinct
						// label while the predictions list stays index-aligned with it.
						predictions = Tools.DistinctBy(JsonSerializer.Deserialize<PlacesResponse>(json).predictions, x => x.description).ToList();

						((locSearch.Adapter as NoFilterArrayAdapter<string>)).Clear();
						((locSearch.Adapter as NoFilterArrayAdapter<string>)).AddAll(predictions.Select(x => x.description).ToList());
					}
					catch { }
				});
			};
		}

		private async void AutoCompleteOption_Click(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			Tools.HideKeyboard(this);
			// Clearing the text fires TextChanged, which stops the timer without restarting it;
			// the explicit Stop also covers a tick that is already queued.
			locSearch.Text = string.Empty;
			timer.Stop();
			try
			{
				// fields=geometry limits the details response to the coordinates.
				var url = $"https://maps.googleapis.com/maps/api/place/details/json?placeid={predictions[e.Position].place_id}&key={PlacesApiKey}&sessiontoken={sessionToken}&fields=geometry";
				var json = await Tools.HttpClient.GetStringAsync(url);
				var details = JsonSerializer.Deserialize<PlacesResponse>(json).result;
				SetMarkerLocation(new LatLng(details.geometry.location.lat, details.geometry.location.lng), true);
			}
			catch { }
			// The session token is cleared even when the lookup fails, so the next typing starts a
			// new session.
			sessionToken = null;
		}

		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.delete)
			{
				if (marker != null)
				{
					// Delete moves the marker to (0,0), the "no location" value. With the force
					// flag set, OnBackPressed returns Ok with (0,0), unless the start position was
					// also (0,0), in which case it returns Canceled.
					marker.Position = new LatLng(0, 0);
				}
				forceSaveLocation = true;
				OnBackPressed();
			}
			else if (e.Item.ItemId == Resource.Id.type_device_pos)
			{
				if (Tools.HasPermission(Android.Manifest.Permission.AccessFineLocation))
				{
					SearchDevicePosition();
				}
				else
				{
					requestLocationPermission.Launch(Android.Manifest.Permission.AccessFineLocation);
				}
			}
			else if (e.Item.ItemId == Resource.Id.type_satellite)
			{
				if (googleMap != null)
				{
					// Switches between normal and satellite map types.
					googleMap.MapType = googleMap.MapType == GoogleMap.MapTypeNormal ? GoogleMap.MapTypeSatellite : GoogleMap.MapTypeNormal;
				}
			}
		}

		private void SearchDevicePosition()
		{
			var manager = (LocationManager)GetSystemService(LocationService);

			// The last known fix is shown at once; live updates from the GPS and network providers
			// then refine it.
			var loc = Helper.GetLastKnownLocation(manager);
			if (loc != null)
			{
				SetMarkerLocation(loc, true);
			}

			if (manager.IsProviderEnabled(LocationManager.GpsProvider))
			{
				// Zero time and zero distance ask for the first fix as soon as possible;
				// OnLocationChanged removes all updates after that fix.
				manager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, this);
			}
			if (manager.IsProviderEnabled(LocationManager.NetworkProvider))
			{
				manager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 0, this);
			}
		}

		protected override void OnDestroy()
		{
			// A search for the device's position that got no fix yet stops with the screen.
			((LocationManager)GetSystemService(LocationService)).RemoveUpdates(this);
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			// Without a marker, which happens before the map is ready, the result is treated as
			// (0,0).
			var pos = marker is null ? new LatLng(0, 0) : marker.Position;
			if (pos.Equals(position))
			{
				// An unchanged position gives Canceled, but the coordinates are still returned.
				SetResult(Result.Canceled, new Intent().PutExtra("location", new double[] { pos.Latitude, pos.Longitude }));
			}
			else if (hasLocation && !forceSaveLocation)
			{
				// When an existing location was changed without an explicit save, the user is
				// asked first. Save re-enters this method with the force flag and reaches the Ok
				// branch. Discard calls base directly to skip the check.
				new MaterialAlertDialogBuilder(this)
				.SetTitle(Resource.String.location)
				.SetMessage(Resource.String.changed_location_unsaved)
				.SetPositiveButton(Resource.String.save, (se, ev) =>
				{
					forceSaveLocation = true;
					OnBackPressed();
				})
				.SetNegativeButton(Resource.String.discard, (se, ev) =>
				{
					SetResult(Result.Canceled);
					base.OnBackPressed();
				})
				.Show();

				// Returning keeps the activity open while the dialog is shown.
				return;
			}
			else
			{
				// For example, with hasLocation false, a newly picked position is returned as Ok
				// without asking.
				SetResult(Result.Ok, new Intent().PutExtra("location", new double[] { pos.Latitude, pos.Longitude }));
			}
			base.OnBackPressed();
		}

		public void OnLocationChanged(Location location)
		{
			// The first fix from either provider moves the marker and stops both providers.
			SetMarkerLocation(new LatLng(location.Latitude, location.Longitude), true);
			((LocationManager)GetSystemService(LocationService)).RemoveUpdates(this);
		}

		private void SetMarkerLocation(LatLng pos, bool moveMap)
		{
			if (googleMap != null && moveMap)
			{
				// Latitude 0 means no location, so the camera zooms out to level 2 for a world
				// view; any other position gets street-level zoom 14.
				googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(pos, (float)(pos.Latitude == 0 ? 2 : 14)));
			}
			// The marker is null until OnMapReady, so earlier calls can only move the camera.
			if (marker != null)
			{
				marker.Position = pos;
			}
		}

		public void OnProviderDisabled(string provider)
		{

		}
		public void OnProviderEnabled(string provider)
		{

		}
		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{

		}

		public void OnMapReady(GoogleMap googleMap)
		{
			this.googleMap = googleMap;

			if (Helper.IsDarkTheme)
			{
				this.googleMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(this, Resource.Raw.map_style_dark));
			}

			this.googleMap.UiSettings.RotateGesturesEnabled = false;
			this.googleMap.UiSettings.MapToolbarEnabled = false;
			// The top padding matches the search box height so the map's controls and centre
			// aren't hidden under it.
			this.googleMap.SetPadding(0, locSearch.Height, 0, 0);

			// A tap moves the marker but leaves the camera where it is.
			this.googleMap.MapClick += (s, e) => SetMarkerLocation(e.Point, false);

			this.googleMap.MarkerDrag += (s, e) =>
			{

			};
			this.googleMap.MarkerClick += (s, m) =>
			{
				// Tapping another entry's marker moves the pick onto that entry's position.
				if (m.Marker != marker)
				{
					SetMarkerLocation(m.Marker.Position, false);
				}
			};

			var pos = position; //take a COPY of the field value, to NOT use the updated value

			// A latitude of 0 means there is no location yet. The last known device location is
			// tried first, then a location suggested from the database.
			if (pos.Latitude == 0)
			{
				var lastLoc = Helper.GetLastKnownLocation((LocationManager)GetSystemService(Context.LocationService));
				if (lastLoc != null)
				{
					pos = lastLoc;
				}
				else if (DatabaseHelper.GetLocationSuggestion(idToExclude, out var loc))
				{
					pos = new LatLng(loc.lat, loc.lng);
				}
			}

			// Z-index 1000 keeps the pick marker above the nearby-entry markers.
			marker = googleMap.AddMarker(new MarkerOptions()
				.SetPosition(pos)
				.Draggable(true)
				.InvokeZIndex(1000)
				.SetIcon(GetBitmapDescriptor(Resource.Drawable.ic_marker, this, 2))
			);
			SetMarkerLocation(pos, true);

			// One descriptor is built here and shared by all the nearby markers.
			var nearbyLocMarker = GetBitmapDescriptor(Resource.Drawable.ic_nearby_marker, this, 2);
			foreach (var entry in DatabaseHelper.GetGeotaggedEntries(idToExclude, true))
			{
				// These markers are centred on the point, unlike the default bottom anchor.
				googleMap.AddMarker(new MarkerOptions().Anchor(0.5f, 0.5f).SetPosition(entry.Location).SetIcon(nearbyLocMarker));
			} //show other entries
		}
		/// <summary>
		/// Renders a drawable into a bitmap at scale times its intrinsic size, for example 24×24 to
		/// 48×48 at scale 2, because map markers need bitmap icons.
		/// </summary>
		public static BitmapDescriptor GetBitmapDescriptor(int id, Context ctx, int scale = 2)
		{
			var vectorDrawable = ctx.Resources.GetDrawable(id, ctx.Theme);
			var bitmap = Bitmap.CreateBitmap(vectorDrawable.IntrinsicWidth * scale,
				vectorDrawable.IntrinsicHeight * scale, Bitmap.Config.Argb8888);
			var canvas = new Canvas(bitmap);
			vectorDrawable.SetBounds(0, 0, canvas.Width, canvas.Height);
			vectorDrawable.Draw(canvas);
			return BitmapDescriptorFactory.FromBitmap(bitmap);
		}
	}

	/// <summary>
	/// Property names are lower-case to match the Places JSON, since System.Text.Json matches names
	/// case-sensitively by default.
	/// </summary>
	public class Geometry
	{
		public PlacesLocation location { get; set; }
	}

	public class PlacesLocation
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}
}
