/*
 * Synchronizes the local diary database and its media files with a Dropbox account. Sync gets an
 * access token, either stored and refreshed by GetAccessToken or obtained through a PKCE browser
 * sign-in. It then builds a client and lets GetSyncStatus compare the remote database file's
 * client-modified time with the local write time and the two stored Settings timestamps. An upload
 * encrypts the compressed database, pushes missing media in batches of upload sessions, overwrites
 * the remote file and deletes remote media no longer held locally. A download decrypts and
 * decompresses into App.SyncPath, applies it and fetches missing media concurrently; a merge or
 * migration ends in a recursive upload. Token expiry and rate limits rerun Sync once; other errors
 * show dialogs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MeltaRo;
using Xamarin.Essentials;
using Dropbox.Api;
using Dropbox.Api.Files;
using SQLite;
using System.Text.Json;
using System.Net;

namespace Diarium
{
    /// <summary>
    /// Static helper with no instance state; sync state lives in Settings, SecureStorage and the
    /// arguments passed through recursive Sync calls.
    /// </summary>
    public static class DropboxHelper
    {
        /// <summary>
        /// Carries the remote database metadata along with the status so recursive Sync calls can
        /// reuse it; RemoteFile is null when the remote database file does not exist.
        /// </summary>
        public class DropboxSyncStatus : CloudSyncStatus
        {
            public Metadata RemoteFile { get; set; }
        }

        /// <summary>
        /// Scopes requested in the authorize URL: account info for EnsureUserSet's email, plus
        /// reading and writing file contents.
        /// </summary>
        private static string[] Scopes = new string[] { "account_info.read", "files.content.read", "files.content.write" };
        public const string AppKey = "yourdropboxappkey";
        /// <summary>
        /// The same callback URL is used in the authorize URL, as the URL the authenticator waits
        /// for, and in the code exchange, so all three match.
        /// </summary>
        public const string CallbackUrl = "db-" + AppKey + "://dropbox_callback/";
        private static string Folder = "/";
        /// <summary>
        /// The database sits at the root, while each media file is stored under MediaFolder with
        /// its DiaryMediaId Guid as the file name.
        /// </summary>
        private static string FilePath = Folder + "v4_database";
        private static string MediaFolder = Folder + "v4_Media/";

        /// <summary>
        /// syncAction forces a direction, and None lets the remote status decide. merge marks that
        /// both sides changed. remoteMediaCache and syncStatus let recursive calls reuse work
        /// already started. retry forces a new sign-in after a rejected token. rateLimitRetry
        /// allows only one wait after a rate limit.
        /// </summary>
        public static async Task<SyncResult> Sync(SyncAction syncAction = SyncAction.None, bool merge = false, Task<List<Metadata>> remoteMediaCache = null, DropboxSyncStatus syncStatus = null, bool retry = false, bool rateLimitRetry = false)
        {
            var feedbackHost = SyncManager.SyncFeedbackHost;
            // Up to 8 media downloads and 4 upload session starts may run at once; cts only
            // cancels the remote media listing.
            var downloadSemaphore = new SemaphoreSlim(8);
            var uploadSemaphore = new SemaphoreSlim(4);
            var cts = new CancellationTokenSource();

            try
            {
                // When retry is true the stored entry was removed beforehand, so an interactive
                // sign-in follows either way.
                var accessToken = await GetAccessToken(retry);
                if (retry || accessToken == null)
                {
                    // Sign-in needs a UI; background syncs without one fail instead.
                    if (feedbackHost.UI == null)
                        return SyncResult.Failed;

                    // The PKCE object keeps the code verifier, so the same instance must perform
                    // ProcessCodeFlowAsync below.
                    var pkce = new PKCEOAuthFlow();
                    var authUrlForBrowser = pkce.GetAuthorizeUri(OAuthResponseType.Code,
                        AppKey,
                        CallbackUrl,
                        state: null,
                        forceReapprove: false,
                        disableSignup: false,
                        requireRole: null,
                        forceReauthentication: false,
                        tokenAccessType: TokenAccessType.Online,
                        scopeList: Scopes,
                        includeGrantedScopes: IncludeGrantedScopes.None);

                    // The authenticator returns the callback's query parameters: "code" on
                    // success, "error" and "error_description" otherwise.
                    var result = new WebAuthenticatorResult(await UnifiedAuth.AuthenticateAsync(authUrlForBrowser, CallbackUrl));
                    var code = result.Get("code");

                    if (code != null)
                    {
                        var oauthResponse = await pkce.ProcessCodeFlowAsync(code, AppKey, CallbackUrl, Tools.HttpClient);
                        accessToken = oauthResponse.AccessToken;
                        // Saved under the same key that GetAccessToken reads and that the
                        // auth-error handler removes.
                        await SecureStorage.SetAsync("Dropbox2", JsonSerializer.Serialize(DropboxOAuthReponse.FromSdkResponse(oauthResponse)));
                    }
                    else
                    {
                        var err = result.Get("error");
                        if (err != null)
                        {
                            // A declined consent becomes SyncUserCancelException, which the catch
                            // block turns into disabling sync.
                            if (err == "access_denied") throw new SyncUserCancelException();
                            throw new Exception(result.Get("error_description") ?? err);
                        }
                        else throw new Exception("...");
                    }
                }
                using (var dbx = GetDropboxClient(accessToken))
                {
                    // The media listing is started but not awaited, so it overlaps with the
                    // account and status requests; only the upload path awaits it, and the task is
                    // handed to recursive calls.
                    var cachedRemoteMedia = remoteMediaCache ?? GetRemoteMedia(dbx, cts.Token);
                    await EnsureUserSet(dbx);

                    feedbackHost.ShowMessage(Tools.GetString("DownloadingFileInfo"), "");
                    // A status passed in from a previous call is reused instead of being fetched
                    // again.
                    var currentSyncStatus = syncStatus ?? await GetSyncStatus(dbx);

                    // Upload when forced, or when an automatic sync finds local changes newer than
                    // the remote file.
                    if (syncAction == SyncAction.Upload || (syncAction == SyncAction.None && currentSyncStatus.SyncStatus == SyncStatus.UploadPending))
                    {
                        // If the remote file's ClientModified differs from the cloud timestamp
                        // recorded at the last sync by more than 2 seconds, another device
                        // uploaded in the meantime. For example, recorded 10:00:00 and remote
                        // 10:05:00 give a 5-minute gap, so Sync turns into a download with merge
                        // set, which ends in a merged upload. A merge upload skips this check and
                        // so cannot loop.
                        if (!merge
                            && currentSyncStatus.RemoteFile != null
                            && ((DateTimeOffset)currentSyncStatus.RemoteFile.AsFile.ClientModified - Settings.SyncedTimestampCloud_Dropbox).Duration() > TimeSpan.FromSeconds(2))
                            return await Sync(SyncAction.Download, true, cachedRemoteMedia, currentSyncStatus);

                        // Vacuum yields the ids of the local media, used below to find what to
                        // upload and what to delete remotely.
                        var localMedia = DatabaseHelper.Vacuum();
                        feedbackHost.ShowMessage(Tools.GetString("DownloadingMediaInfo"), "");
                        // The database is compressed and then encrypted; ms is the upload body for
                        // the database file.
                        var bytes = await SyncManager.GetCompressedBytes();
                        var ms = SyncManager.Encrypt(bytes);
                        using (ms)
                        {
                            // The size warning applies only to automatic, non-merge uploads that
                            // would replace an existing remote file; it compares the remote size
                            // with the new encrypted length.
                            if (!merge
                                && currentSyncStatus.RemoteFile != null
                                && syncAction != SyncAction.Upload
                                && SyncManager.ShowSizeWarning((long)currentSyncStatus.RemoteFile.AsFile.Size, ms.Length))
                            {
                                var selected = await SyncManager.ShowUploadWarning(feedbackHost.UI);

                                // Choosing download restarts as a plain download, and None aborts;
                                // any other choice continues the upload.
                                if (selected == SyncAction.Download)
                                    return await Sync(SyncAction.Download, false, cachedRemoteMedia, currentSyncStatus);
                                else if (selected == SyncAction.None)
                                    return SyncResult.Failed;
                            }

                            var remoteMedia = await cachedRemoteMedia;
                            // Only remote names that parse as a Guid count as media, keyed by that
                            // Guid; other files are ignored here and are never deleted.
                            var media = remoteMedia.Where(x => Guid.TryParse(x.Name, out var y)).ToDictionary(x => new Guid(x.Name), y => y);
                            // Only media whose id is missing remotely are uploaded.
                            var dataToUpload = localMedia.Except(media.Keys).ToList();

                            if (dataToUpload.Count > 0)
                            {
                                var uploaded = 0;
                                var error = false;

                                feedbackHost.ShowMessage(Tools.GetString("UploadingMedia"), $"0/{dataToUpload.Count}");

                                // Media rows are pulled lazily through an enumerator, and at most
                                // 200 sessions are started before they are committed together.
                                int batchSize = 200;
                                var mediaEnumerator = DatabaseHelper.GetMediaToUpload(dataToUpload).GetEnumerator();

                                while (true)
                                {
                                    // Maps each session id to its media id and encrypted length;
                                    // the length is the offset the finish call needs.
                                    var uploadMappings = new ConcurrentDictionary<string, Tuple<Guid, long>>();
                                    var tasks = new List<Task>();

                                    // The batch limit is tested before MoveNext, so a full batch
                                    // does not advance the enumerator and drop an item.
                                    for (int i = 1; i <= batchSize && mediaEnumerator.MoveNext(); i++)
                                    {
                                        var diaryMedia = mediaEnumerator.Current;

                                        // Waiting for a slot before checking the error flag means
                                        // a failure in a running task stops new starts; the slot
                                        // taken here is given back because it won't be used.
                                        await uploadSemaphore.WaitAsync();

                                        if (error)
                                        {
                                            uploadSemaphore.Release();
                                            break;
                                        }

                                        tasks.Add(Task.Run(async () =>
                                        {
                                            try
                                            {
                                                using (var encryptedMiStream = SyncManager.Encrypt(diaryMedia.Data))
                                                {
                                                    var encLength = encryptedMiStream.Length;
                                                    // The session is opened with close set and the whole
                                                    // encrypted body in one request, so it can be
                                                    // committed directly by the batch finish.
                                                    var sessionStartResult = await dbx.Files.UploadSessionStartAsync(true, null, null, encryptedMiStream).ConfigureAwait(false);
                                                    uploadMappings[sessionStartResult.SessionId] = Tuple.Create(diaryMedia.DiaryMediaId, encLength);
                                                }
                                            }
                                            catch
                                            {
                                                // Setting the flag stops further starts, and
                                                // rethrowing makes Task.WhenAll fault so the
                                                // exception reaches Sync's catch block.
                                                error = true;
                                                throw;
                                            }
                                            finally
                                            {
                                                uploadSemaphore.Release();
                                            }

                                            // Progress counts only successful starts; Interlocked
                                            // is needed because the tasks run concurrently.
                                            feedbackHost.ShowMessage(Tools.GetString("UploadingMedia"), $"{Interlocked.Increment(ref uploaded)}/{dataToUpload.Count}");
                                        }));
                                    }
                                    await Task.WhenAll(tasks);

                                    // An empty batch means the enumerator is exhausted, which ends
                                    // the loop.
                                    if (uploadMappings.Count == 0)
                                        break;

                                    // Each cursor's offset is the number of bytes sent; a media
                                    // item of 3,000 encrypted bytes gets offset 3000 and is
                                    // committed to MediaFolder plus its Guid.
                                    var finishedArgs = uploadMappings.Select(x => new UploadSessionFinishArg(new UploadSessionCursor(x.Key, (ulong)x.Value.Item2), new CommitInfo(MediaFolder + x.Value.Item1.ToString()))).ToList();
                                    await dbx.Files.UploadSessionFinishBatchV2Async(finishedArgs);
                                }
                            }
                            feedbackHost.ShowMessage(Tools.GetString("UploadingDatabase"), "");

                            // Media are committed before the database, so the remote database
                            // refers only to media already stored. The client_modified value is
                            // the local write time shifted by TimeDiff, the same value recorded as
                            // the cloud timestamp below.
                            await dbx.Files.UploadAsync(FilePath, WriteMode.Overwrite.Instance, autorename: false, currentSyncStatus.DbLastWriteTime - currentSyncStatus.TimeDiff, body: ms);
                            // Remote media whose id is not local are deleted, so local deletions
                            // reach the server.
                            var remoteMediaToRemove = media.Where(x => !localMedia.Contains(x.Key)).ToList(); //two way sync

                            if (remoteMediaToRemove.Count > 0)
                            {
                                feedbackHost.ShowMessage(Tools.GetString("DeletingRemoteMedia"), "");
                                await dbx.Files.DeleteBatchAsync(remoteMediaToRemove.Select(x => new DeleteArg(x.Value.PathLower)));
                            }
                        }
                        // These two timestamps are what GetSyncStatus compares against on the next
                        // run.
                        Settings.SyncedTimestampCloud_Dropbox = currentSyncStatus.DbLastWriteTime - currentSyncStatus.TimeDiff;
                        Settings.SyncedTimestamp_Dropbox = currentSyncStatus.DbLastWriteTime;
                        SyncManager.UploadFinished(merge);
                        // After a merge the local database was changed by the preceding download,
                        // so the caller is told it is new.
                        return merge ? SyncResult.NewDatabase : SyncResult.NoNewDatabase;
                    }
                    else if (syncAction == SyncAction.Download || currentSyncStatus.SyncStatus == SyncStatus.DownloadPending)
                    {
                        feedbackHost.ShowMessage(Tools.GetString("DownloadingDatabase"), "");

                        // The download starts before Vacuum so the transfer overlaps local work;
                        // the size of the existing App.SyncPath file is taken before it is
                        // overwritten.
                        var downloadTask = DownloadFile(dbx, FilePath);
                        var localMedia = DatabaseHelper.Vacuum();
                        var localFileSize = new FileInfo(App.SyncPath).Length;

                        var bytes = await downloadTask;

                        // Null means no remote database, or decryption failed on every attempt;
                        // Sync then uploads instead.
                        if (bytes == null)
                            return await Sync(SyncAction.Upload, merge, cachedRemoteMedia, currentSyncStatus);

                        // Local changes since the last sync turn this download into a merge. For
                        // example, a recorded local sync time of 09:00:00 and a database written
                        // at 09:30:00 differ by more than 2 seconds.
                        if (!merge)
                            merge = ((DateTimeOffset)currentSyncStatus.DbLastWriteTime - Settings.SyncedTimestamp_Dropbox).Duration() > TimeSpan.FromSeconds(2);

                        using (var ms = new MemoryStream(bytes))
                        {
                            // DownloadFile has already decrypted the bytes; here they are
                            // decompressed before the size check.
                            bytes = await SyncManager.Decompress(ms);
                            if (!merge
                                && SyncManager.ShowSizeWarning(localFileSize, bytes.Length))
                            {
                                var selected = await SyncManager.ShowDownloadWarning(feedbackHost.UI);

                                // Upload restarts as a plain upload, None aborts, and any other
                                // choice writes the download.
                                if (selected == SyncAction.Upload)
                                    return await Sync(SyncAction.Upload, false, cachedRemoteMedia, currentSyncStatus);
                                else if (selected == SyncAction.None)
                                    return SyncResult.Failed;
                            }
                            // The download goes to App.SyncPath, not App.DatabasePath; it is
                            // opened below and applied through DatabaseHelper.
                            File.WriteAllBytes(App.SyncPath, bytes);
                        }
                        // A migrated download is uploaded again afterwards, so the remote copy
                        // gets the migrated form.
                        bool migrationNeeded = SyncManager.MigrateIfNeeded();

                        // FullMutex is used because the media callback inserts from several
                        // concurrent tasks on this connection.
                        using (var db = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true))
                        {
                            feedbackHost.ShowMessage(Tools.GetString("ValidatingDatabase"), "");
                            var newMedia = DatabaseHelper.GetNewMedia(db);

                            // Media in the downloaded database but not local are fetched; local
                            // media absent from it are removed.
                            var mediaToDownload = newMedia.Where(x => !localMedia.Contains(x.DiaryMediaId)).ToList();
                            var mediaToRemove = localMedia.Where(x => newMedia.All(y => y.DiaryMediaId != x)).ToList();

                            var originalEntryCount = DatabaseHelper.GetEntryCount();
                            var entryCount = DatabaseHelper.GetEntryCount(db);

                            // A download with fewer entries than the local database asks for
                            // confirmation, unless merging.
                            if (!merge && entryCount < originalEntryCount)
                            {
                                var selected = await SyncManager.ShowFewerEntriesWarning(feedbackHost.UI, entryCount, originalEntryCount);

                                if (selected == SyncAction.Upload)
                                {
                                    // The connection to App.SyncPath is closed before the
                                    // recursive upload starts.
                                    db.Dispose();
                                    return await Sync(SyncAction.Upload, false, cachedRemoteMedia, currentSyncStatus);
                                }
                                else if (selected == SyncAction.None)
                                    return SyncResult.Failed;
                            }

                            // ApplyDownloadedDatabaseAsync returns the updated merge flag and
                            // calls back with a connection and a cancellation source, which shadow
                            // the outer db and cts inside the lambda.
                            merge = await DatabaseHelper.ApplyDownloadedDatabaseAsync(db, mediaToRemove, merge
                                , async (db, cts) =>
                                {
                                    if (mediaToDownload.Count == 0)//a media is saved/deleted while exiting the app causing a sync-> uploads new db version, but system kills app before deleting
                                        return;

                                    List<Task> downloadTasks = new List<Task>();
                                    var downloaded = 0;

                                    feedbackHost.ShowMessage(Tools.GetString("DownloadingMedia"), $"0/{mediaToDownload.Count}");

                                    foreach (var media in mediaToDownload)
                                    {
                                        // Same slot pattern as the upload: once a download has
                                        // failed and cancelled, no new ones start.
                                        await downloadSemaphore.WaitAsync();

                                        if (cts.Token.IsCancellationRequested)
                                        {
                                            downloadSemaphore.Release();
                                            break;
                                        }

                                        downloadTasks.Add(Task.Run(async () =>
                                        {
                                            try
                                            {
                                                // DownloadFile decrypts the media file and returns
                                                // null if it is missing.
                                                media.Data = await DownloadFile(dbx, MediaFolder + media.DiaryMediaId.ToString()).ConfigureAwait(false);

                                                if (!cts.Token.IsCancellationRequested && media.Data != null) /* race condition when another sync just finished */
                                                    db.Insert(media);

                                                // Data is cleared after the insert so the list does
                                                // not keep every media file's bytes in memory.
                                                media.Data = null;

                                                feedbackHost.ShowMessage(Tools.GetString("DownloadingMedia"), $"{Interlocked.Increment(ref downloaded)}/{mediaToDownload.Count}");
                                            }
                                            catch
                                            {
                                                // Cancelling stops the loop and keeps the other
                                                // tasks from inserting; the rethrow faults the
                                                // WhenAll below.
                                                cts.Cancel();
                                                throw;
                                            }
                                            finally
                                            {
                                                downloadSemaphore.Release();
                                            }
                                        }));
                                    }
                                    await Task.WhenAll(downloadTasks).ConfigureAwait(false);
                                });
                        }
                        // After a merge or migration the local database has changed, so its write
                        // time is refreshed and a merge upload follows, skipping the conflict and
                        // size checks.
                        if (merge || migrationNeeded)
                        {
                            currentSyncStatus.DbLastWriteTime = File.GetLastWriteTimeUtc(App.DatabasePath);
                            return await Sync(SyncAction.Upload, true, cachedRemoteMedia, currentSyncStatus);
                        }
                        else
                        {
                            // A plain download records the new local write time and the remote
                            // ClientModified, so the next status check reports Synced.
                            Settings.SyncedTimestamp_Dropbox = File.GetLastWriteTimeUtc(App.DatabasePath);
                            Settings.SyncedTimestampCloud_Dropbox = currentSyncStatus.RemoteFile.AsFile.ClientModified;
                            SyncManager.DownloadFinished();
                        }
                        return SyncResult.NewDatabase;
                    }
                    else
                    {
                        // Neither side has changed since the recorded timestamps.
                        SyncManager.NoActionFinished();
                        return SyncResult.NoSyncNeeded;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is SyncUserCancelException)
                {
                    // A declined sign-in turns Dropbox sync off.
                    Settings.SyncMode = SyncMode.Disabled;
                    return SyncResult.Failed;
                }
                else if (ex is SQLiteException)
                {
                    var error = ex as SQLiteException;
                    // Only a schema-change error gets its own popup; other SQLite errors fall
                    // through to the checks below.
                    if (error.Result == SQLite3.Result.SchemaChngd)
                    {
                        SyncManager.ShowSyncErrorPopup(feedbackHost.UI, error.Message, true);
                        return SyncResult.Failed;
                    }
                }
                // A rejected or expired token clears the stored tokens and user, then reruns once
                // with retry set, which forces a sign-in. The media cache and status are dropped
                // because a different account may sign in.
                if (!retry
                    && (((ex as Dropbox.Api.AuthException)?.ErrorResponse?.IsInvalidAccessToken ?? false) || ((ex as Dropbox.Api.AuthException)?.ErrorResponse?.IsExpiredAccessToken ?? false)))
                {
                    SecureStorage.Remove("Dropbox2");
                    Settings.CloudUser = null;
                    return await Sync(syncAction, merge, null, null, true);
                }
                else if (ex is Dropbox.Api.RateLimitException && !rateLimitRetry)
                {
                    // The first rate limit waits the seconds the server asks for and reruns with
                    // the same arguments; a second one falls through.
                    var rateLimitException = ex as Dropbox.Api.RateLimitException;
                    Tools.LogEvent("dropbox sync rate limited", new Dictionary<string, string> { ["seconds"] = rateLimitException.RetryAfter.ToString() });
                    await Task.Delay(TimeSpan.FromSeconds(rateLimitException.RetryAfter));
                    return await Sync(syncAction, merge, remoteMediaCache, syncStatus, retry, true);
                }
                else if (ex is Dropbox.Api.ApiException<UploadError> && (ex as Dropbox.Api.ApiException<UploadError>).ErrorResponse?.AsPath?.Value?.Reason?.IsInsufficientSpace == true)
                {
                    SyncManager.ShowInsufficientSpaceDialog(feedbackHost);
                    return SyncResult.Failed;
                }
                else if (ex is TaskCanceledException || ex is OperationCanceledException)
                {
                    SyncManager.ShowTimeoutDialog(feedbackHost);
                    return SyncResult.Failed;
                }
                else if (ex.IsSyncInternetProblem())
                {
                    SyncManager.ShowInternetConnectionDialog(feedbackHost, ex);
                    return SyncResult.Failed;
                }
                else
                {
                    // Any remaining exception is handed to SendMailDialog.
                    SyncManager.SendMailDialog(feedbackHost, ex);
                    return SyncResult.Failed;
                }
            }
            finally
            {
                // Cancelling stops a media listing that may still be running when Sync returns;
                // each recursive call disposes its own semaphores.
                cts.Cancel();
                uploadSemaphore.Dispose();
                downloadSemaphore.Dispose();
            }
        }

        /// <summary>
        /// Returns null when nothing is stored. A token is refreshed when forced or when it expires
        /// within 5 minutes; for example, ExpiresAt 12:03 at 12:00 is before 12:05, so it is
        /// refreshed. A failed refresh is ignored and the old token is returned, and if it is
        /// rejected Sync takes the auth-error path.
        /// </summary>
        private static async Task<string> GetAccessToken(bool forceRefreshToken)
        {
            var oAuthResponseJson = await SecureStorage.GetAsync("Dropbox2").ConfigureAwait(false);

            if (oAuthResponseJson != null)
            {
                var oAuthResponse = JsonSerializer.Deserialize<DropboxOAuthReponse>(oAuthResponseJson);

                if (forceRefreshToken || oAuthResponse.ExpiresAt < DateTime.Now.AddMinutes(5))
                {
                    try
                    {
                        var url = "https://api.dropbox.com/oauth2/token?grant_type=refresh_token&refresh_token=" + oAuthResponse.RefreshToken;
                        var responseJson = await (await Tools.HttpClient.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
                        {
                            ["grant_type"] = "refresh_token",
                            ["client_id"] = AppKey,
                            ["refresh_token"] = oAuthResponse.RefreshToken
                        })).ConfigureAwait(false)).EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false);
                        var response = JsonSerializer.Deserialize<DropboxRefreshTokenReponse>(responseJson);
                        oAuthResponse.AccessToken = response.access_token;
                        // expires_in is in seconds, stored as local time to match the DateTime.Now
                        // comparison above.
                        oAuthResponse.ExpiresAt = DateTime.Now.AddSeconds(response.expires_in);
                        await SecureStorage.SetAsync("Dropbox2", JsonSerializer.Serialize(oAuthResponse)).ConfigureAwait(false);
                    }
                    catch { }
                }

                return oAuthResponse.AccessToken;
            }
            return null;
        }

        /// <summary>
        /// The account email is fetched only while Settings.CloudUser is null; the auth-error path
        /// clears it.
        /// </summary>
        private static async Task EnsureUserSet(DropboxClient dbx)
        {
            if (Settings.CloudUser != null)
                return;

            Settings.CloudUser = (await dbx.Users.GetCurrentAccountAsync().ConfigureAwait(false)).Email;
        }

        /// <summary>
        /// Returns the decrypted bytes, or null when the path is not found. If decryption yields
        /// null, the download is repeated up to attempt 5 with delays of 1, 2, 3 and 4 seconds; a
        /// fifth null is returned as is. Other API errors propagate.
        /// </summary>
        private static async Task<byte[]> DownloadFile(DropboxClient dbx, string filePath, int attempt = 1)
        {
            try
            {
                using (var response = await dbx.Files.DownloadAsync(filePath).ConfigureAwait(false))
                {
                    var bytes = await response.GetContentAsByteArrayAsync().ConfigureAwait(false);
                    var decryptedBytes = SyncManager.Decrypt(bytes, mark: true);

                    if (decryptedBytes == null && attempt < 5)
                    {
                        await Task.Delay(1000 * attempt);
                        return await DownloadFile(dbx, filePath, attempt + 1).ConfigureAwait(false);
                    }
                    return decryptedBytes;
                }
            }
            catch (ApiException<DownloadError> ex) when (ex.ErrorResponse.IsPath && ex.ErrorResponse.AsPath.Value.IsNotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Pages through MediaFolder with a limit of 2000 entries per request and follows the
        /// cursor while HasMore is set. Only files are kept. A missing folder gives an empty list,
        /// and cancellation returns what was collected so far.
        /// </summary>
        private static async Task<List<Metadata>> GetRemoteMedia(DropboxClient dbx, CancellationToken cancellationToken)
        {
            var folderEntries = new List<Metadata>();

            try
            {
                ListFolderResult folderInfo = null;
                do
                {
                    folderInfo = await (folderInfo?.Cursor != null ? dbx.Files.ListFolderContinueAsync(folderInfo?.Cursor) : dbx.Files.ListFolderAsync(MediaFolder, false, false, false, false, true, 2000, null, null, true)).ConfigureAwait(false);

                    folderEntries.AddRange(
                        folderInfo.Entries
                            .Where(x => x.IsFile));

                } while (!cancellationToken.IsCancellationRequested && folderInfo.HasMore);
            }
            catch (ApiException<ListFolderError> ex) when (ex.ErrorResponse.IsPath && ex.ErrorResponse.AsPath.Value.IsNotFound)
            {

            }
            return folderEntries;
        }

        /// <summary>
        /// Status-only check used without sign-in: no stored token, or any failure, gives Unknown.
        /// </summary>
        public static async Task<SyncStatus> IsSynced()
        {
            try
            {
                var accessToken = await GetAccessToken(false).ConfigureAwait(false);
                if (accessToken == null)
                    return SyncStatus.Unknown;

                using var dbx = GetDropboxClient(accessToken);
                await EnsureUserSet(dbx).ConfigureAwait(false);

                var syncStatus = await GetSyncStatus(dbx).ConfigureAwait(false);
                return syncStatus.SyncStatus;
            }
            catch
            {
                return SyncStatus.Unknown;
            }
        }

        /// <summary>
        /// Each client gets its own HttpClient with gzip and deflate decompression.
        /// </summary>
        private static DropboxClient GetDropboxClient(string accessToken) => new DropboxClient(
                    accessToken: accessToken,
                    config: new DropboxClientConfig
                    {
                        HttpClient = new HttpClient(handler: new HttpClientHandler
                        {
                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                        })
                    });

        /// <summary>
        /// The remote metadata and the clock difference are fetched concurrently. Upload is pending
        /// if the remote file is missing, or if the install is not fresh, remote ClientModified
        /// plus 2 seconds is before the local write time in server time, and the local write is
        /// more than 0.1 second after the last recorded sync. Otherwise download is pending if
        /// ClientModified minus 2 seconds is after the recorded cloud timestamp; with a recorded
        /// 10:00:00, remote 10:00:01 counts as Synced and 10:00:05 as a download. A null remote
        /// file always takes the first branch, so the second never dereferences null.
        /// </summary>
        private static async Task<DropboxSyncStatus> GetSyncStatus(DropboxClient dbx)
        {
            var syncStatus = SyncStatus.Synced;

            var GetRemoteFileTask = GetRemoteFile(dbx);
            var GetTimeDiffTask = SyncManager.GetTimeDifference();

            await Task.WhenAll(new Task[] { GetRemoteFileTask, GetTimeDiffTask }).ConfigureAwait(false);

            var remoteFile = GetRemoteFileTask.Result;
            var timeDiff = GetTimeDiffTask.Result;

            var dbLastWriteTime = System.IO.File.GetLastWriteTimeUtc(App.DatabasePath);


            if (remoteFile == null || (!SyncManager.IsFreshlyInstalled(dbLastWriteTime) && ((remoteFile.AsFile.ClientModified.AddSeconds(2) < (dbLastWriteTime - timeDiff)) && dbLastWriteTime.AddSeconds(-0.1) > Settings.SyncedTimestamp_Dropbox)))
            {
                syncStatus = SyncStatus.UploadPending;
            }
            else if (((DateTimeOffset)remoteFile.AsFile.ClientModified.AddSeconds(-2)) > Settings.SyncedTimestampCloud_Dropbox)
            {
                syncStatus = SyncStatus.DownloadPending;
            }
            return new DropboxSyncStatus
            {
                RemoteFile = remoteFile,
                DbLastWriteTime = dbLastWriteTime,
                SyncStatus = syncStatus,
                TimeDiff = timeDiff
            };
        }

        /// <summary>
        /// Only a not-found path becomes null; other API errors reach the caller.
        /// </summary>
        private static async Task<Metadata> GetRemoteFile(DropboxClient dbx)
        {
            try
            {
                return (await dbx.Files.GetMetadataAsync(FilePath).ConfigureAwait(false));
            }
            catch (ApiException<GetMetadataError> ex) when (ex.ErrorResponse.IsPath && ex.ErrorResponse.AsPath.Value.IsNotFound)
            {
                return null;
            }
        }
    }
}
