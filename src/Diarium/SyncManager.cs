using Android.App;
using Android.OS;
using Google.Android.Material.Dialog;
using MeltaRo;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using MainThread = MeltaRo.MainThread;

namespace Diarium
{
    /// <summary>
    /// Runs a sync with the chosen cloud, one at a time, and holds what the providers share: the
    /// feedback host, the packing of the database (zip, then encryption), the clock difference to
    /// the cloud, the warnings that ask the user, and the error dialogs.
    /// </summary>
    public static class SyncManager
    {
        /// <summary>
        /// Cloud files are encrypted with one fixed key of the app, so every device of the user can
        /// read them and a person browsing the cloud folder cannot. Layout: nonce, tag, ciphertext.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Diarium cloud sync"));
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const string DatabaseEntryName = "diary.db";

        /// <summary>
        /// Set only while a sync runs. Providers read UI from it (null: nothing on screen, so no
        /// sign-in and no questions) and report their steps through it.
        /// </summary>
        public static SyncFeedbackHost SyncFeedbackHost { get; private set; }

        public static bool IsSyncing { get; private set; }

        /// <summary>The main screen, which MainActivity sets when it is created.</summary>
        public static MainActivity MainScreen { private get; set; }

        /// <summary>
        /// The main screen while the app is open, also under the settings: a sync started there
        /// signs in from it. Otherwise null.
        /// </summary>
        private static MainActivity OpenMainActivity => App.IsAppOpen && MainScreen is MainActivity ui && !ui.IsFinishing && !ui.IsDestroyed ? ui : null;

