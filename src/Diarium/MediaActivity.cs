/*
 * Full-screen pager that shows the attachments of DetailsActivity.CrossActivityEntry, opening at
 * the "index" extra. The pager adapter is given a copy of the entry's media list. The page-change
 * callback keeps currentMedia, the toolbar menu and the title in step with the visible page, and
 * tells the adapter which page was left and which was entered. Each MediaFragment finds its own
 * item through its "index" argument. The image, video and audio subclasses react to those
 * notifications by resetting zoom, showing or hiding playback controls and pausing. The toolbar
 * menu acts on currentMedia (edit, delete, save to device, attach), and a saved file is written
 * through the launcher registered in OnCreate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.AppBar;
using MeltaRo;

namespace Diarium
{
    [Android.App.Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MediaActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_media);
            toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            (toolbar.Parent as AppBarLayout).SetBackgroundColor(Helper.GetToolbarColor(this));

            // The launcher is registered before the early Finish below, so it exists whenever the
            // activity is created. A cancelled picker returns early. Otherwise the current media's
            // bytes are written to the chosen URI, and a failed write is logged with a "save to
            // device" tag, with no message to the user.
            createFileLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(async (result) =>
            {
                if (result.ResultCode != (int)Android.App.Result.Ok)
                {
                    return;
                }
                
                try
                {
                    await IOUtil.WriteToUrl(currentMedia.Data, result.Data.Data);
                }
                catch (Exception exception)
                {
                    Tools.LogException(exception, new Dictionary<string, string>{ { "id", "save to device" } });
                }
            }));

            // Without a shared entry there is nothing to show, so the activity closes before the
            // pager is built.
            if (DetailsActivity.CrossActivityEntry == null)
            {
                Finish();
                return;
            }

            pager = FindViewById<ViewPager2>(Resource.Id.pager);
            // ToList hands the adapter its own list, while the page callback below reads AllMedia
            // on the entry directly.
            pager.Adapter = new MediaPagerAdapter(this, DetailsActivity.CrossActivityEntry.AllMedia.ToList());
            
            pager.RegisterOnPageChangeCallback(new MyOnPageChangeCallback(position =>
            {
                var adapter = pager.Adapter as MediaPagerAdapter;
                
                // Moving from page 2 to page 3 calls OnNavigatedFrom(2) here and later
                // OnNavigatedTo(3). A callback for the page already recorded skips the From
                // notification. lastVisitedPageIndex starts at 0 before any page is selected.
                if (lastVisitedPageIndex != position)
                {
                    adapter.OnNavigatedFrom(lastVisitedPageIndex);
                }

                lastVisitedPageIndex = position;
                
                // The entry is shared and static, so it is checked again on every page change and
                // the activity closes once it is gone.
                if (DetailsActivity.CrossActivityEntry == null)
                {
                    Finish();
                    return;
                }
                
                currentMedia = DetailsActivity.CrossActivityEntry.AllMedia[position];
                
                // The menu is rebuilt per page: camera roll items get their own menu, other
                // non-social media get the standard menu, and social media get no menu at all.
                toolbar.Menu.Clear();

                if (currentMedia?.Type == MediaType.CameraRoll)
                {
                    toolbar.InflateMenu(Resource.Menu.menu_camera_roll);
                }
                else if(currentMedia?.IsSocialMedia == false)
                {
                    toolbar.InflateMenu(Resource.Menu.menu_media);
                }
                
                // Social media show their type name as the title, and other media show their
                // file's full name.
                toolbar.Title = currentMedia.IsSocialMedia ? currentMedia.Type.ToString() : currentMedia.FullName;

                //Post because of weird behaviour when passing through
                pager.Post(() =>
                {
                    // The index is read when the posted action runs, so if another page change
                    // lands first, the notification goes to the newer page.
                    adapter.OnNavigatedTo(lastVisitedPageIndex);
                });
            }));

            // The page comes from the "index" extra, with 0 as the default. Passing false jumps
            // there without scrolling through the pages in between.
            pager.SetCurrentItem(Intent.GetIntExtra("index", 0), false);
        }

        /// <summary>
        /// Every action works on currentMedia, the item on the visible page. If none is set, the
        /// click simply goes back.
        /// </summary>
        private async void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (currentMedia == null)
            {
                OnBackPressed();
            }
            else if (e.Item.ItemId == Resource.Id.edit)
            {
                EditMediaDialog.NewInstance(currentMedia).ShowAllowStateLoss(SupportFragmentManager, "edit");
            }
            else if (e.Item.ItemId == Resource.Id.delete)
            {
                Helper.ConfirmDelete(Tools.GetString(Resource.String.really_delete_media), () =>
                {
                    // The attachment is removed from the database and the viewer closes, so no
                    // page shows the removed item.
                    DatabaseHelper.RemoveAttachment(currentMedia);
                    Finish();
                });
                
            }
            else if (e.Item.ItemId == Resource.Id.save_to_device)
            {
                // Only the file picker is launched here. The actual write happens in the
                // createFileLauncher callback once a destination is chosen.
                Helper.SaveFile(createFileLauncher, currentMedia.FullName, MeltaRo.Tools.GetMimeType(currentMedia.FileEnding));
            }
            else if (e.Item.ItemId == Resource.Id.select_image)
            {
                // The item is disabled while the attach call is awaited, so repeated taps cannot
                // attach the same file twice before the activity finishes.
                e.Item.SetEnabled(false);

                await Helper.AttachFileAsync(currentMedia.FilePath, DetailsActivity.CrossActivityEntry, this, readGeotag: true);
                
                Finish();
            }
        }

        /// <summary>
        /// Index of the page last reported by the page-change callback. It is used to send
        /// OnNavigatedFrom to the page being left.
        /// </summary>
        private int lastVisitedPageIndex;
        private DiaryMedia currentMedia;
        private ViewPager2 pager;
        private ActivityResultLauncher createFileLauncher;
        private MaterialToolbar toolbar;
        
        /// <summary>
        /// Only the media on the visible page is renamed, with ids compared as strings. Renames for
        /// any other id are ignored, and the title is refreshed to the new full name.
        /// </summary>
        public void RenameMedia(string mediaId, string text)
        {
            if (mediaId != currentMedia.DiaryMediaId.ToString())
                return;
            
            currentMedia.SetName(text);
            toolbar.Title = currentMedia.FullName;
        }
    }

    /// <summary>
    /// Base class for a single pager page. Subclasses call Init at the start of OnCreateView to
    /// resolve their media from the "index" argument, and receive OnNavigatedTo and OnNavigatedFrom
    /// from the activity's page callback.
    /// </summary>
    public abstract class MediaFragment : AndroidX.Fragment.App.Fragment
    {
        public abstract void OnNavigatedTo();
        public abstract void OnNavigatedFrom();
        
        protected DiaryMedia media;
        public void Init()
        {
            // When the shared entry is gone, media stays null and each subclass returns a bare
            // view.
            if (DetailsActivity.CrossActivityEntry == null)
                return;
            
            media = DetailsActivity.CrossActivityEntry.AllMedia[Arguments.GetInt("index")];
        }
    }

    public class ImageMediaFragment : MediaFragment
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            Init();
            var photoView = new GitHub.ChrisBanes.PhotoViewLib.PhotoView(Context);

            if (media == null)
                return photoView;
            
            // Images, drawings and camera-roll items all load through AsBitmapOrGif. Other types
            // show a picture only if they are social media, loaded as a bitmap from ImageUri, and
            // otherwise the PhotoView stays empty.
            switch (media.Type)
            {
                case MediaType.Image:
                case MediaType.Drawing:
                    Helper.AsBitmapOrGif(Bumptech.Glide.Glide.With(this), media)
                        .Into(photoView);
                    break;
                
                case MediaType.CameraRoll:
                    Helper.AsBitmapOrGif(Bumptech.Glide.Glide.With(this), media)
                        .Into(photoView);
                    break;
                
                default:
                    if (media.IsSocialMedia)
                        Bumptech.Glide.Glide.With(this).AsBitmap().Load(media.ImageUri).Into(photoView);
                    break;
            }
            
            return photoView;
        }

        public override void OnNavigatedFrom()
        {
            (View as GitHub.ChrisBanes.PhotoViewLib.PhotoView)?.SetScale(1, true);
        }

        public override void OnNavigatedTo()
        { }
    }

    /// <summary>
    /// Plays a video and implements IMediaPlayerControl by forwarding each call to the VideoView,
    /// so the controller drives that view.
    /// </summary>
    public class VideoMediaFragment : MediaFragment, Android.Widget.MediaController.IMediaPlayerControl
    {
        private MyMediaController mediaController;
        private Android.Widget.VideoView videoView;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater,
            Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            Init();
            
            videoView = new Android.Widget.VideoView(Context);

            if (media == null)
                return videoView;
            
            videoView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent)
            {
                Gravity = Android.Views.GravityFlags.Center
            };

            // Video items are written from their in-memory data to a temp file and played by path.
            // Every other type played here is opened from its FilePath URI.
            if (media.Type == MediaType.Video)
            {
                var file = MeltaRo.Tools.GetTempFile(media.Name, media.FileEnding, media.Data);
                videoView.SetVideoPath(file.AbsolutePath);
            }
            else
            {
                videoView.SetVideoURI(media.FilePath);
            }
            
            // The controller is built with auto-hide on, so it disappears after use like the
            // standard one.
            mediaController = new MyMediaController(Context, true);
            mediaController.SetMediaPlayer(this);
            mediaController.SetAnchorView(videoView);
            videoView.SetMediaController(mediaController);

            // The unhandled-key handler is attached only on API 28 and above, and OnDestroyView
            // detaches it under the same condition.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
                mediaController.UnhandledKeyEvent += MediaController_UnhandledKeyEvent;

            return videoView;
        }

        private void MediaController_UnhandledKeyEvent(object sender, Android.Views.View.UnhandledKeyEventEventArgs e)
        {
            // Only the key-up of Back is acted on: it closes the whole viewer and marks the event
            // handled.
            if (e.Event.KeyCode == Android.Views.Keycode.Back && e.Event.Action == Android.Views.KeyEventActions.Up)
            {
                (Context as MediaActivity)?.Finish();
                e.Handled = true;
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            
            if (mediaController != null && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
                mediaController.UnhandledKeyEvent -= MediaController_UnhandledKeyEvent;
        }

        public override void OnNavigatedTo()
        {
            mediaController?.Show();
        }

        public override void OnNavigatedFrom()
        {
            mediaController?.RealHide();
            
            videoView?.Pause();
        }

        /// <summary>
        /// The audio session id and buffer percentage are fixed at 0, and pausing and seeking both
        /// ways are always allowed.
        /// </summary>
        public int AudioSessionId => 0;
        public int BufferPercentage => 0;
        public int CurrentPosition => videoView.CurrentPosition;

        public int Duration => videoView.Duration;

        public bool IsPlaying => videoView.IsPlaying;

        public bool CanPause() => true;
        public bool CanSeekBackward() => true;
        public bool CanSeekForward() => true;

        public void Pause() => videoView.Pause();
        public void SeekTo(int pos) => videoView.SeekTo(pos);
        public void Start() => videoView.Start();
    }

    /// <summary>
    /// Shows an icon for a non-playable file, or for audio, plays the item through a MediaPlayer
    /// driven by a controller that stays on screen.
    /// </summary>
    public class FileAudioMediaFragment : MediaFragment, Android.Widget.MediaController.IMediaPlayerControl
    {
        private Android.Media.MediaPlayer mediaPlayer;
        private MyMediaController mediaController;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater,
            Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            Init();
            
            var view = inflater.Inflate(Resource.Layout.fragment_fileaudio, container, false);

            if (media == null)
                return view;
            
            // Audio gets the music icon and every other type the image icon. Only audio gets a
            // player and controller.
            var imgId = media.Type == MediaType.Audio ? Resource.Drawable.music_120 : Resource.Drawable.image_120;
            view.FindViewById<Android.Widget.ImageView>(Resource.Id.imageView).SetImageResource(imgId);

            if (media.Type == MediaType.Audio)
            {
                // Auto-hide is off, so the controls stay visible until RealHide is called when the
                // page is left.
                mediaController = new MyMediaController(Context, false);

                mediaPlayer = new Android.Media.MediaPlayer();
                // The audio bytes are copied to a temp file. Prepare then runs in a continuation
                // after the data source has been set.
                var file = MeltaRo.Tools.GetTempFile(media.Name, media.FileEnding, media.Data);
                mediaPlayer.SetAudioAttributes(new Android.Media.AudioAttributes.Builder().Build());
                mediaPlayer.SetDataSourceAsync(file.Path)
                    .ContinueWith(x => mediaPlayer.Prepare());
            
                mediaController.SetMediaPlayer(this);
                mediaController.SetAnchorView(view);
            }
            
            return view;
        }

        public int AudioSessionId => 0;
        public int BufferPercentage => 0;
        /// <summary>
        /// These null-conditional fallbacks make the controller read 0 or false when there is no
        /// player, such as before setup or after OnDestroyView releases it.
        /// </summary>
        public int CurrentPosition => mediaPlayer?.CurrentPosition ?? 0;
        public int Duration => mediaPlayer?.Duration ?? 0;
        public bool IsPlaying => mediaPlayer?.IsPlaying ?? false;

        public bool CanPause() => true;
        public bool CanSeekBackward() => true;
        public bool CanSeekForward() => true;

        public void Pause() => mediaPlayer.Pause();
        public void SeekTo(int pos) => mediaPlayer.SeekTo(pos);
        public void Start() => mediaPlayer.Start();

        public override void OnNavigatedTo()
        {
            mediaController?.Show();
        }

        public override void OnNavigatedFrom()
        {
            mediaController?.RealHide();
            mediaPlayer?.Pause();
        }

        public override void OnDestroyView()
        {
            // The player is stopped and released, then nulled so the properties above fall back
            // instead of touching a released player.
            base.OnDestroyView();
            
            mediaPlayer?.Stop();
            mediaPlayer?.Release();
            mediaPlayer = null;
        }
    }

    /// <summary>
    /// A MediaController whose automatic hiding can be switched off, and whose Back key closes the
    /// hosting MediaActivity.
    /// </summary>
    public class MyMediaController :  Android.Widget.MediaController
    {
        private bool canHide;
        public MyMediaController(Context c, bool canAutohide) : base(c)
        {
            canHide = canAutohide;
        }

        /// <summary>
        /// Hides even when auto-hide is off, since the overridden Hide would ignore the request.
        /// The fragments call this when their page is left.
        /// </summary>
        public void RealHide()
        {
            base.Hide();
        }
        
        public override void Hide()
        {
            // With canHide false, every ordinary hide request is dropped, including the
            // controller's own timeout.
            if (canHide)
            {
                base.Hide();
            }
        }
        
        public override bool DispatchKeyEvent(Android.Views.KeyEvent e)
        {
            // Back finishes the MediaActivity, but the event is still passed to the base
            // controller afterwards.
            if (e.KeyCode == Android.Views.Keycode.Back)
            {
                (Context as MediaActivity)?.Finish();
            }

            return base.DispatchKeyEvent(e);
        }
    }
}
