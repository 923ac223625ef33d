/*
 * Static helpers shared across the app's screens: startup and nag prompts driven by persisted
 * Settings counters, attaching picked files to a DiaryEntry, background lookups that add
 * camera-roll media and calendar events to an entry, notification channel setup, bitmap shaping,
 * and HTML cleanup and conversion for entry text. An attachment flows AttachFilesAsync →
 * AttachFileAsync, then either CompressAndSaveImage (downscale, rotate, JPEG) or ReadPickedFile
 * plus TranscodeMedia, and finally a size check before DatabaseHelper.AddMedia. The progress
 * dialog is opened in AttachFileAsync and closed by TranscodeMedia, so the two must stay paired.
 * Settings.StartupCount is shared state: CheckDefaultEntry sets it to 1 on a fresh install,
 * CheckWhatsNew increments it, and CheckNags and ShowBackupPromptIfNeeded read it.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using AndroidX.Activity.Result;
using AndroidX.ExifInterface.Media;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using HtmlAgilityPack;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Bitmap;
using Java.IO;
using Java.Lang;
using Java.Util;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Google.Android.Play.Core.Review;
using Exception = System.Exception;

namespace Diarium
{
    public static class Helper
    {
        /// <summary>
        /// Resolved once, when the class is first used, from the application context;
        /// EnsureNotificationChannel reads and creates channels through it.
        /// </summary>
        public static NotificationManager NotificationManager = (NotificationManager) Application.Context.GetSystemService(Context.NotificationService);

        public static Android.Graphics.Color ColorOnPrimary;

        /// <summary>
        /// Entries must stay lowercase with the leading dot, because MediaTypeFromExtension
        /// lowercases its input and then does an exact list lookup.
        /// </summary>
        public static List<string> AudioExtensions = new List<string>
        {
            ".mp3",
            ".m4a",
            ".aac",
            ".wma",
            ".wav"
        };

        /// <summary>
        /// ".gif" is listed so GIFs count as images, but AttachFileAsync checks GIFFILEENDING and
        /// keeps GIFs out of the JPEG recompression path.
        /// </summary>
        public static List<string> ImageExtensions = new List<string>
        {
            ".jpg",
            ".jpeg",
            ".png",
            ".heic",
            ".webp",
            ".gif"
        };

        /// <summary>
        /// Checked only after the image and audio lists, so an extension listed in several lists
        /// resolves to the earlier type.
        /// </summary>
        public static List<string> VideoExtensions = new List<string>
        {
            ".wmv",
            ".mp4",
            ".mov",
            ".avi"
        };

        public static List<int> FontSizes = new List<int>
        {
            10,
            11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            19,
            20,
            22,
            24,
            26,
            28,
            30
        };

        public static List<string> AppleFonts = new List<string>
        {
            "Arial",
            "Avenir Next",
            "Baskerville",
            "Charter",
            "Cochin",
            "Courier",
            "Courier New",
            "Georgia",
            "Gill Sans",
            "Helvetica Neue",
            "Menlo",
            "Optima",
            "Palatino",
            "Times New Roman",
            "Trebuchet MS",
            "Verdana"
        };

        public static float VideoLongestEdge = 1280;
        public static uint VideoFrameRate = 20;

        /// <summary>
        /// Android only applies a channel's settings when the channel is first created, and
        /// EnsureNotificationChannel creates a channel only if its ID is missing. Changing an ID
        /// therefore adds a new channel beside the old one.
        /// </summary>
        public const string REMINDER_NOTIFICATION_CHANNEL_ID = "my_notification_channel";
        public const string ONTHISDAY_NOTIFICATION_CHANNEL_ID = "onthisday_notification_channel";
        public const string SYNC_NOTIFICATION_CHANNEL_ID = "sync_notification_channel";

        /// <summary>
        /// CheckWhatsNew shows the changelog once when the stored LastStartupPromptId is lower than
        /// this value. Raising the number makes the dialog appear once more on every install.
        /// </summary>
        public const int StartupPromptId = 79;

        /// <summary>
        /// Compared against lowercased extensions, in AttachFileAsync and AsBitmapOrGif.
        /// </summary>
        public const string GIFFILEENDING = ".gif";
        /// <summary>
        /// Custom format with literal separators: minutes, seconds and hundredths, e.g. "01:05.37".
        /// </summary>
        public const string AUDIORECORDFORMAT = "mm':'ss'.'ff";
        public const string CREDENTIALSEPARATOR = "   |   ";

        /// <summary>
        /// Applied in AttachFileAsync after compression or transcoding. The toast there writes "30
        /// MB" as separate text, so that text has to change together with this value.
        /// </summary>
        public const long MaxAttachmentSize = 30_000_000L;
        /// <summary>
        /// Read limit passed to ReadPickedFile for non-image files before transcoding. The
        /// InsufficientMemoryException toast spells this limit out as "300 MB".
        /// </summary>
        public const long MaxAttachmentSizePreImport = 300_000_000L;
        /// <summary>
        /// Set on the first CheckNags call and never cleared, so CheckNags acts at most once per
        /// process.
        /// </summary>
        private static bool nagShown;


        /// <summary>
        /// Increments StartupCount on every call and then takes exactly one branch: onboarding when
        /// the count reaches 2, the changelog when StartupPromptId is new, and otherwise the backup
        /// check. On a fresh install CheckDefaultEntry first sets the count to 1, so this call
        /// raises it to 2 and shows onboarding. That branch leaves LastStartupPromptId alone, so
        /// the changelog appears on the next start, at count 3.
        /// </summary>
        public static void CheckWhatsNew (FragmentActivity activity)
        {
            Settings.StartupCount++;

            if (Settings.StartupCount == 2)
            {
                Tools.ShowAllowStateLoss(new OnboardingDialog(), activity.SupportFragmentManager, "onboarding");
            }
            else if (Settings.LastStartupPromptId < StartupPromptId)
            {
                // Stored before the dialog is built, so the changelog shows once even if the
                // dialog never finishes showing.
                Settings.LastStartupPromptId = StartupPromptId;

                string message = "• Added option to see time of entry in timeline view & entry detail view" + "\r\n" + "• Changed placeholders for heading & text field" + "\r\n" + "• Improved insertion logic for templates" + "\r\n" + "• The tag sorting will now be saved, even across app sessions" + "\r\n" + "• \"Add tags\" dialog now also shows tags that have already been added to the entry" + "\r\n" + "• Added new font: Comic Neue" + "\r\n" + "• Various small fixes & improvements" + "\r\n" + "\r\n" + "Happy journaling!";

                // Not cancelable, so back or an outside tap cannot dismiss it. The null click
                // handler leaves the button with the default dialog behaviour of closing.
                new MaterialAlertDialogBuilder(activity)
                    .SetTitle("What's new in version " + AppInfo.VersionString + "?")
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton("Cool!", (EventHandler<DialogClickEventArgs>)null)
                    .Show();
            }
            else
            {
                // Only starts that show neither onboarding nor the changelog can reach the backup
                // prompt.
                ShowBackupPromptIfNeeded();
            }
        }

        /// <summary>
        /// Opens the system create-document picker with a suggested name; the chosen URI comes back
        /// through the launcher's registered callback. LastPickerTime is stamped before the launch,
        /// even when the launch fails.
        /// </summary>
        public static void SaveFile (ActivityResultLauncher launcher, string fileName, string mimeType)
        {
            App.LastPickerTime = DateTime.Now;

            try
            {
                var intent = new Intent(Intent.ActionCreateDocument);
                intent.SetType(mimeType);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.PutExtra(Intent.ExtraTitle, fileName);

                launcher.Launch(intent);
            }
            catch (ActivityNotFoundException)
            {
                // Thrown when no installed app handles ACTION_CREATE_DOCUMENT.
                Tools.ShowToast("No app found to save file.");
            }
        }

        /// <summary>
        /// Asks each enabled provider for its last fix, drops providers with none and keeps the
        /// lowest Accuracy value (a radius in metres, so lower is better). Example: GPS at 8 m and
        /// network at 40 m returns the GPS position. Returns null when no provider has a fix.
        /// </summary>
        public static LatLng GetLastKnownLocation (LocationManager locMgr)
        {
            return locMgr
                .GetProviders(true)
                .Select(x => locMgr.GetLastKnownLocation(x))
                .Where(x => x != null)
                .OrderBy(x => x.Accuracy)
                .Select(x => new LatLng(x.Latitude, x.Longitude))
                .FirstOrDefault();
        }

        /// <summary>
        /// Awaits each file in turn, so attachments are added in list order. Failures are caught
        /// inside AttachFileAsync, so one bad file does not stop the others.
        /// </summary>
        public static async Task AttachFilesAsync (List<Android.Net.Uri> uris, DiaryEntry entry, FragmentActivity activity, bool readGeotag, string errId = null)
        {
            foreach (var uri in uris)
                await AttachFileAsync(uri, entry, activity, readGeotag, errId);
        }

        /// <summary>
        /// Null URIs are ignored. Security, IO and ObjectDisposed exceptions skip the file
        /// silently; other exceptions are logged with the caller's errId. A file that reads but is
        /// larger than MaxAttachmentSize gets a toast and is not stored.
        /// </summary>
        public static async Task AttachFileAsync (Android.Net.Uri uri, DiaryEntry entry, FragmentActivity activity, bool readGeotag, string errId = null)
        {
            if (uri == null)
                return;

            string fileName = null;

            try
            {
                fileName = IOUtil.GetFileName(uri, out string extension);

                var mediaType = MediaTypeFromExtension(extension);

                byte[] bytes;

                // The extension is lowercased here, so ".GIF" also counts as a GIF. GIFs go
                // through the byte path because JPEG re-encoding would lose the animation.
                if (mediaType == MediaType.Image && extension.ToLower() != GIFFILEENDING)
                {
                    bytes = await CompressAndSaveImage(uri, entry, readGeotag);

                    // CompressAndSaveImage always produces JPEG bytes, so .png, .heic or .webp
                    // sources are stored as .jpg.
                    extension = ".jpg";
                }
                else
                {
                    // The progress dialog is opened before the read because reading and
                    // transcoding can take long. TranscodeMedia dismisses it in its finally block,
                    // and a failed read dismisses it here.
                    if (mediaType == MediaType.Video || mediaType == MediaType.Audio)
                    {
                        int msgRes = mediaType == MediaType.Video ? Resource.String.TranscodingVideo : Resource.String.TranscodingAudio;
                        MyProgressDialog.Show(activity.SupportFragmentManager, msgRes, Tools.GetString(Resource.String.Loading));
                    }

                    try
                    {
                        // Every non-image file and GIF is read in full, up to the pre-import
                        // limit, before any size decision.
                        bytes = await IOUtil.ReadPickedFile(uri, MaxAttachmentSizePreImport);
                    }
                    catch when (mediaType == MediaType.Video || mediaType == MediaType.Audio)
                    {
                        MyProgressDialog.Instance?.DismissAllowingStateLoss();
                        throw;
                    }

                    if (mediaType == MediaType.Video || mediaType == MediaType.Audio)
                    {
                        // Returns null on failure, after TranscodeMedia has already shown its own
                        // error dialog.
                        var transcoded = await TranscodeMedia(bytes, fileName, extension, mediaType);

                        // The transcoded result is only used when it exists and is smaller than
                        // the original; only then does the extension become its format's.
                        if (transcoded != null && transcoded.Length < bytes.Length)
                        {
                            bytes = transcoded;
                            extension = mediaType == MediaType.Video ? ".mp4" : ".m4a";
                        }
                    }
                }

                // In case we transcoded above the number may be different now
                if (bytes.Length > MaxAttachmentSize)
                {
                    // The file name and the written-out "30 MB" fill the localized format string.
                    Tools.ShowToast(string.Format(Tools.GetString(Resource.String.AttachmentSkippedFileSize), fileName, 30L.ToString() + " MB"), ToastLength.Long);
                }
                else
                {
                    DatabaseHelper.AddMedia(entry, bytes, fileName, extension);
                }
            }
            catch (InsufficientMemoryException)
            {
                Tools.LogEvent("caught InsufficientMemoryException");

                // Uses the same message as the size skip, but with the 300 MB pre-import figure.
                Tools.ShowToast(string.Format(Tools.GetString(Resource.String.AttachmentSkippedFileSize), fileName, 300L.ToString() + " MB"), ToastLength.Long);
            }
            catch (Java.Lang.SecurityException)
            {
            }
            catch (Java.IO.IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                // errId lets callers tell apart where a failing attachment came from in the logs.
                Tools.LogException(e, new Dictionary<string, string> { { "errId", errId } });
            }
        }

        /// <summary>
        /// Opens the image (through its unredacted original where possible, so location EXIF
        /// survives), reads only its bounds and computes a target size whose longest edge is at
        /// most PhotoLongestEdge. It then decodes with a power-of-two sample size, scales to the
        /// exact target, rotates by EXIF and encodes to JPEG, and may finally apply the photo's
        /// geotag to the entry. Exceptions other than those around the original URI propagate to
        /// AttachFileAsync.
        /// </summary>
        private static async Task<byte[]> CompressAndSaveImage (Android.Net.Uri uri, DiaryEntry entry, bool readGeotag)
        {
            AssetFileDescriptor assetFileDescriptor = null;

            // Since Android 10 MediaStore removes location metadata unless SetRequireOriginal is
            // used with ACCESS_MEDIA_LOCATION. This is only tried for MediaStore URIs, and only
            // while the entry still has no location, because that is the only case that uses the
            // geotag.
            if (!entry.HasLocation && uri.Host == "media" && Build.VERSION.SdkInt >= BuildVersionCodes.Q && Tools.HasPermission(Android.Manifest.Permission.AccessMediaLocation))
            {
                try
                {
                    assetFileDescriptor = Application.Context.ContentResolver.OpenAssetFileDescriptor(MediaStore.SetRequireOriginal(uri), "r");
                }
                catch (Java.Lang.UnsupportedOperationException)
                {
                }
                catch (Java.Lang.IllegalStateException)
                {
                }
                catch (Java.Lang.SecurityException)
                {
                }
                catch (Java.IO.IOException)
                {
                }
                catch (Exception e)
                {
                    Tools.LogException(e, new Dictionary<string, string> { { "uri", uri.ToString() } });
                }
            }

            // Failures of this open are not caught here and reach AttachFileAsync's handlers.
            if (assetFileDescriptor == null)
                assetFileDescriptor = Application.Context.ContentResolver.OpenAssetFileDescriptor(uri, "r");

            var fileDescriptor = assetFileDescriptor.FileDescriptor;

            // With InJustDecodeBounds set, the decode only fills OutWidth and OutHeight and
            // allocates no pixels.
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };

            await BitmapFactory.DecodeFileDescriptorAsync(fileDescriptor, null, options);

            // The ratio is clamped to at least 1, so images never grow. Example: 4000×3000 with a
            // 2000 px limit gives ratio 2 and a 2000×1500 target; a 1200×900 photo keeps ratio 1.
            float ratio = System.Math.Max(System.Math.Max(options.OutHeight, options.OutWidth) / PhotoLongestEdge, 1);

            int newWidth = (int)System.Math.Round(options.OutWidth / ratio);
            int newHeight = (int)System.Math.Round(options.OutHeight / ratio);

            int sampleSize = 1;

            // Doubles the sample size while half the source, divided by it, still exceeds the
            // target on both axes, so the decoded bitmap is never smaller than the target.
            // Example: 8000×6000 to 2000×1500 gives halves 4000 and 3000. Size 1 passes the test,
            // and size 2 gives 2000, which is not above 2000, so decoding happens at 4000×3000.
            if (options.OutHeight > newHeight || options.OutWidth > newWidth)
            {
                int halfHeight = (int)(options.OutHeight / 2f);
                int halfWidth = (int)(options.OutWidth / 2f);

                while (halfHeight / sampleSize > newHeight && halfWidth / sampleSize > newWidth)
                    sampleSize *= 2;
            }

            options.InSampleSize = sampleSize;
            options.InJustDecodeBounds = false;

            Bitmap image = await BitmapFactory.DecodeFileDescriptorAsync(fileDescriptor, null, options);

            // Sample sizes are powers of two, so this step brings the decoded bitmap to the exact
            // target dimensions.
            image = Bitmap.CreateScaledBitmap(image, newWidth, newHeight, true);

            // EXIF is read from the same descriptor. The orientation is applied after scaling,
            // because the bounds above refer to the unrotated stored pixels.
            AndroidX.ExifInterface.Media.ExifInterface exif = new AndroidX.ExifInterface.Media.ExifInterface(fileDescriptor);

            int orientation = exif.GetAttributeInt(AndroidX.ExifInterface.Media.ExifInterface.TagOrientation, AndroidX.ExifInterface.Media.ExifInterface.OrientationNormal);
            // Only a rotation by the reported degrees is applied through the matrix.
            if (TransformationUtils.IsExifOrientationRequired(orientation))
            {
                Matrix matrix = new Matrix();

                matrix.SetRotate(TransformationUtils.GetExifOrientationDegrees(orientation));

                image = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
            }

            using var stream = new MemoryStream();

            // Quality comes from ImageCompression scaled by 110 and truncated: 0.75 gives 82 and
            // 0.6 gives 66.
            await image.CompressAsync(Bitmap.CompressFormat.Jpeg, (int)(ImageCompression * 110f), stream);

            // The bytes are taken before the geotag step, which may wait on a dialog.
            byte[] ret = stream.ToArray();

            // A geotag is looked at only when the caller asks for it, the setting is not No and
            // the entry has no location yet.
            if (readGeotag && Settings.AddFoundGeotag != AddFoundGeotag.No && !entry.HasLocation)
            {
                // GetLatLong returns null when the photo has no GPS tags; otherwise index 0 is the
                // latitude and index 1 the longitude.
                var ll = exif.GetLatLong();
                if (ll != null)
                {
                    var latLng = new LatLng(ll[0], ll[1]);

                    // Yes sets the location directly; any other value besides No asks the user
                    // through AddGeotagDialog first.
                    if (Settings.AddFoundGeotag == AddFoundGeotag.Yes)
                        entry.Location = latLng;
                    else
                        await AddGeotagDialog.ShowAsync(entry, latLng);
                }
            }

            assetFileDescriptor.Close();
            assetFileDescriptor.Dispose();

            return ret;
        }

        /// <summary>
        /// The Low setting gets the lower bitrate; every other setting gets the higher one.
        /// </summary>
        public static int VideoAttachmentBitrate => Settings.AttachmentCompression != AttachmentCompression.Low ? 1_500_000 : 750_000;
        /// <summary>
        /// The Low setting gets 64 kbps audio; every other setting gets 96 kbps.
        /// </summary>
        public static int AudioAttachmentBitrate => Settings.AttachmentCompression != AttachmentCompression.Low ? 96_000 : 64_000;
        /// <summary>
        /// The Low setting records mono; every other setting records stereo.
        /// </summary>
        public static int AudioAttachmentChannelCount => Settings.AttachmentCompression != AttachmentCompression.Low ? 2 : 1;

        /// <summary>
        /// Low limits photos to 1600 px on the longest edge; every other setting allows 2000 px.
        /// </summary>
        public static float PhotoLongestEdge => Settings.AttachmentCompression == AttachmentCompression.Low ? 1600 : 2000;
        /// <summary>
        /// Fraction that CompressAndSaveImage multiplies by 110 to get the JPEG quality. These
        /// properties read Settings on every access, so a changed setting applies to the next
        /// attachment.
        /// </summary>
        public static double ImageCompression => Settings.AttachmentCompression != AttachmentCompression.Low ? 0.75 : 0.6;


        /// <summary>
        /// Runs on the thread pool and returns at once, so callers do not wait for the delete.
        /// Exceptions inside the task are not seen by the caller. The Java file wrapper is disposed
        /// after the delete.
        /// </summary>
        public static void TryDeleteFile (Java.IO.File file)
        {
            Task.Run(() =>
            {
                if (System.IO.File.Exists(file.AbsolutePath))
                    System.IO.File.Delete(file.AbsolutePath);

                file.Dispose();
            });
        }

        /// <summary>
        /// Shows the allow-background-tasks dialog at most once per six hours, measured from
        /// LastBackgroundTaskExecution. Writing that timestamp here also holds back the next
        /// warning for six hours.
        /// </summary>
        public static void CheckBlockedBackgroundTask (Activity activity)
        {
            if (!Settings.ShowBlockedBackgroundTaskWarning)
                return;

            if (DateTimeOffset.Now - Settings.LastBackgroundTaskExecution < TimeSpan.FromHours(6))
                return;

            Settings.LastBackgroundTaskExecution = DateTimeOffset.Now;

            new MaterialAlertDialogBuilder(activity)
                .SetTitle(Resource.String.AllowBackgroundTasksTitle)
                .SetMessage(Resource.String.AllowBackgroundTasksBody)
                .SetPositiveButton(Resource.String.Open, (s, e) => Tools.LaunchBatteryOptimizationIntent(activity))
                .SetNegativeButton(Resource.String.Cancel)
                .SetNeutralButton(Resource.String.DoNotRemindAgain, (s, e) => Settings.ShowBlockedBackgroundTaskWarning = false)
                .Show();
        }


        /// <summary>
        /// Notification channels exist only from Android 8 (API 26) on, so older versions return at
        /// once. Each channel is created only when it is missing, so calling this on every start is
        /// harmless. Settings given here, such as the silent sync channel, reach only installs
        /// where the channel does not exist yet.
        /// </summary>
        public static void EnsureNotificationChannel ()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            if (NotificationManager.GetNotificationChannel(REMINDER_NOTIFICATION_CHANNEL_ID) == null)
            {
                var channel = new NotificationChannel(REMINDER_NOTIFICATION_CHANNEL_ID, Tools.GetString(Resource.String.Reminders), NotificationImportance.Default);

                NotificationManager.CreateNotificationChannel(channel);
            }

            if (NotificationManager.GetNotificationChannel(SYNC_NOTIFICATION_CHANNEL_ID) == null)
            {
                var channel = new NotificationChannel(SYNC_NOTIFICATION_CHANNEL_ID, Tools.GetString(Resource.String.NotificationChannelSync), NotificationImportance.Default);

                // Passing null sound and attributes makes the sync channel silent.
                channel.SetSound(null, null);

                NotificationManager.CreateNotificationChannel(channel);
            }

            if (NotificationManager.GetNotificationChannel(ONTHISDAY_NOTIFICATION_CHANNEL_ID) == null)
            {
                var channel = new NotificationChannel(ONTHISDAY_NOTIFICATION_CHANNEL_ID, Tools.GetString(Resource.String.OnThisDay), NotificationImportance.Default);

                NotificationManager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// The exception is logged even when no activity is running, in which case no dialog
        /// appears. The Send button writes a mail with the app version, device model, Android
        /// release, the action label and the exception's text.
        /// </summary>
        public static void ShowErrorDialog (Exception e, string action)
        {
            Tools.LogException(e, new Dictionary<string, string> { { "action", action } });

            var activity = Tools.RunningActivity;
            if (activity == null)
                return;

            new MaterialAlertDialogBuilder(activity)
                .SetTitle(Resource.String.Error)
                .SetMessage(Resource.String.ErrorHappened)
                .SetNegativeButton(Resource.String.No)
                .SetPositiveButton(Resource.String.ErrorSend, (s, ev) =>
                {
                    Tools.SendMail("Error Diarium (Android - v" + AppInfo.VersionString + ")",
                        "\n\nDevice: " + Build.Model
                        + ", Android version: " + Build.VERSION.Release
                        + ", Action: " + action + '\n' + e);
                })
                .Show();
        }

        /// <summary>
        /// Every type other than Video goes to the audio transcoder. Progress callbacks rewrite the
        /// dialog text as a percentage. On any exception the error is logged, a dialog shows if an
        /// activity is running, and null is returned. The finally block closes the progress dialog
        /// that AttachFileAsync opened, on success as well as failure.
        /// </summary>
        public static async Task<byte[]> TranscodeMedia (byte[] bytes, string filename, string fileExt, MediaType mediaType)
        {
            try
            {
                MyProgressDialog.SetMessage("0 %");

                if (mediaType == MediaType.Video)
                {
                    using var transcoder = new VideoTranscoder();
                    return await transcoder.ConvertAsync(bytes, filename, fileExt, (f) => MyProgressDialog.SetMessage(f + " %"));
                }

                using var audioTranscoder = new AudioTranscoder();
                return await audioTranscoder.TranscodeAudio(bytes, filename, fileExt, (f) => MyProgressDialog.SetMessage(f + " %"));
            }
            catch (Exception e)
            {
                Tools.LogException(e);

                var activity = Tools.RunningActivity;
                if (activity == null)
                    return null;

                new MaterialAlertDialogBuilder(activity)
                    .SetTitle(Resource.String.Error)
                    .SetMessage(Tools.GetString(mediaType == MediaType.Video ? Resource.String.TranscodingError : Resource.String.AudioTranscodingError) + ": " + e.Message)
                    .SetPositiveButton(Resource.String.Ok)
                    .Show();
            }
            finally
            {
                MyProgressDialog.Instance?.DismissAllowingStateLoss();
            }

            // Reached only after the catch block, when transcoding failed.
            return null;
        }


        /// <summary>
        /// Builds a broadcast addressed to one external package, carrying the entry date as
        /// yyyyMMdd. IncludeStoppedPackages lets the broadcast reach that package even when it is
        /// in the stopped state.
        /// </summary>
        public static Intent GetWorkingHoursBroadcast (DateTime date)
        {
            return new Intent()
                .SetPackage("zenvafen.workinghours")
                .AddFlags(ActivityFlags.IncludeStoppedPackages)
                .PutExtra("Date", date.ToNotificationId())
                .SetAction("zenvafen.workinghours.REQUEST_WORKINGHOURS");
        }

        /// <summary>
        /// Compares only year and month, so the day, time and DateTimeKind do not matter.
        /// </summary>
        public static bool IsSameMonth (this DateTime date1, DateTime date2)
        {
            return date1.Year == date2.Year && date1.Month == date2.Month;
        }

        /// <summary>
        /// A GIF is chosen by extension, and a null FileEnding falls back to a bitmap. Images and
        /// drawings load from their in-memory Data; every other type loads from FilePath, such as
        /// camera-roll content URIs.
        /// </summary>
        public static RequestBuilder AsBitmapOrGif (this RequestManager mgr, DiaryMedia media)
        {
            RequestBuilder rb = media.FileEnding?.ToLower() == GIFFILEENDING ? mgr.AsGif() : mgr.AsBitmap();

            switch (media.Type)
            {
                case MediaType.Image:
                case MediaType.Drawing:
                    return rb.Load(media.Data);

                default:
                    return rb.Load(media.FilePath);
            }

        }

        public static bool IsDarkTheme { get; set; }

        /// <summary>
        /// Theme 0 forces light, 1 forces dark, and any other value follows the system setting.
        /// </summary>
        public static void UpdateTheme ()
        {
            switch (Settings.Theme)
            {
                case 0:
                    AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
                    break;
                case 1:
                    AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightYes;
                    break;
                default:
                    AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightFollowSystem;
                    break;
            }
        }


        /// <summary>
        /// Returns null when no geocoder is present or on any exception. It asks for one address
        /// and takes the most specific field that is not null: locality, then sub-admin area, admin
        /// area and finally country. Example: with no locality, the sub-admin area is returned.
        /// </summary>
        public static async Task<string> GetLocationName (double lat, double lon)
        {
            try
            {
                if (!Geocoder.IsPresent)
                    return null;

                var addresses = await new Geocoder(Application.Context).GetFromLocationAsync(lat, lon, 1);
                var address = addresses?.FirstOrDefault();

                return address?.Locality ?? address?.SubAdminArea ?? address?.AdminArea ?? address?.CountryName;
            }
            catch { }

            return null;
        }


        /// <summary>
        /// Builds a back stack with MainActivity at the bottom and the requested screen above it.
        /// When a login is required, LoginActivity is added on top, so it shows first and back or
        /// finish returns to the requested screen.
        /// </summary>
        public static void LaunchActivityIntent (Context ctx, Intent intent)
        {
            var stack = TaskStackBuilder.Create(ctx)
                .AddNextIntent(new Intent(ctx, typeof(MainActivity)))
                .AddNextIntent(intent);

            if (ctx is Activity activity && MainApplication.ShowLogin(activity))
                stack.AddNextIntent(new Intent(ctx, typeof(LoginActivity)));

            stack.StartActivities();
        }


        /// <summary>
        /// An IllegalArgumentException turns the working-hours feature off in Settings; every other
        /// failure is ignored.
        /// </summary>
        public static void GetWorkingHours (DiaryEntry entry)
        {
            try
            {
                Application.Context.SendBroadcast(GetWorkingHoursBroadcast(entry.DiaryEntryId));
            }
            catch (IllegalArgumentException)
            {
                Settings.ShowWorkingHours = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Without read-storage permission, the camera-roll integration is switched off in Settings
        /// and nothing is queried. Otherwise a background task queries images, then videos, taken
        /// on the entry's day and adds them all to AllMedia in a single call on the UI thread.
        /// </summary>
        public static void GetCameraRoll (DiaryEntry entry)
        {
            if (!Tools.HasPermission(Android.Manifest.Permission.ReadExternalStorage))
            {
                Settings.IntegrateCameraRoll = false;
                return;
            }

            Task.Run(() =>
            {
                DateTime start = entry.DiaryEntryId.Date;
                // The local midnight is converted to UTC and measured from the Unix epoch, because
                // MediaStore's datetaken column holds epoch milliseconds.
                var sinceEpoch = start.ToUniversalTime() - Tools.UnixEpoch;

                string selection = "datetaken >= ? AND datetaken <= ?";
                // The window runs from that midnight to exactly 24 hours later, with both ends
                // inclusive.
                string[] selectionArgs = { sinceEpoch.TotalMilliseconds.ToString(), (sinceEpoch.TotalMilliseconds + (24 * 3600 * 1000)).ToString() };

                List<DiaryMedia> newMedia = new List<DiaryMedia>();

                foreach (var uri in new[] { MediaStore.Images.Media.ExternalContentUri, MediaStore.Video.Media.ExternalContentUri })
                {
                    // Only the row ID and display name are projected; the ID is appended to the
                    // collection URI to build each item's content URI.
                    var cursor = Application.Context.ContentResolver.Query(uri, new string[] { "_id", MediaStore.MediaColumns.DisplayName }, selection, selectionArgs, null);

                    if (cursor != null)
                    {
                        int idColumn = cursor.GetColumnIndexOrThrow("_id");
                        int nameColumn = cursor.GetColumnIndexOrThrow(MediaStore.MediaColumns.DisplayName);

                        while (cursor.MoveToNext())
                        {
                            // IsVideo follows the collection being queried, and the content URI is
                            // stored as the item's FilePath for later loading.
                            newMedia.Add(new DiaryMedia
                            {
                                Type = MediaType.CameraRoll,
                                Name = Tools.GetFileName(cursor.GetString(nameColumn), out string fileEnding),
                                FileEnding = fileEnding,
                                FilePath = Android.Net.Uri.WithAppendedPath(uri, cursor.GetString(idColumn)),
                                IsVideo = uri == MediaStore.Video.Media.ExternalContentUri,
                            });
                        }

                        cursor.Close();
                    }
                }

                if (newMedia.Count > 0)
                    Tools.RunOnUiThread(() => entry.AllMedia.AddRange(newMedia));
            });
        }

        /// <summary>
        /// Same pattern as GetCameraRoll: a missing permission turns the setting off, otherwise the
        /// events are read off the UI thread and added on it.
        /// </summary>
        public static void GetCalendarAppointments (DiaryEntry entry)
        {
            if (!Tools.HasPermission(Android.Manifest.Permission.ReadCalendar))
            {
                Settings.IntegrateSystemCalendar = false;
                return;
            }

            Task.Run(() =>
            {
                var events = CalendarHelper.GetCalendarEvents(entry);

                if (events.Count > 0)
                    Tools.RunOnUiThread(() => entry.AllEvents.AddRange(events));
            });
        }


        /// <summary>
        /// Center-crops to a square of the shorter side and rounds its corners, returning a new
        /// bitmap and leaving the input as it is. Example: 400×300 takes the 300×300 square
        /// starting at x=50. The black rounded rectangle is drawn first, and SrcIn then keeps the
        /// photo's pixels only where that shape was painted.
        /// </summary>
        public static Bitmap WithCornerRadius (this Bitmap bitmap, float radiusPx)
        {
            int size = System.Math.Min(bitmap.Width, bitmap.Height);
            int squareLeft = (bitmap.Width - size) / 2;
            int squareTop = (bitmap.Height - size) / 2;

            Rect squareRect = new Rect(squareLeft, squareTop, size + squareLeft, size + squareTop);
            RectF rect = new RectF(0, 0, size, size);

            Bitmap output = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(output);
            Paint paint = new Paint { AntiAlias = true, Color = Color.Black };

            canvas.DrawRoundRect(rect, radiusPx, radiusPx, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, squareRect, rect, paint);

            return output;
        }

        /// <summary>
        /// Same center crop as WithCornerRadius, masked by a circle of radius half the square's
        /// side. Example: 300×500 takes rows 100–400 into a 300 px circle.
        /// </summary>
        public static Bitmap ToCircle (this Bitmap bitmap)
        {
            int size = System.Math.Min(bitmap.Width, bitmap.Height);
            int half = size / 2;
            int squareLeft = (bitmap.Width - size) / 2;
            int squareTop = (bitmap.Height - size) / 2;

            Rect squareRect = new Rect(squareLeft, squareTop, size + squareLeft, size + squareTop);
            Rect rect = new Rect(0, 0, size, size);

            Bitmap output = Bitmap.CreateBitmap(size, size, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(output);
            Paint paint = new Paint { AntiAlias = true, Color = Color.Black };

            canvas.DrawCircle(half, half, half, paint);
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, squareRect, rect, paint);

            return output;
        }

        public static Color GetToolbarColor (Context ctx)
        {
            return Tools.SurfaceColorWithElevation(ctx, App.StatusBarElevation);
        }


        /// <summary>
        /// Writes the bytes to a temporary .mp4 file and takes the first sync frame at or after
        /// time 0. The retriever is released and the temp file deleted even when extraction throws.
        /// If it does throw, the task ends faulted and the ImageView is left unchanged.
        /// </summary>
        public static void LoadVideoThumbnail (byte[] data, ImageView image)
        {
            Task.Run(() =>
            {
                var tmpFile = Tools.GetTempFile("tempVid", ".mp4", data);
                MediaMetadataRetriever vidRetriever = new MediaMetadataRetriever();
                Bitmap bitmap;
                try
                {
                    vidRetriever.SetDataSource(tmpFile.AbsolutePath);
                    bitmap = vidRetriever.GetFrameAtTime(0, Option.NextSync);
                }
                finally
                {
                    vidRetriever.Release();
                    TryDeleteFile(tmpFile);
                }

                Tools.RunOnUiThread(() => image.SetImageBitmap(bitmap));
            });
        }


        /// <summary>
        /// Built on every access, so the labels follow the current language. The order is docx,
        /// txt, html.
        /// </summary>
        public static string[] ExportFormats => new string[]
        {
            Tools.GetString("FileFormats_Docx") + " (.docx)",
            Tools.GetString("FileFormats_Txt") + " (.txt)",
            Tools.GetString("FileFormats_Html") + " (.html)"
        };

        /// <summary>
        /// Lowercases the extension first, so ".JPG" counts as an image. It checks images, then
        /// audio, then video, and anything unlisted becomes File. A null extension throws here.
        /// </summary>
        public static MediaType MediaTypeFromExtension (string extension)
        {
            extension = extension.ToLower();

            if (ImageExtensions.Contains(extension))
                return MediaType.Image;

            if (AudioExtensions.Contains(extension))
                return MediaType.Audio;

            if (VideoExtensions.Contains(extension))
                return MediaType.Video;

            return MediaType.File;
        }

        /// <summary>
        /// Disabled never syncs and Enabled always does; any other mode syncs only when IsInWifi is
        /// true.
        /// </summary>
        public static bool CanAutoSync
        {
            get
            {
                switch (Settings.AutoSync)
                {
                    case AutoSync.Disabled:
                        return false;

                    case AutoSync.Enabled:
                        return true;

                    default:
                        return IsInWifi();
                }
            }
        }

        /// <summary>
        /// Decides from whether the active network is metered rather than from its transport, so
        /// any unmetered network counts.
        /// </summary>
        private static bool IsInWifi ()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);

            return !connectivityManager.IsActiveNetworkMetered;
        }

        /// <summary>
        /// Runs only on the very first start, when StartupCount is 0. The count is set to 1 before
        /// the sample entry is built, so a failure later in this method does not make the sample
        /// run again. The entry gets localized text wrapped by MakeHtml, a bundled image stored as
        /// .jpg, and localized tags, and is then saved.
        /// </summary>
        public static void CheckDefaultEntry ()
        {
            if (Settings.StartupCount != 0)
                return;

            Settings.StartupCount = 1;

            var entry = DiaryEntry.New(DateTime.Now, MakeHtml(Tools.GetString("DefaultEntryText")), 5, Tools.GetString("DefaultEntryHeading"));

            using var stream = Application.Context.Resources.OpenRawResource(Resource.Drawable.diarium);
            using MemoryStream ms = new MemoryStream();

            stream.CopyTo(ms);
            byte[] bytes = ms.ToArray();

            entry.Media.Add(DiaryMedia.New(entry, bytes, "diarium", ".jpg"));
            DatabaseHelper.SaveTags(entry, Tools.GetString("DefaultEntryTags"));
            DatabaseHelper.AddUpdateEntry(entry);

            DatabaseHelper.DaysToReload.Clear();
        }

        /// <summary>
        /// HtmlAgilityPack names the document node "#document" and text nodes "#text", so both must
        /// stay listed. CleanNode turns any other tag name at top level into a paragraph and
        /// unwraps it inside a block.
        /// </summary>
        private static string[] SupportedTags = new string[] { "#document", "#text", "p", "ul", "ol", "li", "strong", "em", "s", "u", "a" };

        /// <summary>
        /// Next(7) returns 0 to 6, so string keys TodayPrompt0 to TodayPrompt6 must exist.
        /// </summary>
        public static string GetRandomPrompt ()
        {
            var rnd = new System.Random();

            return Tools.GetString("TodayPrompt" + rnd.Next(7));
        }

        public static string GetRandomHeading ()
        {
            return Tools.GetString("EntryHeading1");
        }

        public static string GetRandomPlaceholder ()
        {
            return Tools.GetString("Placeholder1");
        }


        /// <summary>
        /// Groups entries by the start of their month, newest month first, with entries inside each
        /// group also newest first.
        /// </summary>
        public static List<DateGroup> ToDateGroupList (this IEnumerable<DiaryEntry> source)
        {
            return source
                .GroupBy(x => x.DiaryEntryId.StartOfMonth())
                .OrderByDescending(x => x.Key)
                .Select(x => new DateGroup { GroupingDate = x.Key, Dates = x.OrderByDescending(y => y.DiaryEntryId).ToList() })
                .ToList();
        }

        /// <summary>
        /// Time of the last upsell from CanAddAttachment; MinValue lets the first prompt through.
        /// </summary>
        private static DateTime lastPromptShown = DateTime.MinValue;

        /// <summary>
        /// At most one prompt per process, chosen in this order. A rating prompt after 5 starts and
        /// 5 days, unless already shown or rated. A cross-platform prompt once, from 9 starts. A
        /// more-apps prompt once, from 25 starts. Otherwise the in-app review flow after 14 starts
        /// and 14 days. Example: at 10 starts and 20 days, with the rating and cross-platform
        /// prompts already shown, no branch fires, because the more-apps threshold is 25 and the
        /// review needs 14 starts.
        /// </summary>
        public static void CheckNags ()
        {
            if (nagShown)
                return;

            nagShown = true;

            double daysSinceInstall = (DateTime.Now - Settings.InstallationDate).TotalDays;

            if (Settings.StartupCount >= 5 && daysSinceInstall > 5 && !Settings.ReviewPromptShown && !Settings.RatingGiven)
            {
                Settings.ReviewPromptShown = true;
                // Only the confirm callback marks the rating as given; "Not now" leaves only
                // ReviewPromptShown set, so this prompt never returns.
                Tools.ShowPrompt(Tools.GetString("RatePromptConfirm"), Tools.GetString("NotNow"), Tools.GetString("RatePromptBody"), Tools.GetString("RatePromptHeader"), () =>
                {
                    Tools.LogEvent("reviewGiven", new Dictionary<string, string> { { "startupCount", Settings.StartupCount.ToString() }, { "daysSinceInstall", ((int)daysSinceInstall).ToString() } });
                    Settings.RatingGiven = true;
                    Tools.OpenReviewView();
                });

                Tools.LogEvent("reviewPrompt", new Dictionary<string, string> { { "startupCount", Settings.StartupCount.ToString() }, { "daysSinceInstall", ((int)daysSinceInstall).ToString() } });
            }
            else if (!Settings.CrossPlatformPromptShown && Settings.StartupCount >= 9)
            {
                Settings.CrossPlatformPromptShown = true;

                // The flag is set even when sync is already on, so users with sync are never asked
                // later.
                if (Settings.SyncMode == SyncMode.Disabled)
                    Tools.ShowPrompt(Tools.GetString("LetMeSee"), Tools.GetString("NotNow"), Tools.GetString("DesktopPromptBody"), Tools.GetString("DesktopPromptHeader"), () => CrossPlatformLinkClicked());
            }
            else if (!Settings.MoreAppsShown && Settings.StartupCount >= 25)
            {
                Settings.MoreAppsShown = true;
                Tools.ShowMoreAppsPrompt();
            }
            else
            {
                if (!Settings.UnaskedReviewPromptShown && !Settings.RatingGiven)
                {
                    Activity activity = Tools.RunningActivity;

                    if (activity != null && Settings.StartupCount >= 14 && daysSinceInstall >= 14)
                    {
                        Tools.LogEvent("unaskedReviewPrompt", new Dictionary<string, string> { { "startupCount", Settings.StartupCount.ToString() }, { "daysSinceInstall", ((int)daysSinceInstall).ToString() } });

                        // Starts the Play in-app review flow; the completion listener receives
                        // both the manager and the activity to carry the flow on.
                        IReviewManager manager = ReviewManagerFactory.Create(activity);

                        manager.RequestReviewFlow().AddOnCompleteListener(new InAppReviewCompleteListener(manager, activity));
                        return;
                    }
                }

                // Logs the font once, at exactly the eleventh start, and only when no other branch
                // took this call.
                if (Settings.StartupCount == 11)
                {
                    Tools.LogEvent("selected font", new Dictionary<string, string> { { "font", Settings.FontFamily ?? "DEFAULT" } });
                }
            }
        }

        /// <summary>
        /// Shows the backup reminder once, from 30 starts on, and only when sync is disabled.
        /// </summary>
        public static void ShowBackupPromptIfNeeded ()
        {
            if (Settings.BackupPromptShown || Settings.StartupCount < 30 || Settings.SyncMode != SyncMode.Disabled)
                return;

            Settings.BackupPromptShown = true;

            Tools.ShowInfoDialog(Tools.GetString("Ok"), Tools.GetString("BackupPromptMessage"), Tools.GetString("Attention"));
        }

        public static void CrossPlatformLinkClicked ()
        {
            // The click is recorded before the browser opens.
            Settings.CrossPromoLinkClicked = true;
            Tools.LaunchUri("https://norsavia.com/diarium?app=" + AppInfo.Name + "&os=Android");
        }

        /// <summary>
        /// Adds the current date only when the entry is not for today. The blank-line prefix is
        /// left out when inserting at position 0. Example for today's entry at 14:05 mid-text:
        /// "\n\n— 14:05 —\n".
        /// </summary>
        public static string GetTimestamp (int selectionStart, DiaryEntry entry)
        {
            string timestamp = DateTime.Today != entry.DiaryEntryId.Date ? Tools.ToShortDateStringFixed(DateTime.Now) + " " : "";
            timestamp += Tools.ToShortTimeStringFixed(DateTime.Now);

            return (selectionStart == 0 ? "— " : "\n\n— ") + timestamp + " —" + '\n';
        }

        /// <summary>
        /// Steps back (7 + day − first day) mod 7 days and drops the time. Example: with Monday
        /// first, a Sunday gives (7 + 0 − 1) mod 7 = 6 days back, to the Monday.
        /// </summary>
        public static DateTime StartOfWeek (this DateTime dt)
        {
            return dt.AddDays(-1 * ((7 + (dt.DayOfWeek - Settings.FirstDayOfWeek)) % 7)).Date;
        }

        /// <summary>
        /// Marks each stored tag of the given type as Selected if the entry already has an
        /// equivalent tag. Those tags are left out unless excludeExistingTags is false. Only Person
        /// tags are then extended with device contacts, when contacts permission is granted. The
        /// callback parameter is not used in this method.
        /// </summary>
        public static SortedObservableCollection<DiaryTag> InitTagSuggestions (DiaryEntry entry, DiaryTagType type, Action callback = null, bool excludeExistingTags = true)
        {
            SortedObservableCollection<DiaryTag> suggestions = new SortedObservableCollection<DiaryTag>();

            foreach (var tag in DatabaseHelper.GetTagsByType(type))
            {
                bool alreadyExists = entry.Tags.Any(x => x.IsSameAs(tag));

                tag.Selected = alreadyExists;

                if (!excludeExistingTags || !alreadyExists)
                    suggestions.Add(tag);
            }

            if (type != DiaryTagType.Person)
                return suggestions;

            List<string> contacts = new List<string>();

            if (Tools.HasPermission(Android.Manifest.Permission.ReadContacts))
            {
                // The null projection returns every column; only display_name is read.
                var cursor = Application.Context.ContentResolver.Query(Android.Provider.ContactsContract.Contacts.ContentUri, null, null, null, null);

                if (cursor != null)
                {
                    int nameColumn = cursor.GetColumnIndexOrThrow("display_name");

                    while (cursor.MoveToNext())
                    {
                        contacts.Add(cursor.GetString(nameColumn));
                    }

                    cursor.Close();
                }
            }

            PopulateSuggestions(entry, contacts, suggestions);

            return suggestions;
        }

        /// <summary>
        /// Drops blank names, trims spaces and removes duplicates ignoring case. Names equal by
        /// IsSameAs to an existing suggestion or to one of the entry's tags are skipped. Example:
        /// "Ann", " ann " and "ANN" yield a single tag "Ann" unless Ann is already present.
        /// </summary>
        private static void PopulateSuggestions (DiaryEntry entry, List<string> contactStoreContacts, SortedObservableCollection<DiaryTag> suggestions)
        {
            contactStoreContacts.Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim(' '))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(x => DiaryTag.New(x, DiaryTagType.Person))
                .Where(x => suggestions.All(y => !y.IsSameAs(x)) && entry.Tags.All(y => !y.IsSameAs(x)))
                .ToList()
                .ForEach(contact => suggestions.Add(contact));
        }


        /// <summary>
        /// The XOR picks between two sets. For CameraRoll it keeps only camera-roll media; for any
        /// other type it keeps all non-camera-roll media, whatever that type is. Social-media items
        /// are always excluded.
        /// </summary>
        public static List<DiaryMedia> GetMediaForAttachmentPage (DiaryEntry entry, MediaType type)
        {
            return entry.AllMedia.Where(x => !x.IsSocialMedia && (x.Type != MediaType.CameraRoll) ^ (type == MediaType.CameraRoll)).ToList();
        }

        /// <summary>
        /// Uses the invariant culture, so the digits and calendar do not depend on the device
        /// locale.
        /// </summary>
        public static string ToNotificationId (this DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// On equal values v2 is returned; like all DateTime comparisons this compares ticks and
        /// ignores Kind.
        /// </summary>
        public static DateTime MinDateTime (DateTime v1, DateTime v2)
        {
            return v1 < v2 ? v1 : v2;
        }

        /// <summary>
        /// On equal values v2 is returned, as in MinDateTime.
        /// </summary>
        public static DateTime MaxDateTime (DateTime v1, DateTime v2)
        {
            return v1 > v2 ? v1 : v2;
        }

        /// <summary>
        /// Blank input goes through MakeHtml, so null or "" becomes "&lt;p&gt;&lt;/p&gt;".
        /// Otherwise non-breaking-space entities become spaces and raw newlines are removed before
        /// parsing, so source line breaks do not become text. CleanNode then reduces the tree to
        /// the supported tags.
        /// </summary>
        public static string FixHtml (string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return MakeHtml(html);

            html = html.Replace("&nbsp;", " ").Replace("\n", "");

            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);

            CleanNode(doc.DocumentNode, false);

            return doc.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// Walks the children of parentNode in place. inParagraph is true inside any block (p, ul,
        /// ol), so a nested block is unwrapped instead of turned into a paragraph. Example: a ul
        /// inside an li of a top-level ol is unwrapped, which flattens nested lists.
        /// </summary>
        public static void CleanNode (HtmlNode parentNode, bool inParagraph)
        {
            for (int i = 0; i < parentNode.ChildNodes.Count; i++)
            {
                var node = parentNode.ChildNodes[i];
                bool isBlock = node.Name is "ol" or "ul" or "p";

                // Clean attributes
                if (node.HasAttributes)
                {
                    var atts = node.Attributes;

                    // The underline style has to be turned into a u element before the attributes
                    // are stripped below, which would lose it.
                    if (node.Attributes["style"] is HtmlAttribute att && att.Value.Contains("text-decoration") && att.Value.Contains("underline"))
                        node.InnerHtml = "<u>" + node.InnerHtml + "</u>";

                    // Anchors keep only href; every other element loses all attributes.
                    if (node.Name != "a")
                        atts.RemoveAll();
                    else
                        atts.Where(x => x.Name != "href").ToList().ForEach(x => x.Remove());
                }

                // Fix pasting list from Word
                if (node.Name != "li" && parentNode.Name is "ol" or "ul")
                {
                    var li = node.OwnerDocument.CreateElement("li");
                    li.InnerHtml = node.InnerHtml;
                    parentNode.ReplaceChild(li, node);

                    // Recursion carries on with the new li; isBlock was computed from the node it
                    // replaced.
                    node = li;
                }
                else if (node is HtmlTextNode textNode)
                {
                    // Decoding and then re-encoding normalises entities. Text pasted as "&amp;" or
                    // "&" both come out as "&amp;", and Latin-1 letters become numeric references.
                    textNode.Text = HtmlEncode(WebUtility.HtmlDecode(textNode.Text));
                }
                else if (node.Name == "del")
                    node.Name = "s";
                else if (node.Name == "i")
                    node.Name = "em";
                else if (node.Name == "b")
                    node.Name = "strong";
                else if ((inParagraph && isBlock)
                    || !SupportedTags.Contains(node.Name)
                    || (node.Name == "a" && string.IsNullOrWhiteSpace(node.InnerText)))
                {
                    // At top level the node becomes a bare p, so stray text and unknown elements
                    // end up in paragraphs.
                    if (!inParagraph)
                    {
                        node.Attributes.ToList().ForEach(x => x.Remove());
                        node.Name = "p";
                        isBlock = true;
                    }
                    else
                    {
                        // Inside a block, the node's children move up into the parent, except for
                        // empty anchors, which are dropped along with their children.
                        parentNode.RemoveChild(node, node.Name != "a");
                        // Stepping back means the children just moved into this index are visited
                        // next.
                        i--;
                        continue;
                    }
                }

                CleanNode(node, inParagraph || isBlock);
            }
        }


        /// <summary>
        /// Commas become dots before an invariant parse, so "3,5" reads as 3.5. A value with both
        /// separators, such as "1,234.5", becomes "1.234.5" and fails.
        /// </summary>
        public static bool TryParseTrackerValue (string str, out decimal val)
        {
            return decimal.TryParse(str.Replace(',', '.'), NumberStyles.AllowThousands | NumberStyles.Float, CultureInfo.InvariantCulture, out val);
        }


        /// <summary>
        /// Hours come from the truncated TotalHours, so 26 hours shows as 26 rather than 2. Minutes
        /// are shown when non-zero or when there are no hours. Examples: 1 h 30 min; 2 h with its
        /// trailing space trimmed; zero gives 0 min.
        /// </summary>
        public static string FormatTimeSpan (TimeSpan ts)
        {
            string ret = "";

            if ((int)ts.TotalHours != 0)
                ret += ((int)ts.TotalHours).ToString() + " " + Tools.GetString("HoursAbbreviation") + " ";

            if (ts.Minutes != 0 || ret == "")
                ret += ts.Minutes.ToString() + " " + Tools.GetString("MinutesAbbreviation");

            return ret.Trim(' ');
        }

        /// <summary>
        /// Uses the current culture's region to choose units. Non-metric regions get miles above
        /// one mile (1.609344 km) and feet below it, e.g. 0.5 km gives 1,640 ft. Metric regions get
        /// km above 1 km and metres below it.
        /// </summary>
        public static string GetRegionAwareDistance (double km)
        {
            if( !new RegionInfo(Tools.CurrentCulture.Name).IsMetric )
            {
                if( km > 1.609344 )
                    return string.Format(Tools.CurrentCulture, "{0:n2} mi", km / 1.609344);
                else
                    return string.Format(Tools.CurrentCulture, "{0:n0} ft", km * 3280.8399);

            }
            else
            {
                if( km > 1 )
                    return string.Format(Tools.CurrentCulture, "{0:n2} km", km);
                else
                    return string.Format(Tools.CurrentCulture, "{0:n0} m", km * 1000);
            }
        }
        public static void ConfirmDelete (string body, Action callback)
        {
            Tools.ConfirmDelete(Tools.GetString("Delete"), Tools.GetString("Cancel"), body, Tools.GetString("Attention"), callback);
        }

        /// <summary>
        /// Chains two confirmations: the forgot-password dialog, then the database reset dialog
        /// with resetPassword set.
        /// </summary>
        public static void ConfirmPasswordReset (Action callback)
        {
            Tools.ConfirmDelete(Tools.GetString("ResetPasswordDiary"), Tools.GetString("Cancel"), Tools.GetString("ForgotPasswordDescription"), Tools.GetString("ForgotPassword"), () => ConfirmDatabaseReset(callback, true));
        }

        /// <summary>
        /// The login method is cleared before the reset, and callback runs only after the reset
        /// task has finished.
        /// </summary>
        public static void ConfirmDatabaseReset (Action callback, bool resetPassword = false)
        {
            Tools.ConfirmDelete(Tools.GetString("Reset"), Tools.GetString("Cancel"), Tools.GetString("DeleteDiaryConfirmation"), Tools.GetString("AreYouSure"), async () =>
            {
                if (resetPassword)
                    Settings.LoginMethod = LoginMethod.None;
                await DatabaseHelper.ResetDatabaseAsync();
                callback.Invoke();
            });
        }


        /// <summary>
        /// Pro users and entries without media can always add. Otherwise false is returned, and the
        /// upsell shows at most once per two seconds, so rapid taps do not stack prompts.
        /// </summary>
        public static bool CanAddAttachment (DiaryEntry entry)
        {
            if (App.IsProVersion || entry.Media.Count == 0)
                return true;

            if (DateTime.Now - lastPromptShown > TimeSpan.FromSeconds(2))
            {
                lastPromptShown = DateTime.Now;
                IapHelper.ShowMaxAttachmentsPrompt();
            }

            return false;
        }


        /// <summary>
        /// Adds a newline after closing p, ol and ul tags and between adjacent li items, then trims
        /// trailing newlines. List items are prefixed with bullets or their numbers, and entities
        /// in the resulting text are decoded. Example:
        /// "&lt;ol&gt;&lt;li&gt;a&lt;/li&gt;&lt;li&gt;b&lt;/li&gt;&lt;/ol&gt;" becomes "1. a\n2.
        /// b".
        /// </summary>
        public static string ToPlainText (string html)
        {
            string value = Tools.TrimEnd(html.Replace("</p>", "</p>\n").Replace("</ol>", "</ol>\n").Replace("</ul>", "</ul>\n").Replace("</li><li>", "</li>\n<li>"), "\n");

            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(value);

            var listItems = doc.DocumentNode.SelectNodes("//li");

            if (listItems != null)
                foreach (var li in listItems)
                {
                    // Numbers come from the item's position among its li siblings only, so
                    // whitespace text nodes do not shift them.
                    var peerNodes = li.ParentNode.ChildNodes.Where(x => x.Name == "li").ToList();

                    li.InnerHtml = (li.ParentNode.Name == "ul" ? "• " : $"{peerNodes.IndexOf(li) + 1}. ") + li.InnerHtml;
                }

            return WebUtility.HtmlDecode(doc.DocumentNode.InnerText);
        }

        /// <summary>
        /// The text is encoded and wrapped in one paragraph, and every \v, \r or \n becomes a
        /// paragraph break. Example: "a\r\nb" gives
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;", with an empty paragraph
        /// from the CR-LF pair.
        /// </summary>
        public static string MakeHtml (string plainText)
        {
            return ("<p>" + HtmlEncode(plainText) + "</p>")
                .Replace("\v", "</p><p>")
                .Replace("\r", "</p><p>")
                .Replace("\n", "</p><p>");
        }

        /// <summary>
        /// Null or empty input is returned as is. A first scan returns the input unchanged when
        /// nothing needs encoding. Otherwise HTML-special characters become entities and Latin-1
        /// letters become numeric references; other characters above 255 are copied unchanged.
        /// </summary>
        public static string HtmlEncode (string s)
        {
            if (s == null || s.Length == 0)
                return s;

            bool hasReservedChars = false;

            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];

                // Any character above 159 starts the slow path, even though only 160–255 and the
                // two fullwidth brackets get encoded there.
                if (ch == '&' || ch == '"' || ch == '<' || ch == '>' || ch > 159 || ch == '\'')
                {
                    hasReservedChars = true;
                    break;
                }
            }

            if (!hasReservedChars)
                return s;

            System.Text.StringBuilder output = new System.Text.StringBuilder();

            int len = s.Length;

            for (int i = 0; i < len; i++)
            {
                char ch = s[i];

                switch (ch)
                {
                    case '&':
                        output.Append("&amp;");
                        continue;
                    case '>':
                        output.Append("&gt;");
                        continue;
                    case '<':
                        output.Append("&lt;");
                        continue;
                    case '"':
                        output.Append("&quot;");
                        continue;
                    case '\'':
                        output.Append("&#39;");
                        continue;
                    // The fullwidth less-than and greater-than signs are written as numeric
                    // references.
                    case '＜':
                        output.Append("&#65308;");
                        continue;
                    case '＞':
                        output.Append("&#65310;");
                        continue;
                }

                // Latin-1 characters from 160 to 255 become numeric references, so é becomes
                // "&#233;".
                if (ch > 159 && ch < 256)
                {
                    output.Append("&#");
                    output.Append(((int)ch).ToString(CultureInfo.InvariantCulture));
                    output.Append(";");
                }
                else
                    output.Append(ch);
            }

            return output.ToString();
        }
    }
}
