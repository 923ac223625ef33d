/*
 * Synchronizes the local diary database and its media with an app folder on OneDrive through
 * Microsoft Graph, using MSAL for sign-in. Sync gets a token, builds a Graph client and compares
 * remote and local timestamps through GetSyncStatus to choose between upload, download or no
 * action. It calls itself again to switch direction, to merge, to retry with a refreshed token or
 * to retry with a wider scope. Upload sends the encrypted database under a temporary name, uploads
 * missing media, then renames the file and deletes remote media that no longer exist locally.
 * Download replaces the sync file, fetches new media and applies the database, and re-uploads when
 * it merged or migrated.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using MeltaRo;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FileSystemInfo = Microsoft.Graph.FileSystemInfo;

namespace Diarium
{
    public static partial class OneDriveHelper
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Mutable static array: the catch block in Sync can replace element 0, and that change
        /// lasts for every later call in the process.
        /// </summary>
        private static string[] Scopes = new string[] { "Files.ReadWrite.AppFolder" };
        /// <summary>
        /// Static field initializers run in textual order, so Folder is assigned before the three
        /// names below are built from it.
        /// </summary>
        private static string Folder = "";
        /// <summary>
        /// The database is first uploaded under this name and is renamed to FileName only after all
        /// media uploads have finished.
        /// </summary>
        private static string FileNameTemp = $"{Folder}v4_database_temp";
        private static string FileName = $"{Folder}v4_database";
        private static string MediaFolder = $"{Folder}v4_Media/";

        /// <summary>
        /// Returns the outcome of one sync pass. remoteMediaCache and syncStatus let recursive
        /// calls reuse work already done, merge marks a pass that must combine both databases, and
        /// isRetry forces a token refresh and prevents a second retry after an invalid-token error.
        /// </summary>
        public static async Task<SyncResult> Sync(SyncAction syncAction = SyncAction.None, bool merge = false, Task<List<string>> remoteMediaCache = null, OneDriveSyncStatus syncStatus = null, bool isRetry = false)
        {
            var feedbackHost = SyncManager.SyncFeedbackHost;
            // semaphore allows 8 concurrent deletes or media downloads and uploadSemaphore allows
            // 4 concurrent media uploads. Each recursive call creates and disposes its own pair.
            var semaphore = new SemaphoreSlim(8);
            var uploadSemaphore = new SemaphoreSlim(4);
            var cts = new CancellationTokenSource();
            // The caller's status is kept so that the token and scope retries in the catch block
            // fetch a fresh status when none was passed in.
            var originalSyncStatus = syncStatus;
            AuthenticationResult authResult = null;
            try
            {
                IPublicClientApplication clientApp = await GetClientApplicationAsync();
                var account = (await clientApp.GetAccountsAsync()).FirstOrDefault();

                if (account != null)
                {
                    try
                    {
                        // Silent acquisition is forced to refresh on a retry, so a token that
                        // Graph rejected is not taken from the cache again.
                        authResult = await clientApp.AcquireTokenSilent(Scopes, account)
                            .WithForceRefresh(isRetry)
                            .ExecuteAsync();
                    }
                    catch (MsalUiRequiredException)
                    {
                    }
                }

                // Falls back to interactive sign-in when no cached account exists or when silent
                // acquisition needs user interaction.
                if (authResult == null)
                    authResult = await clientApp.AcquireTokenInteractive(Scopes)
                        .WithParentActivityOrWindow(feedbackHost.UI)
                        .ExecuteAsync();

                EnsureUserSet(authResult);

                var graphClient = GetGraphClient(authResult.AccessToken);

                // The remote media listing starts early and runs in the background, and recursive
                // calls receive this task so the folder is listed only once.
                var remoteMediaTask = remoteMediaCache ?? GetRemoteMedia(graphClient, cts.Token);

                feedbackHost.ShowMessage(Tools.GetString("DownloadingFileInfo"), "");
                if (syncStatus == null)
                    syncStatus = await GetSyncStatus(graphClient);

                // Uploads when the caller asked for an upload, or when the status says upload is
                // pending and the caller did not force a download.
                if (syncAction != SyncAction.Download && (syncAction == SyncAction.Upload || syncStatus.SyncStatus == SyncStatus.UploadPending))
                {
                    var remoteFile = syncStatus.RemoteFile;

                    // A remote file whose modified time differs by more than 2 s from the last
                    // synced cloud time was changed elsewhere. For example, last synced 10:00:00
                    // and remote 10:05:00 differ by 5 minutes, so the pass turns into a merging
                    // download instead of overwriting the remote file.
                    if (!merge &&
                        remoteFile != null &&
                        remoteFile.Size > 0 &&
                        (remoteFile.FileSystemInfo.LastModifiedDateTime.Value - Settings.SyncedTimestampCloud_OneDrive).Duration() > TimeSpan.FromSeconds(2))
                    {
                        return await Sync(SyncAction.Download, true, remoteMediaTask, syncStatus);
                    }

                    // Vacuum returns the IDs of local media, which are compared below against the
                    // remote media names.
                    var localMediaIds = DatabaseHelper.Vacuum();

                    feedbackHost.ShowMessage(Tools.GetString("DownloadingMediaInfo"), "");

                    var compressedBytes = await SyncManager.GetCompressedBytes();

                    using (var encryptedStream = SyncManager.Encrypt(compressedBytes))
                    {
                        // The size warning only appears on a plain pending upload. It is skipped
                        // when merging, when the user forced an upload, or when no remote file
                        // exists.
                        if (!merge &&
                            remoteFile != null &&
                            syncAction != SyncAction.Upload &&
                            SyncManager.ShowSizeWarning(remoteFile.Size.Value, encryptedStream.Length))
                        {
                            var option = await SyncManager.ShowUploadWarning(feedbackHost.UI);
                            if (option == SyncAction.Download)
                            {
                                return await Sync(SyncAction.Download, false, remoteMediaTask, syncStatus);
                            }
                            else if (option == SyncAction.None)
                            {
                                return SyncResult.Failed;
                            }
                        }


                        // The database upload starts now and is awaited only after the media
                        // uploads. The rename below then makes it visible under FileName once
                        // every media file is in place.
                        var uploadDBTask = UploadFile(graphClient, FileNameTemp, encryptedStream);

                        var remoteMediaNames = await remoteMediaTask;
                        // Names that are not GUIDs map to Guid.Empty, so they never match a local
                        // ID and are filtered out of the deletion list.
                        var remoteMediaIDs = remoteMediaNames.Select(x => Guid.TryParse(x, out Guid mediaId) ? mediaId : Guid.Empty).ToList();

                        // Media present locally but missing remotely. For example, local {A,B,C}
                        // and remote {B} give {A,C} to upload.
                        var dataToUpload = localMediaIds.Except(remoteMediaIDs).ToList();

                        if (dataToUpload.Count > 0)
                        {
                            var uploaded = 0;
                            var error = false;
                            var uploadTasks = new List<Task>();

                            feedbackHost.ShowMessage(Tools.GetString("UploadingMedia"), $"0/{dataToUpload.Count}");

                            foreach (var media in DatabaseHelper.GetMediaToUpload(dataToUpload))
                            {
                                // The slot is taken before the error check, so the loop waits
                                // while 4 uploads are running. On break the slot is returned
                                // because no task will release it.
                                await uploadSemaphore.WaitAsync();

                                if (error)
                                {
                                    uploadSemaphore.Release();
                                    break;
                                }

                                uploadTasks.Add(Task.Run(
                                    async () =>
                                    {
                                        try
                                        {
                                            using var encryptedMiStream = SyncManager.Encrypt(media.Data);
                                            await UploadFile(graphClient, MediaFolder + media.DiaryMediaId.ToString(), encryptedMiStream);
                                        }
                                        catch
                                        {
                                            // Setting the flag stops the loop from starting new
                                            // uploads. The rethrow makes Task.WhenAll fail and
                                            // sends control to the outer catch.
                                            error = true;
                                            throw;
                                        }
                                        finally
                                        {
                                            uploadSemaphore.Release();
                                        }

                                        // Interlocked is needed because the counter is incremented
                                        // from concurrent tasks.
                                        feedbackHost.ShowMessage(Tools.GetString("UploadingMedia"), $"{Interlocked.Increment(ref uploaded)}/{dataToUpload.Count}");
                                    }
                                ));
                            }

                            await Task.WhenAll(uploadTasks);
                        }

                        feedbackHost.ShowMessage(Tools.GetString("UploadingDatabase"), "");

                        await uploadDBTask;

                        // update last modified date on db, so we can sync against this version

                        var graphRequest = Root(graphClient)
                            .ItemWithPath(FileNameTemp)
                            .Request();

                        // The temporary item is renamed to FileName, replacing any existing file.
                        // Its modified time is set to the local write time converted to cloud
                        // time, which matches the SyncedTimestampCloud_OneDrive value stored
                        // below, so the next status check sees no change.
                        var driveItem = new DriveItem()
                        {
                            Name = Tools.TrimStart(FileName, Folder),
                            FileSystemInfo = new FileSystemInfo()
                            {
                                LastModifiedDateTime = syncStatus.DbLastWriteTime - syncStatus.TimeDiff
                            },
                            AdditionalData = new Dictionary<string, object>()
                            {
                                ["@microsoft.graph.conflictBehavior"] = "replace",
                            },
                        };

                        await graphRequest.UpdateAsync(driveItem);

                        // Remote media with no local counterpart, with unparsable names excluded.
                        // For example, remote {A,B} and local {B} delete only A.
                        var mediaToDelete = remoteMediaIDs.Except(localMediaIds).Where(x => x != Guid.Empty).ToList();

                        if (mediaToDelete.Count > 0)
                        {
                            var deleted = 0;
                            var error = false;
                            var deleteTasks = new List<Task>();

                            feedbackHost.ShowMessage(Tools.GetString("DeletingRemoteMedia"), $"0/{mediaToDelete.Count}");

                            foreach (var media in mediaToDelete)
                            {
                                // The same take-then-check pattern as the uploads, with up to 8
                                // deletes in flight.
                                await semaphore.WaitAsync();

                                if (error)
                                {
                                    semaphore.Release();
                                    break;
                                }

                                deleteTasks.Add(Task.Run(
                                    async () =>
                                    {
                                        try
                                        {
                                            // With i running 1 and 2, each item gets at most two
                                            // delete requests.
                                            for (int i = 1; i < 3; i++)
                                            {
                                                try
                                                {
                                                    await Root(graphClient)
                                                        .ItemWithPath(MediaFolder + media.ToString())
                                                        .Request()
                                                        .DeleteAsync();

                                                    break;
                                                }
                                                catch (ServiceException e)
                                                {
                                                    // Any error other than ItemNotFound is rethrown, and
                                                    // the flag is set at the outer catch.
                                                    if (!e.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                                                        throw;

                                                    // Sometimes if OneDrive's hard drive is busy writing other files, it may return a failure (itemNotFound), 
                                                    // when file is in fact deleted. Let's check to ensure that file delete failed.
                                                    try
                                                    {
                                                        await Root(graphClient)
                                                            .ItemWithPath(MediaFolder + media.ToString())
                                                            .Request()
                                                            .GetAsync();
                                                    }
                                                    catch (ServiceException e2)
                                                    {
                                                        // A second ItemNotFound from the GET confirms the
                                                        // file is gone, so the item counts as deleted.
                                                        if (e2.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                                                            break;

                                                        throw;
                                                    }

                                                    // file exits, lets wait a bit and try again..
                                                    await Task.Delay(5000);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            error = true;
                                            throw;
                                        }
                                        finally
                                        {
                                            semaphore.Release();
                                        }

                                        feedbackHost.ShowMessage(Tools.GetString("DeletingRemoteMedia"), $"{Interlocked.Increment(ref deleted)}/{mediaToDelete.Count}");
                                    }
                                ));
                            }

                            await Task.WhenAll(deleteTasks);
                        }

                        // Both baselines come from the same status, with the cloud value shifted
                        // by the clock difference, so later comparisons in GetSyncStatus line up
                        // with the rename above.
                        Settings.SyncedTimestamp_OneDrive = syncStatus.DbLastWriteTime;
                        Settings.SyncedTimestampCloud_OneDrive = syncStatus.DbLastWriteTime - syncStatus.TimeDiff;

                        SyncManager.UploadFinished(merge);

                        // After a merge the local database holds combined data, so the caller is
                        // told that a new database is in place.
                        return merge ? SyncResult.NewDatabase : SyncResult.NoNewDatabase;
                    }
                }

                List<Guid> localMedia;

                // Downloads when forced or when the status says a download is pending. Otherwise
                // nothing needs syncing.
                if (syncAction == SyncAction.Download || syncStatus.SyncStatus == SyncStatus.DownloadPending)
                {
                    feedbackHost.ShowMessage(Tools.GetString("DownloadingDatabase"), "");

                    // The download runs while Vacuum collects the local media IDs.
                    var remoteFileTask = DownloadFile(graphClient, FileName);

                    localMedia = DatabaseHelper.Vacuum();

                    // The size of the sync file before it is overwritten, used for the size
                    // warning below.
                    long oldSize = new FileInfo(App.SyncPath).Length;

                    var remoteFileBuffer = await remoteFileTask;
                    // When no content comes back, the pass switches to an upload and keeps the
                    // current merge flag.
                    if (remoteFileBuffer == null)
                        return await Sync(SyncAction.Upload, merge, remoteMediaTask, syncStatus);

                    // A local database written more than 2 s away from the last synced local time
                    // has unsynced changes, so the download merges instead of replacing it.
                    if (!merge && (syncStatus.DbLastWriteTime - Settings.SyncedTimestamp_OneDrive).Duration() > TimeSpan.FromSeconds(2))
                        merge = true;

                    // Open the downloaded zip file from OneDrive
                    using var receivedStream = new MemoryStream(remoteFileBuffer);

                    var newDBBytes = await SyncManager.Decompress(receivedStream);

                    // Warns only for a plain replace, comparing the old sync file size with the
                    // decompressed download.
                    if (!merge && SyncManager.ShowSizeWarning(oldSize, newDBBytes.Length))
                    {
                        var opt = await SyncManager.ShowDownloadWarning(feedbackHost.UI);
                        if (opt == SyncAction.Upload)
                        {
                            return await Sync(SyncAction.Upload, false, remoteMediaTask, syncStatus);
                        }
                        else if (opt == SyncAction.None)
                        {
                            return SyncResult.Failed;
                        }
                    }

                    System.IO.File.WriteAllBytes(App.SyncPath, newDBBytes);
                    // Dropping the reference lets the decompressed bytes be collected before media
                    // work begins.
                    newDBBytes = null;
                }
                else
                {
                    SyncManager.NoActionFinished();
                    return SyncResult.NoSyncNeeded;
                }

                // Apply downloaded database if download was needed
                var migrated = SyncManager.MigrateIfNeeded();
                // FullMutex serializes access to the connection, which the media download tasks
                // use concurrently through db.Insert.
                using (var syncDb = new SQLiteConnection(App.SyncPath, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true))
                {
                    feedbackHost.ShowMessage(Tools.GetString("ValidatingDatabase"), "");

                    var newMedia = DatabaseHelper.GetNewMedia(syncDb);
                    // Media referenced by the downloaded database but absent locally are fetched,
                    // and local media it no longer references are deleted. For example, new {A,B}
                    // and local {B,C} download A and delete C.
                    var mediaToDownload = newMedia.Where(x => !localMedia.Contains(x.DiaryMediaId)).ToList();
                    var mediaToDelete = localMedia.Where(x => newMedia.All(y => y.DiaryMediaId != x)).ToList();

                    var currentEntryCount = DatabaseHelper.GetEntryCount();
                    var newEntryCount = DatabaseHelper.GetEntryCount(syncDb);
                    // Warns only when not merging and the download would reduce the entry count.
                    if (!merge && newEntryCount < currentEntryCount)
                    {
                        var option = await SyncManager.ShowFewerEntriesWarning(feedbackHost.UI, newEntryCount, currentEntryCount);
                        if (option == SyncAction.Upload)
                        {
                            // The connection is closed before the recursive upload so the sync
                            // file is not held open while that upload runs.
                            syncDb.Dispose();
                            return await Sync(SyncAction.Upload, false, remoteMediaTask, syncStatus);
                        }
                        else if (option == SyncAction.None)
                        {
                            return SyncResult.Failed;
                        }
                    }

                    // The callback passed to ApplyDownloadedDatabaseAsync, which supplies the
                    // connection and the cancellation source. It downloads media with up to 8 in
                    // parallel, and a single failure cancels the source so the loop stops starting
                    // new downloads.
                    async Task onDownloadMedia(SQLiteConnection db, CancellationTokenSource cts)
                    {
                        if (mediaToDownload.Count == 0)
                            return;

                        var downloadTasks = new List<Task>();

                        var downloaded = 0;
                        feedbackHost.ShowMessage(Tools.GetString("DownloadingMedia"), $"0/{mediaToDownload.Count}");

                        foreach (var media in mediaToDownload)
                        {
                            await semaphore.WaitAsync();

                            if (cts.Token.IsCancellationRequested)
                            {
                                semaphore.Release();
                                break;
                            }

                            downloadTasks.Add(Task.Run(
                                async () =>
                                {
                                    try
                                    {
                                        // After the insert, Data is cleared so that media bytes are
                                        // not kept in memory.
                                        media.Data = await DownloadFile(graphClient, MediaFolder + media.DiaryMediaId.ToString());

                                        // Rows are inserted only while not cancelled and only when
                                        // content arrived. A null download is skipped without an
                                        // insert.
                                        if (!cts.Token.IsCancellationRequested && media.Data != null)
                                            db.Insert(media);

                                        media.Data = null;

                                        feedbackHost.ShowMessage(Tools.GetString("DownloadingMedia"), $"{Interlocked.Increment(ref downloaded)}/{mediaToDownload.Count}");
                                    }
                                    catch
                                    {
                                        cts.Cancel();
                                        throw;
                                    }
                                    finally
                                    {
                                        semaphore.Release();
                                    }
                                }));
                        }

                        await Task.WhenAll(downloadTasks).ConfigureAwait(false);
                    }

                    // The apply step returns the merge flag to use from here on.
                    merge = await DatabaseHelper.ApplyDownloadedDatabaseAsync(syncDb, mediaToDelete, merge, onDownloadMedia);
                }

                if (merge || migrated)
                {
                    // Merged or migrated data must go back to OneDrive. The local write time is
                    // refreshed so the upload pass stamps the remote file with the current
                    // version.
                    syncStatus.DbLastWriteTime = System.IO.File.GetLastWriteTimeUtc(App.DatabasePath);

                    // Upload Db once more to onedrive
                    return await Sync(SyncAction.Upload, true, remoteMediaTask, syncStatus);
                }
                else
                {
                    // A plain download: both baselines are set to the versions now in place, so
                    // the next status check reports Synced.
                    Settings.SyncedTimestamp_OneDrive = System.IO.File.GetLastWriteTimeUtc(App.DatabasePath);
                    var remoteFile = syncStatus.RemoteFile;
                    Settings.SyncedTimestampCloud_OneDrive = remoteFile.FileSystemInfo.LastModifiedDateTime.Value;

                    SyncManager.DownloadFinished();

                    return SyncResult.NewDatabase;
                }
            }
            catch (Exception e)
            {
                // The order of these checks matters. User cancellation or denied consent turns
                // sync off instead of showing an error.
                if (e is SyncUserCancelException ||
                    (e as MsalException)?.ErrorCode == MsalError.AuthenticationCanceledError ||
                    (e as MsalException)?.ErrorCode == MsalError.AccessDenied)
                {
                    Settings.SyncMode = SyncMode.Disabled;
                    return SyncResult.Failed;
                }
                else if (e is SQLiteException se && se.Result == SQLite.SQLite3.Result.SchemaChngd)
                {
                    SyncManager.ShowSyncErrorPopup(feedbackHost.UI, se.Message, true);
                    return SyncResult.Failed;
                }
                else if (!isRetry && (e as ServiceException)?.IsMatch("InvalidAuthenticationToken") == true)
                {
                    return await Sync(syncAction, merge, remoteMediaCache, originalSyncStatus, true);
                }
                else if (e is ServiceException serviceException && serviceException.IsMatch(GraphErrorCode.QuotaLimitReached.ToString()))
                {
                    SyncManager.ShowInsufficientSpaceDialog(feedbackHost);
                    return SyncResult.Failed;
                }
                else if (e is OperationCanceledException ||
                            (e as ServiceException)?.IsMatch(GraphErrorCode.Timeout.ToString()) == true ||
                            (e as ServiceException)?.InnerException is OperationCanceledException or TimeoutException ||
                            (e as MsalServiceException)?.ErrorCode == "request_timeout")
                {
                    SyncManager.ShowTimeoutDialog(feedbackHost);
                    return SyncResult.Failed;
                }
                else if (e is MsalServiceException msalException && msalException.ErrorCode == "invalid_client" && msalException.Message.Contains("AADSTS650051"))
                {
                    SyncManager.ShowSyncErrorPopup(feedbackHost.UI, "Unable to use this OneDrive for Business account. Please use a personal OneDrive account.", false);
                    Settings.SyncMode = SyncMode.Disabled;
                    return SyncResult.Failed;
                }

                // Any tenant ID that is present and differs from the fixed value counts as
                // OneDrive for Business here.
                var isOneDriveForBusiness = authResult?.TenantId != null && authResult.TenantId != "9188040d-6c67-4c5b-b112-36a304b66dad";

                // OneDrive for Business
                if (isOneDriveForBusiness &&
                    e is ServiceException graphException &&
                    Scopes[0] != "Files.ReadWrite.All" &&
                    graphException.IsMatch(GraphErrorCode.AccessDenied.ToString()))
                {
                    Tools.LogEvent("adding readwrite.all scope");
                    Scopes[0] = "Files.ReadWrite.All";
                    return await Sync(syncAction, merge, remoteMediaCache, originalSyncStatus);
                }

                // Access is still denied after the scope change, or for a personal account, so the
                // error is logged and sync is disabled.
                if ((e as ServiceException)?.IsMatch(GraphErrorCode.AccessDenied.ToString()) == true)
                {
                    Tools.LogException(e, new Dictionary<string, string>() { { "isOneDriveForBusiness", isOneDriveForBusiness.ToString() } });
                    SyncManager.ShowSyncErrorPopup(feedbackHost.UI, "Unable to access OneDrive. Please make sure you have access to your OneDrive.", false);
                    Settings.SyncMode = SyncMode.Disabled;
                    return SyncResult.Failed;
                }

                // Errors that reach this point are shown either as a connectivity dialog or as a
                // report dialog.
                if (Tools.IsSyncInternetProblem(e))
                    SyncManager.ShowInternetConnectionDialog(feedbackHost, e);
                else
                    SyncManager.SendMailDialog(feedbackHost, e);

                return SyncResult.Failed;
            }
            finally
            {
                // Cancelling stops background work tied to the token, such as the remote media
                // listing, before the semaphores are disposed.
                cts.Cancel();

                uploadSemaphore.Dispose();
                semaphore.Dispose();
            }
        }

        /// <summary>
        /// 4194304 bytes is 4 × 1024 × 1024, the size above which UploadFile uses an upload
        /// session.
        /// </summary>
        private const int m_SMALL_FILE_SIZE = 4194304; // 4 MB

        /// <summary>
        /// All item paths in this class are resolved against the app folder special root.
        /// </summary>
        private static IDriveItemRequestBuilder Root(GraphServiceClient graphClient)
        {
            return graphClient.Me.Drive.Special.AppRoot;
        }

        /// <summary>
        /// A new client application is built on every call. The awaited completed task makes no
        /// real asynchronous wait.
        /// </summary>
        private static async Task<IPublicClientApplication> GetClientApplicationAsync()
        {
            var clientApp = PublicClientApplicationBuilder.Create(ClientId)
                .WithHttpClientFactory(new MsalHttpClientFactory())
                .Build();

            await Task.CompletedTask;
            return clientApp;
        }

        /// <summary>
        /// The access token is captured once, and every request from this client carries it as a
        /// Bearer header.
        /// </summary>
        public static GraphServiceClient GetGraphClient(string accessToken)
        {
            return new GraphServiceClient(
                new DelegateAuthenticationProvider((reqMsg) =>
                {
                    reqMsg.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    return Task.CompletedTask;
                }), null);
        }

        /// <summary>
        /// Rewinds the stream before sending. An upload session is used when metadata is supplied
        /// or the stream exceeds 4 MB, and a single PUT is used otherwise.
        /// </summary>
        private static async Task UploadFile(GraphServiceClient graphClient, string filePath, MemoryStream stream, FileSystemInfo fileSystemInfo = null)
        {
            stream.Position = 0;

            if (fileSystemInfo != null || stream.Length > m_SMALL_FILE_SIZE)
            {
                // File is > 4 MB use chunked upload.

                try
                {
                    var uploadSession = await Root(graphClient)
                        .ItemWithPath(filePath)
                        .CreateUploadSession(fileSystemInfo == null ? null : new DriveItemUploadableProperties() { FileSystemInfo = fileSystemInfo })
                        .Request()
                        .PostAsync().ConfigureAwait(false);

                    // Passes -1 as the slice size, then uploads with no progress reporter and 3 as
                    // the try count.
                    var uploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, -1, graphClient);

                    await uploadTask.UploadAsync(null, 3).ConfigureAwait(false);
                }
                catch (ServiceException e) when (stream.Length < m_SMALL_FILE_SIZE && e.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                {
                    // Observed that upload fails occationally with itemnotfound as you dont seem to be able to overwrite an item with an upload session?
                    // We try again with a small file upload instead (no upload session). Which works more reliably.

                    stream.Position = 0;
                    // Fallback for a small stream with metadata: after a 3 s pause the content is
                    // PUT directly and the file system info is applied with a separate update.
                    await Task.Delay(3000).ConfigureAwait(false);

                    await Root(graphClient)
                        .ItemWithPath(filePath)
                        .Content.Request()
                        .PutAsync<DriveItem>(stream)
                        .ConfigureAwait(false);

                    await Root(graphClient)
                        .ItemWithPath(filePath)
                        .Request()
                        .UpdateAsync(new DriveItem() { FileSystemInfo = fileSystemInfo })
                        .ConfigureAwait(false);

                    Tools.LogEvent("Recovered from ItemNotFound exception");
                }
            }
            else
            {
                await Root(graphClient)
                    .ItemWithPath(filePath)
                    .Content.Request()
                    .PutAsync<DriveItem>(stream)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Signs out by removing the first cached account. MSAL errors during removal are ignored.
        /// </summary>
        public static async Task ClearCachedAuthTokenAsync()
        {
            var clientApp = await GetClientApplicationAsync().ConfigureAwait(false);
            var account = (await clientApp.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
            if (account != null)
            {
                try
                {
                    await clientApp.RemoveAsync(account).ConfigureAwait(false);
                }
                catch (MsalException)
                {
                }
            }
        }

        /// <summary>
        /// True when any account is cached, meaning there is something to clear.
        /// </summary>
        public static async Task<bool> CanClearCachedAuthTokenAsync()
        {
            var clientApp = await GetClientApplicationAsync().ConfigureAwait(false);
            var accounts = await clientApp.GetAccountsAsync().ConfigureAwait(false);
            return accounts.Any();
        }

        /// <summary>
        /// Stores the account's user name only when no cloud user is set yet. An existing value is
        /// never overwritten.
        /// </summary>
        private static void EnsureUserSet(AuthenticationResult authResult)
        {
            if (Settings.CloudUser != null)
            {
                return;
            }

            Settings.CloudUser = authResult.Account.Username;
        }

        /// <summary>
        /// Uses silent authentication only, so it never prompts. Any failure, including a missing
        /// account, reports Unknown.
        /// </summary>
        public static async Task<SyncStatus> IsSynced()
        {
            try
            {
                var clientApplication = await GetClientApplicationAsync().ConfigureAwait(false);
                var account = (await clientApplication.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
                if (account == null)
                {
                    return SyncStatus.Unknown;
                }

                var authResult = await clientApplication.AcquireTokenSilent(Scopes, account).ExecuteAsync().ConfigureAwait(false);

                EnsureUserSet(authResult);

                var graphClient = GetGraphClient(authResult.AccessToken);

                var syncStatus = await GetSyncStatus(graphClient).ConfigureAwait(false);
                return syncStatus.SyncStatus;
            }
            catch
            {
            }

            return SyncStatus.Unknown;
        }

        /// <summary>
        /// Adds the remote database item to the shared status so that Sync can read its size and
        /// modified time.
        /// </summary>
        public class OneDriveSyncStatus : CloudSyncStatus
        {
            public DriveItem RemoteFile { get; set; }
        }

        /// <summary>
        /// Fetches the remote item and the clock difference concurrently, then classifies the
        /// state.
        /// </summary>
        private static async Task<OneDriveSyncStatus> GetSyncStatus(GraphServiceClient graphClient)
        {
            var syncStatus = SyncStatus.Synced;

            var GetRemoteFileTask = GetRemoteFile(graphClient);

            var GetTimeDiffTask = SyncManager.GetTimeDifference();

            await Task.WhenAll(GetRemoteFileTask, GetTimeDiffTask).ConfigureAwait(false);

            var remoteFile = GetRemoteFileTask.Result;
            var timeDiff = GetTimeDiffTask.Result;

            var localTime = System.IO.File.GetLastWriteTimeUtc(App.DatabasePath);
            // Upload is pending when the remote file is missing or empty. It is also pending when,
            // for a database that is not freshly installed, the remote file is more than 2 s older
            // than the local write time in cloud time and the local file changed after the last
            // sync. For example, local 12:00:10 with a 5 s difference gives 12:00:05, and remote
            // 12:00:00 plus 2 s is earlier, so an upload is pending.
            if (remoteFile == null ||
                remoteFile.Size == 0 ||
                (!SyncManager.IsFreshlyInstalled(localTime) &&
                remoteFile.FileSystemInfo.LastModifiedDateTime.Value.AddSeconds(2) < localTime - timeDiff &&
                localTime.AddSeconds(-0.1) > Settings.SyncedTimestamp_OneDrive))
            {
                syncStatus = SyncStatus.UploadPending;
            }
            else if (remoteFile.FileSystemInfo.LastModifiedDateTime.Value.AddSeconds(-2) > Settings.SyncedTimestampCloud_OneDrive)
            {
                syncStatus = SyncStatus.DownloadPending;
            }

            return new OneDriveSyncStatus() { RemoteFile = remoteFile, DbLastWriteTime = localTime, SyncStatus = syncStatus, TimeDiff = timeDiff };
        }

        private static async Task<DriveItem> GetRemoteFile(GraphServiceClient graphClient)
        {
            try
            {
                // Requests only the fields used by GetSyncStatus and Sync.
                return await Root(graphClient)
                    .ItemWithPath(FileName)
                    .Request()
                    .Select("fileSystemInfo,size")
                    .GetAsync()
                    .ConfigureAwait(false);
            }
            catch (ServiceException e) when (e.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
            {
                // invoke a dummy call to ensure  that the account is actually created on the cloud.. for a fresh container.
                try
                {
                    // ItemNotFound yields null after a request to the app root. Errors from that
                    // request are ignored, and any other error from the first request propagates.
                    await Root(graphClient)
                    .Request()
                    .GetAsync()
                    .ConfigureAwait(false);
                }
                catch { }

                return null;
            }
        }
    }
}