        /// <summary>
        /// Syncs with the cloud of Settings.SyncMode. A call while a sync runs returns
        /// SyncInProgress at once. When the local database was replaced or merged, the main screen
        /// reloads now if it is visible, otherwise when the app is next shown.
        /// </summary>
        public static async Task<SyncResult> Sync()
        {
            // The overlay and the dialogs belong to the UI thread, and IsSyncing is only touched there.
            if (!MainThread.IsMainThread)
                return await MainThread.InvokeOnMainThreadAsync(Sync);

            if (IsSyncing)
                return SyncResult.SyncInProgress;

            // Sync is part of the pro version; an automatic sync after the trial ended stops here.
            if (!App.IsProVersion || Settings.SyncMode == SyncMode.Disabled)
                return SyncResult.Failed;

            IsSyncing = true;
            var feedbackHost = new SyncFeedbackHost();
            SyncFeedbackHost = feedbackHost;
            feedbackHost.SetUI(OpenMainActivity);

            var result = SyncResult.Failed;
            try
            {
                switch (Settings.SyncMode)
                {
                    case SyncMode.OneDrive:
                        result = await OneDriveHelper.Sync();
                        break;
                    case SyncMode.Dropbox:
                        result = await DropboxHelper.Sync();
                        break;
                    default:
                        // No provider for this cloud in this version: say so and turn sync off, so
                        // the app does not keep trying.
                        ShowSyncErrorPopup(feedbackHost.UI, $"Sync with {Settings.SyncMode} is not available in this version.", false);
                        Settings.SyncMode = SyncMode.Disabled;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The providers handle their own errors; anything that still gets here is a bug.
                SendMailDialog(feedbackHost, ex);
            }
            finally
            {
                feedbackHost.SetUI(null);
                SyncFeedbackHost = null;
                IsSyncing = false;
            }

            var ui = OpenMainActivity;
            if (result == SyncResult.NewDatabase)
            {
                if (ui != null)
                    MainApplication.Restart(ui);
                else
                    App.PendingRestart = true;
            }
            ui?.SetSyncStatus();

            return result;
        }

        /// <summary>
        /// The status of the local database against the cloud, checked without signing in (Unknown
        /// when that is not possible or a sync is running). With autoSync, a pending upload or
        /// download is synced before this returns.
        /// </summary>
        public static async Task<SyncStatus> IsSynced(bool autoSync)
        {
            if (IsSyncing)
                return SyncStatus.Unknown;

            SyncStatus status;
            switch (Settings.SyncMode)
            {
                case SyncMode.OneDrive:
                    status = await OneDriveHelper.IsSynced();
                    break;
                case SyncMode.Dropbox:
                    status = await DropboxHelper.IsSynced();
                    break;
                default:
                    status = SyncStatus.Unknown;
                    break;
            }

            if (autoSync && (status == SyncStatus.UploadPending || status == SyncStatus.DownloadPending))
                await Sync();

            return status;
        }

        /// <summary>
        /// The check when the app leaves the screen and from the background job: with automatic
        /// sync allowed it syncs what is pending, otherwise it reminds the user once per visit of
        /// the app with a notification.
        /// </summary>
        public static async Task CheckSync()
        {
            if (Settings.SyncMode == SyncMode.Disabled || !App.IsProVersion || IsSyncing)
                return;

            var autoSync = Helper.CanAutoSync;
            var status = await IsSynced(autoSync);

            if (!autoSync
                && (status == SyncStatus.UploadPending || status == SyncStatus.DownloadPending)
                && Settings.ShowSyncNotification
                && !Settings.SyncNotificationShown)
            {
                PeriodicTask.ShowSyncReminderNotification(status);
                Settings.SyncNotificationShown = true;
            }
        }

        /// <summary>
        /// Signs out of every cloud that holds credentials on this device and turns sync off.
        /// </summary>
        public static async Task ClearCachedAuthTokenAsync()
        {
            await OneDriveHelper.ClearCachedAuthTokenAsync();
            SecureStorage.Remove("Dropbox2");
            Settings.CloudUser = null;
            Settings.SyncMode = SyncMode.Disabled;
        }

        /// <summary>Whether any cloud holds credentials on this device.</summary>
        public static async Task<bool> CanClearCachedAuthTokenAsync()
        {
            return await OneDriveHelper.CanClearCachedAuthTokenAsync() || await SecureStorage.GetAsync("Dropbox2") != null;
        }

        #region Packing

        /// <summary>
        /// The database copy that DatabaseHelper.Vacuum wrote to App.SyncPath (media are uploaded
        /// on their own), zipped.
        /// </summary>
        public static Task<byte[]> GetCompressedBytes()
        {
            return Task.Run(() =>
            {
                using (var ms = new MemoryStream())
                {
                    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    using (var entry = zip.CreateEntry(DatabaseEntryName, CompressionLevel.Optimal).Open())
                    using (var db = File.OpenRead(App.SyncPath))
                    {
                        db.CopyTo(entry);
                    }
                    return ms.ToArray();
                }
            });
        }

        /// <summary>The database inside a zip made by GetCompressedBytes.</summary>
        public static async Task<byte[]> Decompress(Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                var entry = zip.Entries.FirstOrDefault() ?? throw new InvalidDataException("The downloaded database archive is empty.");
                using (var entryStream = entry.Open())
                using (var ms = new MemoryStream())
                {
                    await entryStream.CopyToAsync(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>Encrypts the bytes for the cloud. The stream is positioned at its start.</summary>
        public static MemoryStream Encrypt(byte[] data)
        {
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var tag = new byte[TagSize];
            var cipher = new byte[data.Length];
            using (var aes = new AesGcm(Key, TagSize))
            {
                aes.Encrypt(nonce, data, cipher, tag);
            }

            var ms = new MemoryStream(NonceSize + TagSize + cipher.Length);
            ms.Write(nonce);
            ms.Write(tag);
            ms.Write(cipher);
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Decrypts what Encrypt made. Content that is cut short or changed fails the check; with
        /// mark set that failure is marked by returning null (callers then retry, as a file may
        /// still be being written), otherwise it throws.
        /// </summary>
        public static byte[] Decrypt(byte[] data, bool mark)
        {
            try
            {
                if (data == null || data.Length < NonceSize + TagSize)
                    throw new CryptographicException("The data is too short to be encrypted content.");

                var plain = new byte[data.Length - NonceSize - TagSize];
                using (var aes = new AesGcm(Key, TagSize))
                {
                    aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
                }
                return plain;
            }
            catch (CryptographicException) when (mark)
            {
                return null;
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Local clock minus the cloud's clock (cloud time = local time - difference), read from the
        /// Date header of the provider's API host. Zero when it cannot be had.
        /// </summary>
        public static async Task<TimeSpan> GetTimeDifference()
        {
            var url = Settings.SyncMode switch
            {
                SyncMode.OneDrive => "https://graph.microsoft.com/v1.0/",
                SyncMode.Dropbox => "https://api.dropboxapi.com/2/",
                _ => null,
            };
            if (url == null)
                return TimeSpan.Zero;

            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                {
                    var sent = DateTime.UtcNow;
                    using (var response = await Tools.HttpClient.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        var received = DateTime.UtcNow;
                        if (response.Headers.Date is DateTimeOffset serverDate)
                        {
                            // The header holds whole seconds, so the cloud's clock is taken half a
                            // second past it, against the local time halfway through the request.
                            var localMidway = sent + TimeSpan.FromTicks((received - sent).Ticks / 2);
                            return localMidway - serverDate.UtcDateTime.AddSeconds(0.5);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// True for the database of a fresh install: never synced with this cloud and without any
        /// entry. Its write time alone cannot tell, as creating the tables writes the file too.
        /// Such a database must not count as newer than an existing remote one.
        /// </summary>
        public static bool IsFreshlyInstalled(DateTime dbLastWriteTimeUtc)
        {
            var neverSynced = Settings.SyncMode == SyncMode.Dropbox
                ? Settings.SyncedTimestamp_Dropbox == default
                : Settings.SyncedTimestamp_OneDrive == default;

            return neverSynced && DatabaseHelper.GetEntryCount() == 0;
        }

        /// <summary>
        /// True when the new data is less than half the size of what it replaces and at least 10 KB
        /// smaller, which no ordinary edit does.
        /// </summary>
        public static bool ShowSizeWarning(long sizeBeingReplaced, long newSize)
        {
            return newSize < sizeBeingReplaced / 2 && sizeBeingReplaced - newSize > 10 * 1024;
        }

        /// <summary>
        /// Migrates the downloaded database at App.SyncPath to the current schema: a first-version
        /// database (table DiaryEntries) gets MigrationV1 and then MigrationV2, one at user_version 1
        /// gets MigrationV2; both end at user_version 2. True when it migrated.
        /// </summary>
        public static bool MigrateIfNeeded()
        {
            int version;
            bool firstVersion;
            using (var db = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true))
            {
                version = db.ExecuteScalar<int>("PRAGMA user_version");
                firstVersion = db.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "DiaryEntries") > 0;
            }

            if (!firstVersion && version != 1)
                return false;

            if (firstVersion)
                MigrationV1.Migrate(App.SyncPath);

            using (var db = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true))
            {
                MigrationV2.Migrate(db);
                db.Execute("PRAGMA user_version = 2");
            }
            return true;
        }

        #endregion

        #region Feedback

        /// <summary>The local database was uploaded; after a merge it also took in the cloud's changes.</summary>
        public static void UploadFinished(bool merged)
        {
            DatabaseHelper.KeepSyncedCopy();
            if (merged)
                DatabaseHelper.FullReload = true;

            ShowFinished(merged ? "SyncDownload" : "SyncUpload");
        }

        /// <summary>The local database was replaced by the cloud's.</summary>
        public static void DownloadFinished()
        {
            DatabaseHelper.KeepSyncedCopy();
            DatabaseHelper.FullReload = true;
            ShowFinished("SyncDownload");
        }

        public static void NoActionFinished()
        {
            ShowFinished("SyncNoAction");
        }

        /// <summary>A toast while the app is in front; a sync in the background stays silent.</summary>
        private static void ShowFinished(string message)
        {
            if (App.IsAppOpen)
                Tools.ShowToast(Tools.GetString(message));
        }

        /// <summary>Asks before an upload replaces a much larger cloud copy: Upload, Download instead, or None (stop).</summary>
        public static Task<SyncAction> ShowUploadWarning(MainActivity ui)
        {
            return AskAsync(ui, Tools.GetString("UploadWarning"), Resource.String.Upload, SyncAction.Upload, Resource.String.Download, SyncAction.Download);
        }

        /// <summary>Asks before a download replaces a much larger local database: Download, Upload instead, or None (stop).</summary>
        public static Task<SyncAction> ShowDownloadWarning(MainActivity ui)
        {
            return AskAsync(ui, Tools.GetString("DownloadWarning"), Resource.String.Download, SyncAction.Download, Resource.String.Upload, SyncAction.Upload);
        }

        /// <summary>
        /// Asks before a download with fewer entries than the local database replaces it. The text
        /// gets {0} = entries in the cloud, {1} = entries on this device.
        /// </summary>
        public static Task<SyncAction> ShowFewerEntriesWarning(MainActivity ui, int newEntryCount, int currentEntryCount)
        {
            return AskAsync(ui, string.Format(Tools.GetString("DownloadWarning2"), newEntryCount, currentEntryCount),
                Resource.String.Download, SyncAction.Download, Resource.String.Upload, SyncAction.Upload);
        }

        /// <summary>
        /// Asks on the screen in front. Cancel, a dismissal, or nothing on screen to ask on (a
        /// background sync) give None.
        /// </summary>
        private static async Task<SyncAction> AskAsync(MainActivity ui, string message, int goOn, SyncAction goOnAction, int instead, SyncAction insteadAction)
        {
            if (ui == null && !App.IsAppOpen)
                return SyncAction.None;

            var answer = await MainThread.InvokeOnMainThreadAsync(() =>
                AwaitableDialog.ShowAsync(Resource.String.Sync, message, goOn, Resource.String.Cancel, instead));

            return answer switch
            {
                DialogResult.Positive => goOnAction,
                DialogResult.Neutral => insteadAction,
                _ => SyncAction.None,
            };
        }

        /// <summary>
        /// A sync error with its message. mailReport offers to send it to the developer, for errors
        /// that point to a bug rather than to the account.
        /// </summary>
        public static void ShowSyncErrorPopup(MainActivity ui, string message, bool mailReport)
        {
            ShowFailure(ui, message, mailReport ? new Exception(message) : null);
        }

        public static void ShowInsufficientSpaceDialog(SyncFeedbackHost host)
        {
            ShowFailure(host?.UI, Tools.GetString("SyncFailedInsufficientSpace"), null);
        }

        public static void ShowTimeoutDialog(SyncFeedbackHost host)
        {
            ShowFailure(host?.UI, Tools.GetString("SyncFailedTimeout"), null);
        }

        public static void ShowInternetConnectionDialog(SyncFeedbackHost host, Exception ex)
        {
            ShowFailure(host?.UI, Tools.GetString("SyncFailedInternetConnection") + "\n\n(" + ex.Message + ")", null);
        }

        /// <summary>An unexpected failure: it is logged, and the user can mail the details to the developer.</summary>
        public static void SendMailDialog(SyncFeedbackHost host, Exception ex)
        {
            Tools.LogException(ex, new Dictionary<string, string> { { "action", "sync" }, { "syncMode", Settings.SyncMode.ToString() } });
            ShowFailure(host?.UI, Tools.GetString("SyncFailedBody"), ex);
        }

        /// <summary>
        /// Shown on the main screen of the sync, or else on whatever screen of the app is in front;
        /// with the app in the background nothing is shown.
        /// </summary>
        private static void ShowFailure(MainActivity ui, string message, Exception report)
        {
            Tools.RunOnUiThread(() =>
            {
                Activity activity = ui != null && !ui.IsFinishing && !ui.IsDestroyed ? ui : (App.IsAppOpen ? Tools.RunningActivity : null);
                if (activity == null || activity.IsFinishing || activity.IsDestroyed)
                    return;

                var builder = new MaterialAlertDialogBuilder(activity)
                    .SetTitle(Resource.String.SyncFailedHeader)
                    .SetMessage(message)
                    .SetPositiveButton(Resource.String.Ok);

                if (report != null)
                {
                    builder.SetNeutralButton(Resource.String.MailDeveloper, (s, e) =>
                    {
                        Tools.SendMail("Sync error Diarium (Android - v" + MeltaRo.AppInfo.VersionString + ")",
                            "\n\nDevice: " + Build.Model
                            + ", Android version: " + Build.VERSION.Release
                            + ", Sync: " + Settings.SyncMode + '\n' + report);
                    });
                }

                builder.Show();
            });
        }

        #endregion
    }
}
