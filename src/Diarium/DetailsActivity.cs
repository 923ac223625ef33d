/*
 * Shows and edits one diary entry for a single date and time. OnCreate loads the entry from the
 * "date" and "forceNewEntry" intent extras, or from the saved bundle, and binds its heading, HTML
 * text, rating, map location, events, tags and media to views. Activity-result launchers
 * registered there handle photo capture, media picking, permission requests, location picking and
 * file export, and their callbacks change Entry. Entry's PropertyChanged and collection events
 * then refresh the map and lists. SaveEntry copies the views back into Entry before persisting it,
 * and it runs from a 30-second timer, OnStop, back navigation and every date change.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Google.Android.Flexbox;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Java.IO;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace Diarium
{
    /// <summary>
    /// Orientation, screen-size and keyboard changes are declared as handled here, so the activity
    /// is not recreated for them and only OnConfigurationChanged runs. StateAlwaysHidden keeps the
    /// soft keyboard closed when the screen opens.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class DetailsActivity : AppCompatActivity, IOnMapReadyCallback
    {
        #region Variables and UI elements

        /// <summary>
        /// The entry being edited. It is assigned once in OnCreate, and every launcher callback and
        /// handler reads it.
        /// </summary>
        public DiaryEntry Entry { get; private set; }
        /// <summary>
        /// Holds the file-provider URI handed to the camera, so the TakePicture callback can attach
        /// the same file. Being static, it outlives this instance within the process.
        /// </summary>
        private static Android.Net.Uri imageCaptureUri;
        /// <summary>
        /// Position of the media item chosen for "save". Media_LongClicked sets it before the
        /// export picker starts, and the createFileLauncher callback reads it back.
        /// </summary>
        private static int mediaIndexToExport;
        /// <summary>
        /// Fires every 30 000 ms because AutoReset is true. Elapsed is raised on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(30000) { AutoReset = true };

        /// <summary>
        /// Set to Entry just before MediaActivity is started from Media_Clicked, and cleared again
        /// in OnResume.
        /// </summary>
        public static DiaryEntry CrossActivityEntry { get; private set; }

        /// <summary>
        /// All launchers are registered in OnCreate, because AndroidX requires registration before
        /// the activity is started; registering them later in a click handler would throw.
        /// </summary>
        AndroidX.Activity.Result.ActivityResultLauncher locationPermission;
        AndroidX.Activity.Result.ActivityResultLauncher audioPermission;
        AndroidX.Activity.Result.ActivityResultLauncher contactsPermission;
        AndroidX.Activity.Result.ActivityResultLauncher takePicLauncher;
        AndroidX.Activity.Result.ActivityResultLauncher locationLauncher;
        AndroidX.Activity.Result.ActivityResultLauncher createFileLauncher;
        AndroidX.Activity.Result.ActivityResultLauncher pickMediaLauncher;

        MapView mapView;
        /// <summary>
        /// Stays null until OnMapReady runs, so map code must check it first.
        /// </summary>
        GoogleMap googleMap;
        /// <summary>
        /// Created on the first SetMarkerLocation call that has both a map and a location, and
        /// moved on later calls.
        /// </summary>
        Android.Gms.Maps.Model.Marker mapMarker;
        RelativeLayout mapOverlay;
        MaterialToolbar toolbar;
        EditText headingBox;
        RichTextView richTextView;
        MediaListAdapter mediaListAdapter;
        RecyclerView mediaList;
        RecyclerView eventsList;
        RecyclerView tagList;
        #endregion

        /// <summary>
        /// The steps run in this order: views and launchers, loading the entry, binding adapters,
        /// subscribing to the entry's events, starting the autosave timer, and finally the first
        /// map and weather update.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_details);
            toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.NavigationClick += delegate { OnBackPressed(); };
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            // The dictate action is removed when the device has no speech recognizer, so it never
            // appears.
            if (!Android.Speech.SpeechRecognizer.IsRecognitionAvailable(this))
                toolbar.Menu.RemoveItem(Resource.Id.dictate);

            var toolbarColor = Helper.GetToolbarColor(this);
            Window.SetStatusBarColor(toolbarColor);
            toolbar.SetBackgroundColor(toolbarColor);

            mapOverlay = FindViewById<RelativeLayout>(Resource.Id.mapOverlay);
            mapView = FindViewById<MapView>(Resource.Id.riverMap);
            // MapView needs its lifecycle calls forwarded by hand (OnResume, OnPause and OnDestroy
            // below), starting with OnCreate and the saved bundle. GetMapAsync calls OnMapReady
            // later, so googleMap stays null until then.
            mapView.OnCreate(savedInstanceState);
            mapView.GetMapAsync(this);

            headingBox = FindViewById<EditText>(Resource.Id.heading);
            headingBox.Visibility = Settings.ShowEntryHeading.SetVisible();

            richTextView = FindViewById<RichTextView>(Resource.Id.detailsText)!;
            // Heading and body share one size, three units above the user's font-size setting; for
            // example, a setting of 14 gives 17.
            headingBox.TextSize = richTextView.TextSize = Settings.FontSize + 3;

            // The current typefaces are applied by hand only when DefaultFontMap is null.
            if (FontDownloadHelper.DefaultFontMap == null)
            {
                headingBox.Typeface = FontDownloadHelper.CurrentBoldTypeface;
                richTextView.Typeface = FontDownloadHelper.CurrentTypeface;
            }

            // Runs after the export destination picker. A cancelled result does nothing. On
            // success, the bytes of the media at mediaIndexToExport are written to the returned
            // URI, and any exception is logged with the "save to device" id instead of being
            // rethrown.
            createFileLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(async result =>
            {
                if (result.ResultCode != (int)Android.App.Result.Ok)
                    return;

                try
                {
                    byte[] fileData = Entry.AllMedia[mediaIndexToExport].Data;
                    await IOUtil.WriteToUrl(fileData, result.Data.Data);
                }
                catch (Exception ex)
                {
                    Tools.LogException(ex, new Dictionary<string, string> { { "id", "save to device" } });
                }
            }));

            // Shared by the image, video, audio and file pickers and by video recording. A
            // multi-selection arrives as ClipData and takes precedence; a single pick arrives in
            // Data. If neither is present, an empty list is passed on.
            pickMediaLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(
                async result =>
                {
                    if (result.ResultCode != (int)Android.App.Result.Ok)
                        return;

                    var pickedFiles = new List<Android.Net.Uri>();

                    if (result.Data?.ClipData != null)
                    {
                        for (int i = 0; i < result.Data.ClipData.ItemCount; i++)
                            pickedFiles.Add(result.Data.ClipData.GetItemAt(i).Uri);
                    }
                    else if (result.Data?.Data != null)
                        pickedFiles.Add(result.Data.Data);

                    await Helper.AttachFilesAsync(pickedFiles, Entry, this, true, "add file");
                }));

            // TakePicture only reports a success flag. The image itself was written to
            // imageCaptureUri, which is why the URI is read back from the static field.
            takePicLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.TakePicture(), new RequestPermissionCallback(async success =>
            {
                if (success is false)
                    return;

                await Helper.AttachFileAsync(imageCaptureUri, Entry, this, true, "take photo");
            }));

            FindViewById<ViewGroup>(Resource.Id.AddMediaButton).Click += delegate (object sender, EventArgs e)
            {
                // Attachment limits are checked before the menu opens, so a refused entry shows no
                // menu at all.
                if (!Helper.CanAddAttachment(Entry))
                    return;

                Tools.ShowContextMenu(this, sender as View, Resource.Menu.media_context, null, (sender, e) =>
                {
                    if (e.Item.ItemId == Resource.Id.takePhoto)
                    {
                        try
                        {
                            App.LastPickerTime = DateTime.Now;
                            // A temporary .jpg file is exposed through the file provider so the
                            // camera app can write into it. If no camera app exists,
                            // ActivityNotFoundException is swallowed and nothing happens.
                            imageCaptureUri = MyFileProvider.GetUriForFile(Tools.GetTempFile("capture", ".jpg"));
                            takePicLauncher.Launch(imageCaptureUri);
                        }
                        catch (ActivityNotFoundException) { }
                    }
                    else if (e.Item.ItemId == Resource.Id.addPhoto)
                        PickMediaFile("image", MediaStore.Images.Media.ExternalContentUri);

                    else if (e.Item.ItemId == Resource.Id.addVideo)
                        PickMediaFile("video", MediaStore.Video.Media.ExternalContentUri);

                    else if (e.Item.ItemId == Resource.Id.recordVideo)
                    {
                        try
                        {
                            App.LastPickerTime = DateTime.Now;
                            // Quality 0 asks for low-quality video, capped at
                            // Helper.MaxAttachmentSize bytes and 60 seconds. The recorded clip
                            // comes back through pickMediaLauncher as a single Data URI.
                            pickMediaLauncher.Launch(new Intent(MediaStore.ActionVideoCapture)
                                .PutExtra(MediaStore.ExtraVideoQuality, 0)
                                .PutExtra(MediaStore.ExtraSizeLimit, Helper.MaxAttachmentSize)
                                .PutExtra(MediaStore.ExtraDurationLimit, 60));
                        }
                        catch (ActivityNotFoundException) { }
                    }
                });
            };

            // When the permission is granted, the recording dialog opens. When it is denied and
            // the system would no longer show a rationale, the app's settings page opens so the
            // user can grant it there.
            audioPermission = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestPermission(), new RequestPermissionCallback(granted =>
            {
                if (granted)
                    Tools.ShowAllowStateLoss(new AudioRecordDialog(Entry), SupportFragmentManager, "audio");
                else if (ShouldShowRequestPermissionRationale(Android.Manifest.Permission.RecordAudio) is false)
                    AppInfo.ShowSettingsUI();
            }));

            FindViewById<ViewGroup>(Resource.Id.addAudioButton).Click += delegate (object sender, EventArgs e)
            {
                if (!Helper.CanAddAttachment(Entry))
                    return;

                Tools.ShowContextMenu(this, sender as View, Resource.Menu.audio_context, null, (sender, e) =>
                {
                    if (e.Item.ItemId == Resource.Id.recordAudio)
                        audioPermission.Launch(Android.Manifest.Permission.RecordAudio);

                    else if (e.Item.ItemId == Resource.Id.addAudio)
                        PickMediaFile("audio", MediaStore.Audio.Media.ExternalContentUri);
                });
            };

            FindViewById<ViewGroup>(Resource.Id.addOtherButton).Click += delegate
            {
                PickMediaFile("*", MediaStore.Files.GetContentUri(null));
            };

            // The people dialog opens whether or not contact access was granted.
            contactsPermission = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestPermission(), new RequestPermissionCallback((granted) =>
            {
                Tools.ShowAllowStateLoss(AddTagsDialog.NewInstance(DiaryTagType.Person), SupportFragmentManager, "people");
            }));

            var addtagsBtn = FindViewById<ViewGroup>(Resource.Id.addTagButton);
            addtagsBtn.Click += delegate
            {
                // The popup and its tracker submenu are rebuilt on every click, so newly created
                // trackers appear at once.
                var popup = new PopupMenu(this, addtagsBtn);
                popup.Inflate(Resource.Menu.tag_context);
                ((AndroidX.AppCompat.View.Menu.MenuBuilder)popup.Menu).SetOptionalIconsVisible(true);

                var trackers = popup.Menu.FindItem(Resource.Id.tracker).SubMenu;
                // Tracker items get group 1 and use their DiaryTagId as item id, so the click
                // handler can tell them apart from the fixed menu items. For example, tag 7
                // becomes item 7 in group 1, while -1 is reserved for "New Tracker".
                int trackerGroup = 1;

                // add trackers
                var availableTags = DatabaseHelper.GetTrackableTagsByType();

                foreach (var tag in availableTags)
                    trackers.Add(trackerGroup, (int)tag.DiaryTagId, 0, tag.Value)?.SetIcon(tag.TypeIcon);

                // add "New Tracker" item
                trackers.Add(trackerGroup, -1, 0, Resource.String.trackerNew).SetIcon(Resource.Drawable.round_add_24);

                popup.MenuItemClick += delegate (object sender, PopupMenu.MenuItemClickEventArgs e)
                {
                    if (e.Item.ItemId == Resource.Id.tag)
                        Tools.ShowAllowStateLoss(AddTagsDialog.NewInstance(DiaryTagType.Tag), SupportFragmentManager, "tag");

                    else if (e.Item.ItemId == Resource.Id.contact)
                        contactsPermission.Launch(Android.Manifest.Permission.ReadContacts);

                    else if (e.Item.GroupId == trackerGroup)
                    {
                        if (e.Item.ItemId == -1) // new tracker
                        {
                            Tools.ShowAllowStateLoss(new NewTrackerDialog(), SupportFragmentManager, "newtracker");
                        }
                        else // existing tracker
                        {
                            // The lookup uses the same availableTags list that built the menu, so
                            // every tracker item id has a match.
                            var tagInfo = availableTags.First(x => x.DiaryTagId == e.Item.ItemId);
                            Tools.ShowAllowStateLoss(AddTrackerDialog.NewInstance(tagInfo), SupportFragmentManager, "addtracker");
                        }
                    }
                };
                popup.Show();
            };

            var ratingButton = FindViewById<FrameLayout>(Resource.Id.ratingButton);
            ratingButton.Click += delegate (object sender, EventArgs e)
            {
                Tools.ShowAllowStateLoss(new AddRatingDialog(), SupportFragmentManager, "addrating");
            };

            // When access is granted, GPS is enabled and a last known fix exists, that fix becomes
            // the entry's location directly. In every other case (denied, GPS off, no manager or
            // no fix), the manual location picker opens instead.
            locationPermission = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.RequestPermission(), new RequestPermissionCallback(granted =>
            {
                if (granted)
                {
                    var mlocManager = GetSystemService(LocationService) as Android.Locations.LocationManager;

                    if (mlocManager is not null && mlocManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
                    {
                        var lastKnown = Helper.GetLastKnownLocation(mlocManager);

                        if (lastKnown is not null)
                        {
                            Entry.Location = new Android.Gms.Maps.Model.LatLng(lastKnown.Latitude, lastKnown.Longitude);
                            return;
                        }
                    }
                }
                StartLocationActivity();
            }));

            var addLocationButton = FindViewById<FrameLayout>(Resource.Id.addLocationButton);
            addLocationButton.Click += delegate (object sender, EventArgs e)
            {
                locationPermission.Launch(Android.Manifest.Permission.AccessFineLocation);
            };

            // The picker returns "location" as [latitude, longitude]. Existing weather is removed
            // before the new location is assigned.
            locationLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
            {
                if (result.ResultCode != (int)Android.App.Result.Ok)
                    return;

                double[] newLatLong = result.Data.GetDoubleArrayExtra("location");
                Entry.RemoveWeather();
                Entry.Location = new Android.Gms.Maps.Model.LatLng(newLatLong[0], newLatLong[1]);
            }));

            FindViewById<View>(Resource.Id.mapOverlay).Click += delegate (object sender, EventArgs e)
            {
                StartLocationActivity();
            };

            // A missing "date" extra gives 0 ticks, which is DateTime.MinValue. Values in the
            // saved bundle replace the intent values on recreation.
            var date = new DateTime(Intent.GetLongExtra("date", 0));
            bool forceNewEntry = Intent.GetBooleanExtra("forceNewEntry", false);

            if (savedInstanceState != null)
            {
                date = new DateTime(savedInstanceState.GetLong("date"));
                forceNewEntry = savedInstanceState.GetBoolean("forceNewEntry");
            }

            // When forceNewEntry is true it is passed on to GetForDateTime; after recreation it is
            // always false, because OnSaveInstanceState writes false.
            Entry = DiaryEntry.GetForDateTime(date, forceNewEntry, out _);
            toolbar.Title = Entry.GetTitleDate(true);

            if (Settings.ShowEntryTime)
                toolbar.Subtitle = Entry.ShortTimeString;

            headingBox.Text = Entry.Heading;
            headingBox.Hint = Helper.GetRandomHeading();

            richTextView.SetHtml(this, Entry.Text);
            SetRating();

            eventsList = FindViewById<RecyclerView>(Resource.Id.eventsList)!;
            eventsList.SetAdapter(new EventListAdapter(Entry.AllEvents, Event_Clicked));
            eventsList.SetLayoutManager(new FlexboxLayoutManager(this));

            tagList = FindViewById<RecyclerView>(Resource.Id.tagList)!;
            tagList.SetAdapter(new TagListAdapter(Entry.Tags, Tag_Clicked));
            tagList.SetLayoutManager(new FlexboxLayoutManager(this));

            // The adapters hold the entry's live collections. The CollectionChanged subscriptions
            // below push each change to the matching RecyclerView.
            mediaListAdapter = new MediaListAdapter(Entry.AllMedia, Glide.With(this), Media_Clicked, Media_LongClicked);
            mediaList = FindViewById<RecyclerView>(Resource.Id.mediaList);
            mediaList.SetAdapter(mediaListAdapter);

            // Attaches the touch gestures defined by SimpleItemTouchHelperCallback for the media
            // adapter to the media list.
            var touchHelper = new ItemTouchHelper(new SimpleItemTouchHelperCallback(mediaListAdapter));
            touchHelper.AttachToRecyclerView(mediaList);

            // These four subscriptions are removed in OnDestroy, so any new subscription here
            // needs a matching removal there.
            Entry.PropertyChanged += Entry_PropertyChanged;
            Entry.Tags.CollectionChanged += CollectionChanged;
            Entry.AllEvents.CollectionChanged += CollectionChanged;
            Entry.AllMedia.CollectionChanged += CollectionChanged;

            // trigger autosave
            timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                // SaveEntry reads the EditText and RichTextView, so the work is posted to the UI
                // thread instead of running on the timer's thread.
                RunOnUiThread(new Action(SaveEntry));
            };

            timer.Start();

            // The first map and weather update runs here; later updates come from HasLocation
            // changes and configuration changes.
            SetLocation();
            FeedClient.GetAllFeeds(Entry);
        }

        private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a HasLocation change triggers a map and location-name refresh; other property
            // changes are ignored.
            if (e.PropertyName == "HasLocation")
                SetLocation();
        }

        /// <summary>
        /// Because of the ConfigurationChanges attribute, the activity survives rotation and the
        /// map and marker are simply refreshed.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SetLocation();
        }

        /// <summary>
        /// The target list is chosen by comparing the sender's reference: events go to eventsList,
        /// media to mediaList, and anything else, in practice Tags, to tagList.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Tools.HandleCollectionChange(e,
                sender == Entry.AllEvents ? eventsList :
                sender == Entry.AllMedia ? mediaList : tagList);
        }

        /// <summary>
        /// The entry's own id ticks are stored with forceNewEntry false, so recreation reopens this
        /// same entry rather than creating another one.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutLong("date", Entry.DiaryEntryId.Ticks);
            outState.PutBoolean("forceNewEntry", false);

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Saves every time the screen leaves view, including when the app goes to the background.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            SaveEntry();
        }

        protected override void OnResume()
        {
            base.OnResume();
            mapView.OnResume();

            // Leaves the screen when the entry was marked deleted while this activity was not in
            // front.
            if (Entry.Deleted)
                OnBackPressed();

            CrossActivityEntry = null;
        }

        protected override void OnPause()
        {
            // The MapView is paused before the activity itself, mirroring the order used in
            // OnResume.
            mapView.OnPause();
            base.OnPause();
        }

        /// <summary>
        /// Unsubscribes from the entry, disposes the timer so no more autosaves fire, and detaches
        /// the adapters from their lists.
        /// </summary>
        protected override void OnDestroy()
        {
            mapView.OnDestroy();
            Entry.PropertyChanged -= Entry_PropertyChanged;
            Entry.Tags.CollectionChanged -= CollectionChanged;
            Entry.AllEvents.CollectionChanged -= CollectionChanged;
            Entry.AllMedia.CollectionChanged -= CollectionChanged;
            timer.Dispose();

            eventsList.SetAdapter(null);
            tagList.SetAdapter(null);
            mediaList.SetAdapter(null);

            base.OnDestroy();
        }

        /// <summary>
        /// Shows either the "add rating" button or the five-star display. Star 1 is filled whenever
        /// a rating exists, and star n is filled when Rating &gt; n−1. For example, a rating of 3
        /// fills stars 1–3 and leaves stars 4–5 outlined.
        /// </summary>
        public void SetRating()
        {
            FindViewById<LinearLayout>(Resource.Id.addRatingButton).Visibility = (!Entry.HasRating).SetVisible();
            FindViewById<LinearLayout>(Resource.Id.displayRatingButton).Visibility = Entry.HasRating.SetVisible();

            if (!Entry.HasRating)
                return;

            FindViewById<ImageView>(Resource.Id.displayRating1).SetImageResource(Resource.Drawable.round_star_24);
            FindViewById<ImageView>(Resource.Id.displayRating2).SetImageResource(Entry.Rating > 1 ? Resource.Drawable.round_star_24 : Resource.Drawable.round_star_border_24);
            FindViewById<ImageView>(Resource.Id.displayRating3).SetImageResource(Entry.Rating > 2 ? Resource.Drawable.round_star_24 : Resource.Drawable.round_star_border_24);
            FindViewById<ImageView>(Resource.Id.displayRating4).SetImageResource(Entry.Rating > 3 ? Resource.Drawable.round_star_24 : Resource.Drawable.round_star_border_24);
            FindViewById<ImageView>(Resource.Id.displayRating5).SetImageResource(Entry.Rating > 4 ? Resource.Drawable.round_star_24 : Resource.Drawable.round_star_border_24);
        }

        /// <summary>
        /// Copies the edited color and value onto every tag in this entry with the same DiaryTagId,
        /// then redraws each of them at its current index.
        /// </summary>
        public void ReloadTag(DiaryTag tag)
        {
            foreach (var t in Entry.Tags.Where(x => x.DiaryTagId == tag.DiaryTagId))
            {
                t.Color = tag.Color;
                t.Value = tag.Value;
                tagList.GetAdapter().NotifyItemChanged(Entry.Tags.IndexOf(t));
            }
        }

        /// <summary>
        /// Passes the current coordinates, whether they are real, and the entry's id ticks.
        /// ReorderToFront brings an existing LocationActivity forward instead of stacking a new
        /// one.
        /// </summary>
        private void StartLocationActivity()
        {
            locationLauncher.Launch(new Intent(this, typeof(LocationActivity)).AddFlags(ActivityFlags.ReorderToFront)
                .PutExtra("location", new double[] { Entry.Latitude, Entry.Longitude })
                .PutExtra("hasLocation", Entry.HasLocation)
                .PutExtra("entryId", Entry.DiaryEntryId.Ticks));
        }

        #region Map/Weather

        /// <summary>
        /// The marker and map visibility update at once. Weather and the location name are only
        /// fetched when a location exists, and the label is hidden when no name is found. This is
        /// async void, so exceptions from the awaited lookup are not returned to callers.
        /// </summary>
        private async void SetLocation()
        {
            SetMarkerLocation();

            if (Entry.HasLocation)
            {
                WeatherHelper.GetWeather(Entry);
                TextView locationText = FindViewById<TextView>(Resource.Id.locationText);
                string name = await Helper.GetLocationName(Entry.Latitude, Entry.Longitude);
                locationText.Visibility = (name is not null).SetVisible();
                locationText.Text = name;
            }
        }

        /// <summary>
        /// Applies the dark style if needed and turns off the map toolbar. It then places the
        /// marker, which covers a location that was set before the map finished loading.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            this.googleMap = googleMap;

            if (Helper.IsDarkTheme)
                googleMap.SetMapStyle(Android.Gms.Maps.Model.MapStyleOptions.LoadRawResourceStyle(this, Resource.Raw.night_map));

            googleMap.UiSettings.MapToolbarEnabled = false;

            SetMarkerLocation();
        }

        private void SetMarkerLocation()
        {
            // The map and its click overlay are shown only when the entry has a location.
            mapOverlay.Visibility = mapView.Visibility = Entry.HasLocation.SetVisible();

            if (!Entry.HasLocation || googleMap is null)
                return;

            // Zoom level 11 centers the camera on the entry's coordinates.
            googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(Entry.Location, 11f));

            if (mapMarker is null)
            {
                mapMarker = googleMap.AddMarker(new Android.Gms.Maps.Model.MarkerOptions()
                    .SetPosition(Entry.Location)
                    .SetIcon(LocationActivity.GetBitmapDescriptor(Resource.Drawable.marker_48, this, 1)));
            }

            mapMarker.Position = Entry.Location;
        }
        #endregion
        #region Media

        /// <summary>
        /// Social-media items open their link. File items are written to the cache directory under
        /// their full name and opened externally; if that throws, control falls through to
        /// MediaActivity, which also handles every other type. All exceptions are swallowed.
        /// </summary>
        private void Media_Clicked(View view, int position)
        {
            var media = Entry.AllMedia[position];

            try
            {
                if (media.IsSocialMedia)
                    Tools.LaunchUri(media.Link);

                else
                {
                    if (media.Type == MediaType.File)
                    {
                        try
                        {
                            // The cache file is overwritten each time, so reopening the same
                            // attachment replaces the earlier copy.
                            string path = ApplicationContext.CacheDir.Path + Java.IO.File.Separator + media.FullName;
                            System.IO.File.WriteAllBytes(path, media.Data);
                            Tools.OpenFile(path);
                            return;
                        }
                        catch { }
                    }

                    CrossActivityEntry = Entry;

                    StartActivity(new Intent(this, typeof(MediaActivity))
                        .PutExtra("index", position));
                }
            }
            catch { }
        }

        /// <summary>
        /// Social-media items get no menu. Camera-roll items use their own menu resource.
        /// ChangeThumbnail is passed as the third argument for camera-roll items, drawings and the
        /// item with Index 0.
        /// </summary>
        private void Media_LongClicked(View view, int position)
        {
            var media = Entry.AllMedia[position];

            if (media.IsSocialMedia)
                return;

            Tools.ShowContextMenu(this, view,
                media.Type == MediaType.CameraRoll ? Resource.Menu.list_context_camera_roll : Resource.Menu.list_context_media,
                media.Type == MediaType.CameraRoll || media.Type == MediaType.Drawing || media.Index == 0 ? new[] { Resource.Id.changeThumbnail } : null,
                async (sender, e) =>
                {
                    if (e.Item.ItemId == Resource.Id.changeThumbnail)
                    {
                        // The list is scrolled to its first position before the cover photo is
                        // changed.
                        mediaList.ScrollToPosition(0);
                        Entry.SetAsCoverPhoto(media);
                    }

                    else if (e.Item.ItemId == Resource.Id.edit)
                        Tools.ShowAllowStateLoss(EditMediaDialog.NewInstance(media), SupportFragmentManager, "edit");

                    // This starts a second if/else chain, so the chosen item id is checked against
                    // both chains.
                    if (e.Item.ItemId == Resource.Id.delete)
                        DatabaseHelper.RemoveAttachment(media);

                    else if (e.Item.ItemId == Resource.Id.save)
                    {
                        // The position is stored before the destination picker starts, because the
                        // createFileLauncher callback only receives the destination URI.
                        mediaIndexToExport = position;
                        Helper.SaveFile(createFileLauncher, media.FullName, Tools.GetMimeType(media.FileEnding));
                    }

                    else if (e.Item.ItemId == Resource.Id.duplicate)
                        await Helper.AttachFileAsync(media.FilePath, Entry, this, true);
                });
        }

        /// <summary>
        /// Matches by the string form of DiaryMediaId within Entry.Media. When nothing matches,
        /// nothing happens.
        /// </summary>
        public void RenameMedia(string mediaId, string text)
        {
            Entry.Media.Find(x => x.DiaryMediaId.ToString() == mediaId)?.SetName(text);
        }

        #endregion
        #region Tags

        private void Tag_Clicked(View view, int position)
        {
            // A position of -1 is ignored.
            if (position == -1)
                return;

            var tag = Entry.Tags[position];

            Tools.ShowContextMenu(this, view, Resource.Menu.tag_context_2, null, (sender, e) =>
            {
                if (e.Item.ItemId == Resource.Id.filter)
                {
                    // Saves before leaving for the tag-filtered list or opening the tag editor, so
                    // the current text is stored first.
                    SaveEntry();
                    StartActivity(new Intent(this, typeof(EntryListActivity)).PutExtra("tag", tag.DiaryTagId));
                }
                else if (e.Item.ItemId == Resource.Id.edit)
                {
                    SaveEntry();
                    Tools.ShowAllowStateLoss(EditTagDialog.NewInstance(tag), SupportFragmentManager, "edit");
                }
                else if (e.Item.ItemId == Resource.Id.delete)
                    DatabaseHelper.RemoveTagFromUnit(Entry, tag);
            });
        }

        #endregion
        #region Events
        /// <summary>
        /// Calendar events open the system calendar at Events.ContentUri with the link appended as
        /// a path segment. WorkingHours events send a custom action carrying the link as "Date",
        /// and other types use OpenLink. If no app handles the intent, ActivityNotFoundException is
        /// swallowed.
        /// </summary>
        private void Event_Clicked(View view, int position)
        {
            var diaryEvent = Entry.AllEvents[position];

            try
            {
                if (diaryEvent.Type == EventType.Calendar)
                    StartActivity(new Intent(Intent.ActionView)
                        .SetData(CalendarContract.Events.ContentUri.BuildUpon().AppendPath(diaryEvent.Link).Build()));

                else if (diaryEvent.Type == EventType.WorkingHours)
                {
                    StartActivity(new Intent("zenvafen.workinghours.gotodate")
                        .SetFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.ClearTop)
                        .PutExtra("Date", diaryEvent.Link));
                }
                else
                    diaryEvent.OpenLink();
            }
            catch (ActivityNotFoundException) { }
        }
        #endregion
        #region WorkingHours

        /// <summary>
        /// Data for any other day, or a null bundle, is ignored. Each bundle value has the form
        /// "tag|||||content" and is split at the first separator only. For example,
        /// "Shift|||||8-16" gives Tag "Shift" and Content "8-16", and every event gets the same
        /// Link derived from the entry id.
        /// </summary>
        public void ReceiveWorkingHours(DateTime date, Bundle bundle)
        {
            if (date != Entry.DiaryEntryId.Date || bundle is null)
                return;

            Entry.AllEvents.AddRange(bundle.KeySet().Select(key =>
            {
                var split = ((string)bundle.Get(key)).Split(new[] { "|||||" }, 2, StringSplitOptions.None);

                return new DiaryEvent(EventType.WorkingHours)
                {
                    Content = split[1],
                    Link = Helper.ToNotificationId(Entry.DiaryEntryId),
                    Tag = split[0]
                };
            }));
        }
        #endregion
        #region Toolbar
        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.dictate)
            {
                // A dialog explains dictation first; pressing OK focuses the text view.
                new MaterialAlertDialogBuilder(this)
                    .SetTitle(Resource.String.dictationTooltip)
                    .SetMessage(Resource.String.dictationDialogText)
                    .SetPositiveButton(Resource.String.ok, delegate
                    {
                        Tools.FocusTextView(richTextView);
                    })
                    .Show();
            }
            else if (e.Item.ItemId == Resource.Id.insertTime)
            {
                // The timestamp replaces the current selection, or is inserted at the cursor when
                // nothing is selected.
                string timestamp = Helper.GetTimestamp(richTextView.SelectionStart, Entry);
                richTextView.InsertText(new Android.Text.SpannableStringBuilder(timestamp), richTextView.SelectionStart, richTextView.SelectionEnd);
            }
            else if (e.Item.ItemId == Resource.Id.share)
            {
                // Saves first, so PlainText and Heading are up to date. Each item in Entry.Media
                // is then copied to a temporary file and exposed through the file provider.
                SaveEntry();
                var sendFiles = new List<IParcelable>();

                foreach (var media in Entry.Media)
                {
                    Java.IO.File file = Tools.GetTempFile(media.Name, media.FileEnding, media.Data);
                    sendFiles.Add(MyFileProvider.GetUriForFile(file));
                }

                var intent = new Intent()
                    .SetAction(Intent.ActionSend)
                    .PutExtra(Intent.ExtraText, Entry.PlainText)
                    .PutExtra(Intent.ExtraTitle, Entry.Heading)
                    .PutExtra(Intent.ExtraSubject, Entry.Heading)
                    .SetType("text/plain");

                if (sendFiles.Count > 0)
                    intent.SetAction(Intent.ActionSendMultiple)
                     .PutParcelableArrayListExtra(Intent.ExtraStream, sendFiles)
                     .AddFlags(ActivityFlags.GrantReadUriPermission)
                     .SetType("*/*");

                StartActivity(Intent.CreateChooser(intent, Tools.GetString(Resource.String.shareEntryWithOtherApps) + ": " + Entry.ShortTimeString));
            }
            else if (e.Item.ItemId == Resource.Id.onThisDay)
                StartActivity(new Intent(this, typeof(EntryListActivity)).PutExtra("onThisDayDate", Entry.DiaryEntryId.Ticks));

            else if (e.Item.ItemId == Resource.Id.templates)
                Tools.ShowAllowStateLoss(new TemplatesDialog(), SupportFragmentManager, "templates");

            else if (e.Item.ItemId == Resource.Id.next || e.Item.ItemId == Resource.Id.previous)
            {
                // Saves, asks the database for the adjacent entry date in the chosen direction,
                // and reopens the screen there.
                SaveEntry();
                NavigateTo(DatabaseHelper.GetNextDate(Entry.DiaryEntryId, e.Item.ItemId == Resource.Id.next));
            }
            else if (e.Item.ItemId == Resource.Id.delete)
                Helper.ConfirmDelete(Tools.GetString(Resource.String.deleteEntryQuestion), delegate
                {
                    DatabaseHelper.RemoveEntry(Entry);
                    OnBackPressed();
                });

            else if (e.Item.ItemId == Resource.Id.datetime)
                Tools.ShowAllowStateLoss(ChangeDateTimeDialog.NewInstance(Entry), SupportFragmentManager, "datetime");
        }

        /// <summary>
        /// Saves the current edits under the old id, moves the entry to the picked date and time in
        /// the database, then reopens the screen at the new date.
        /// </summary>
        public void DateTimePicked(DateTime pickedDate)
        {
            SaveEntry();
            DatabaseHelper.UpdateDateTimeOfEntry(Entry, pickedDate);
            NavigateTo(pickedDate);
        }
        #endregion

        /// <summary>
        /// Uses the application context, so any caller can build the intent without an activity.
        /// </summary>
        public static Intent GetIntent(DateTime date)
        {
            return new Intent(Android.App.Application.Context, typeof(DetailsActivity))
                .PutExtra("date", date.Ticks);
        }

        /// <summary>
        /// Disables previous and next so repeated taps cannot start several screens. It then opens
        /// the new date without animation and finishes this instance, leaving one details screen on
        /// the stack.
        /// </summary>
        private void NavigateTo(DateTime newDate)
        {
            toolbar.Menu.FindItem(Resource.Id.previous).SetEnabled(false);
            toolbar.Menu.FindItem(Resource.Id.next).SetEnabled(false);
            StartActivity(GetIntent(newDate).AddFlags(ActivityFlags.NoAnimation));
            OverridePendingTransition(0, 0);
            Finish();
        }

        /// <summary>
        /// Hides the keyboard and saves before the default back handling closes the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            Tools.HideKeyboard(this);
            SaveEntry();
            base.OnBackPressed();
        }

        /// <summary>
        /// The view contents must be copied into Entry before AddUpdateEntry; otherwise, edits made
        /// since the last save would not be stored.
        /// </summary>
        public void SaveEntry()
        {
            Entry.SetText(richTextView.GetHtml());
            Entry.SetHeading(headingBox.Text);
            DatabaseHelper.AddUpdateEntry(Entry);
        }

        private void PickMediaFile(string mimeType, Android.Net.Uri uri)
        {
            if (!Helper.CanAddAttachment(Entry))
                return;

            App.LastPickerTime = DateTime.Now;
            var intent = new Intent(Intent.ActionPick, uri).PutExtra(Intent.ExtraAllowMultiple, true);

            if (Tools.IsIntentSupported(intent))
                pickMediaLauncher.Launch(intent);
            else
                pickMediaLauncher.Launch(new Intent(Intent.ActionGetContent)
                    .AddCategory(Intent.CategoryOpenable)
                    .PutExtra(Intent.ExtraMimeTypes, new[] { mimeType + "/*" })
                    .SetType(mimeType + "/*")
                    .PutExtra(Intent.ExtraAllowMultiple, true));
        }

        /// <summary>
        /// Appends when the entry has pending changes, when the view's HTML differs from
        /// Entry.Text, or when a stored entry already exists at this time. In that case it saves
        /// and adds the template text at the end. Otherwise, it clears the tags and replaces text
        /// and heading outright. The template's tags are saved in both cases.
        /// </summary>
        public void InsertTemplate(DiaryTemplate template)
        {
            bool append = Entry.PendingChanges || Entry.Text != richTextView.GetHtml() || DatabaseHelper.HasEntryAtDateTime(Entry.DiaryEntryId);

            if (append)
                SaveEntry();
            else
                Entry.Tags.Clear();

            // An empty template heading leaves the current heading unchanged.
            if (!string.IsNullOrEmpty(template.Heading))
                headingBox.Text = template.Heading;

            DatabaseHelper.SaveTags(Entry, template.Tags);

            string textToInsert = template.GetTextToInsert(Entry, append);

            if (append)
                richTextView.InsertText(MyHtml.FromHtml(textToInsert), richTextView.Length(), richTextView.Length());
            else
            {
                richTextView.UpdateHtml(textToInsert);
                Entry.SetText(textToInsert);
                Entry.SetHeading(template.Heading);
                // The entry now matches the template exactly, so PendingChanges is reset after the
                // replacement.
                Entry.PendingChanges = false;
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // Window focus changes are forwarded to the rich text view's global-layout handler.
            richTextView.OnGlobalLayout();
        }
    }
}
