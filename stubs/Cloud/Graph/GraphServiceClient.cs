// Stand-in for the Microsoft Graph .NET SDK 4.x (Microsoft.Graph with its Core; v4 cannot be restored
// here): the client, its authentication provider, errors, and the OneDrive request builders the app
// calls. The app folder (me/drive/special/approot) is DataDirectory/cloud/onedrive; an item's
// fileSystemInfo.lastModifiedDateTime is its file's write time, in whole seconds. Every request first
// lets the app's provider set the bearer token and checks it with the stand-in sign-in service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Cloud;

namespace Microsoft.Graph
{
    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate;

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            this.authenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticateRequestAsyncDelegate?.Invoke(request) ?? Task.CompletedTask;
        }
    }

    /// <summary>The HTTP stack the SDK would send with; the stand-in answers without one.</summary>
    public interface IHttpProvider
    {
    }

    /// <summary>
    /// Empty here, unlike the SDK's IBaseClient, which exposes the client's BaseUrl,
    /// AuthenticationProvider and HttpProvider.
    /// </summary>
    public interface IBaseClient
    {
    }

    public class GraphServiceClient : IBaseClient
    {
        private const string BaseUrl = "https://graph.microsoft.com/v1.0/";
        private readonly IAuthenticationProvider authenticationProvider;

        /// <summary>
        /// The httpProvider argument is ignored here; in the SDK it is the HTTP stack that sends
        /// each request.
        /// </summary>
        public GraphServiceClient(IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
        {
            this.authenticationProvider = authenticationProvider;
        }

        public UserRequestBuilder Me => new UserRequestBuilder(this);

        /// <summary>
        /// Sends one request: the provider sets its Authorization header, the token is checked, then
        /// the work runs on the thread pool, so the call completes later as a network call does.
        /// </summary>
        internal async Task<T> SendAsync<T>(HttpMethod method, string url, Func<T> work)
        {
            using (var request = new HttpRequestMessage(method, BaseUrl + url))
            {
                if (authenticationProvider != null)
                {
                    await authenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                }
                var authorization = request.Headers.Authorization;
                if (authorization == null || string.IsNullOrEmpty(authorization.Parameter))
                {
                    throw new ServiceException("InvalidAuthenticationToken", "Access token is empty.", HttpStatusCode.Unauthorized);
                }
                if (!string.Equals(authorization.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase) || !MicrosoftAccount.IsValid(authorization.Parameter))
                {
                    throw new ServiceException("InvalidAuthenticationToken", "Access token has expired or is not yet valid.", HttpStatusCode.Unauthorized);
                }
            }
            return await Task.Run(work).ConfigureAwait(false);
        }
    }

    public class ServiceException : Exception
    {
        internal ServiceException(string code, string message, HttpStatusCode statusCode) : base($"Code: {code}\nMessage: {message}")
        {
            Code = code;
            StatusCode = statusCode;
        }

        internal string Code { get; }

        internal HttpStatusCode StatusCode { get; }

        public bool IsMatch(string errorCode)
        {
            return string.Equals(Code, errorCode, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Only four of the SDK's error codes are defined in this stub; the SDK's enum has many more.
    /// </summary>
    public enum GraphErrorCode
    {
        AccessDenied,
        ItemNotFound,
        QuotaLimitReached,
        Timeout,
    }

    /// <summary>
    /// Only four of the SDK's DriveItem properties exist here; there is no Id, File, Folder or
    /// ParentReference.
    /// </summary>
    public class DriveItem
    {
        public string Name { get; set; }

        public long? Size { get; set; }

        public FileSystemInfo FileSystemInfo { get; set; }

        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class FileSystemInfo
    {
        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }

    /// <summary>
    /// Only FileSystemInfo is defined here; the SDK's class also has Name, Description and
    /// FileSize.
    /// </summary>
    public class DriveItemUploadableProperties
    {
        public FileSystemInfo FileSystemInfo { get; set; }
    }

    public class UploadSession
    {
        internal UploadSession(string uploadUrl)
        {
            UploadUrl = uploadUrl;
        }

        public string UploadUrl { get; }
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;

        internal UserRequestBuilder(GraphServiceClient client)
        {
            this.client = client;
        }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(client);

        public TodoRequestBuilder Todo => new TodoRequestBuilder(client);
    }

    public class DriveRequestBuilder
    {
        private readonly GraphServiceClient client;

        internal DriveRequestBuilder(GraphServiceClient client)
        {
            this.client = client;
        }

        public DriveSpecialCollectionRequestBuilder Special => new DriveSpecialCollectionRequestBuilder(client);
    }

    public class DriveSpecialCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;

        internal DriveSpecialCollectionRequestBuilder(GraphServiceClient client)
        {
            this.client = client;
        }

        /// <summary>The app's own folder, made on first use.</summary>
        public IDriveItemRequestBuilder AppRoot => new DriveItemRequestBuilder(client, string.Empty);
    }

    public interface IDriveItemRequestBuilder
    {
        IDriveItemRequestBuilder ItemWithPath(string path);

        DriveItemRequest Request();

        DriveItemContentRequestBuilder Content { get; }

        DriveItemCreateUploadSessionRequestBuilder CreateUploadSession(DriveItemUploadableProperties item = null);

        DriveItemChildrenCollectionRequestBuilder Children { get; }
    }

    /// <summary>An item addressed by its path below the app folder ("" is the app folder itself).</summary>
    internal class DriveItemRequestBuilder : IDriveItemRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string path;

        public DriveItemRequestBuilder(GraphServiceClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        public IDriveItemRequestBuilder ItemWithPath(string path)
        {
            return new DriveItemRequestBuilder(client, string.Join("/", (this.path + "/" + path).Split('/', StringSplitOptions.RemoveEmptyEntries)));
        }

        public DriveItemRequest Request() => new DriveItemRequest(client, path);

        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(client, path);

        public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession(DriveItemUploadableProperties item = null) => new DriveItemCreateUploadSessionRequestBuilder(client, path, item);

        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(client, path);
    }

    public class DriveItemRequest
    {
        private readonly GraphServiceClient client;
        private readonly string path;
        private string[] select;

        internal DriveItemRequest(GraphServiceClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        /// <summary>Only the listed properties (e.g. "fileSystemInfo,size") come back.</summary>
        public DriveItemRequest Select(string value)
        {
            select = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return this;
        }

        public Task<DriveItem> GetAsync()
        {
            return client.SendAsync(HttpMethod.Get, OneDrive.Url(path), () => OneDrive.ToDriveItem(OneDrive.Existing(path), select));
        }

        /// <summary>
        /// Renames the item when Name differs (a taken name follows the item's
        /// "@microsoft.graph.conflictBehavior": replace, rename, or by default fail) and sets
        /// fileSystemInfo.lastModifiedDateTime when given.
        /// </summary>
        public Task<DriveItem> UpdateAsync(DriveItem driveItem)
        {
            return client.SendAsync(new HttpMethod("PATCH"), OneDrive.Url(path), () =>
            {
                var source = OneDrive.Existing(path);
                var target = source;
                if (driveItem.Name != null && driveItem.Name != System.IO.Path.GetFileName(source))
                {
                    if (path.Length == 0 || driveItem.Name.Contains('/'))
                    {
                        throw new ServiceException("invalidRequest", "The name is not valid for this item.", HttpStatusCode.BadRequest);
                    }
                    var folder = System.IO.Path.GetDirectoryName(source);
                    target = CloudFolder.Resolve(folder, driveItem.Name);
                    if (OneDrive.Exists(target) && !string.Equals(target, source, StringComparison.Ordinal))
                    {
                        object behaviour = null;
                        driveItem.AdditionalData?.TryGetValue("@microsoft.graph.conflictBehavior", out behaviour);
                        switch ((behaviour as string ?? "fail").ToLowerInvariant())
                        {
                            case "replace":
                                OneDrive.Delete(target);
                                break;
                            case "rename":
                                target = OneDrive.FreeName(folder, driveItem.Name);
                                break;
                            default:
                                throw new ServiceException("nameAlreadyExists", "The specified item name already exists.", HttpStatusCode.Conflict);
                        }
                    }
                    else
                    {
                        target = System.IO.Path.Combine(folder, driveItem.Name);
                    }
                    if (Directory.Exists(source))
                    {
                        Directory.Move(source, target);
                    }
                    else
                    {
                        File.Move(source, target);
                    }
                }
                if (driveItem.FileSystemInfo?.LastModifiedDateTime is DateTimeOffset modified)
                {
                    OneDrive.SetModified(target, modified);
                }
                return OneDrive.ToDriveItem(target, null);
            });
        }

        public Task DeleteAsync()
        {
            return client.SendAsync(HttpMethod.Delete, OneDrive.Url(path), () =>
            {
                if (path.Length == 0)
                {
                    throw new ServiceException("accessDenied", "The app folder cannot be deleted.", HttpStatusCode.Forbidden);
                }
                OneDrive.Delete(OneDrive.Existing(path));
                return true;
            });
        }
    }

    public class DriveItemContentRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string path;

        internal DriveItemContentRequestBuilder(GraphServiceClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        public DriveItemContentRequest Request() => new DriveItemContentRequest(client, path);
    }

    public class DriveItemContentRequest
    {
        private readonly GraphServiceClient client;
        private readonly string path;

        internal DriveItemContentRequest(GraphServiceClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        /// <summary>The file's content.</summary>
        public Task<Stream> GetAsync()
        {
            return client.SendAsync<Stream>(HttpMethod.Get, OneDrive.Url(path) + "/content", () =>
            {
                var file = OneDrive.Existing(path);
                if (Directory.Exists(file))
                {
                    throw new ServiceException("itemNotFound", "The item is a folder and has no content.", HttpStatusCode.NotFound);
                }
                return new MemoryStream(File.ReadAllBytes(file));
            });
        }

        /// <summary>Writes the stream as the file's content, replacing any file there; its modified time becomes now.</summary>
        public Task<T> PutAsync<T>(Stream content) where T : DriveItem
        {
            var data = OneDrive.ReadAll(content);
            return client.SendAsync(HttpMethod.Put, OneDrive.Url(path) + "/content", () =>
            {
                var file = OneDrive.Writable(path, data.Length);
                CloudFolder.WriteFile(file, data, CloudFolder.ToSeconds(DateTime.UtcNow));
                return (T)OneDrive.ToDriveItem(file, null);
            });
        }
    }

    public class DriveItemCreateUploadSessionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string path;
        private readonly DriveItemUploadableProperties item;

        internal DriveItemCreateUploadSessionRequestBuilder(GraphServiceClient client, string path, DriveItemUploadableProperties item)
        {
            this.client = client;
            this.path = path;
            this.item = item;
        }

        public DriveItemCreateUploadSessionRequest Request() => new DriveItemCreateUploadSessionRequest(client, path, item);
    }

    public class DriveItemCreateUploadSessionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string path;
        private readonly DriveItemUploadableProperties item;

        internal DriveItemCreateUploadSessionRequest(GraphServiceClient client, string path, DriveItemUploadableProperties item)
        {
            this.client = client;
            this.path = path;
            this.item = item;
        }

        /// <summary>Opens a session that takes the file in slices at its upload address, which needs no token.</summary>
        public Task<UploadSession> PostAsync()
        {
            return client.SendAsync(HttpMethod.Post, OneDrive.Url(path) + "/createUploadSession", () =>
            {
                if (path.Length == 0)
                {
                    throw new ServiceException("invalidRequest", "The app folder cannot be uploaded to.", HttpStatusCode.BadRequest);
                }
                var id = OneDrive.OpenSession(path, item?.FileSystemInfo?.LastModifiedDateTime);
                return new UploadSession(OneDrive.UploadHost + id);
            });
        }
    }

    /// <summary>Uploads a stream through an upload session in slices, then commits the file.</summary>
    public class LargeFileUploadTask<T>
    {
        private const int SliceUnit = 320 * 1024;
        private readonly UploadSession uploadSession;
        private readonly Stream uploadStream;
        private readonly int maxSliceSize;

        /// <summary>
        /// baseClient is ignored here, where the SDK sends the slices through it; this stub hands
        /// them straight to the on-disk OneDrive instead.
        /// </summary>
        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = -1, IBaseClient baseClient = null)
        {
            this.uploadSession = uploadSession;
            this.uploadStream = uploadStream;
            // -1 picks the default of 5 MiB; a slice is always a multiple of 320 KiB.
            this.maxSliceSize = maxSliceSize < 0 ? 5 * 1024 * 1024 : Math.Max(SliceUnit, maxSliceSize - maxSliceSize % SliceUnit);
        }

        /// <summary>A slice that fails to be written is tried again, up to maxTries times in all.</summary>
        public Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            var id = uploadSession.UploadUrl.Substring(OneDrive.UploadHost.Length);
            return Task.Run(() =>
            {
                var buffer = new byte[maxSliceSize];
                long sent = 0;
                int read;
                while ((read = ReadSlice(buffer)) > 0)
                {
                    for (var attempt = 1; ; attempt++)
                    {
                        try
                        {
                            OneDrive.AppendToSession(id, sent, buffer.AsSpan(0, read));
                            break;
                        }
                        catch (IOException) when (attempt < maxTries)
                        {
                        }
                    }
                    sent += read;
                    progress?.Report(sent);
                }
                OneDrive.CommitSession(id);
                return new UploadResult<T>();
            });
        }

        private int ReadSlice(byte[] buffer)
        {
            var total = 0;
            int read;
            while (total < buffer.Length && (read = uploadStream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }

    /// <summary>
    /// Empty here, unlike the SDK's UploadResult, which reports UploadSucceeded and the uploaded
    /// item as ItemResponse, so callers get neither from this stub.
    /// </summary>
    public class UploadResult<T>
    {
        internal UploadResult()
        {
        }
    }

    public class DriveItemChildrenCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string path;

        internal DriveItemChildrenCollectionRequestBuilder(GraphServiceClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        /// <summary>The service gives the children in pages of 200.</summary>
        public DriveItemChildrenCollectionRequest Request() => new DriveItemChildrenCollectionRequest(client, path, 0, 200);
    }

    public class DriveItemChildrenCollectionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string path;
        private readonly int skip;
        private readonly int top;

        internal DriveItemChildrenCollectionRequest(GraphServiceClient client, string path, int skip, int top)
        {
            this.client = client;
            this.path = path;
            this.skip = skip;
            this.top = top;
        }

        public Task<DriveItemChildrenCollectionPage> GetAsync()
        {
            return client.SendAsync(HttpMethod.Get, OneDrive.Url(path) + "/children", () =>
            {
                var folder = OneDrive.Existing(path);
                var children = Directory.Exists(folder)
                    ? Directory.EnumerateFileSystemEntries(folder).OrderBy(e => e, StringComparer.OrdinalIgnoreCase).ToList()
                    : new List<string>();
                var page = new DriveItemChildrenCollectionPage();
                page.AddRange(children.Skip(skip).Take(top).Select(c => OneDrive.ToDriveItem(c, null)));
                if (skip + top < children.Count)
                {
                    page.NextPageRequest = new DriveItemChildrenCollectionRequest(client, path, skip + top, top);
                }
                return page;
            });
        }
    }

    public class DriveItemChildrenCollectionPage : List<DriveItem>
    {
        /// <summary>The request for the next page, or null on the last one.</summary>
        public DriveItemChildrenCollectionRequest NextPageRequest { get; internal set; }
    }
}

namespace Cloud
{
    /// <summary>The stand-in OneDrive: the app folder's items on disk and the open upload sessions.</summary>
    internal static class OneDrive
    {
        public const string UploadHost = "https://api.onedrive.com/rup/";
        private const string Service = "onedrive";

        public static string Root => CloudFolder.Root(Service);

        private static string Sessions
        {
            get
            {
                var dir = Path.Combine(CloudFolder.Records(Service), "sessions");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Url(string path) => "me/drive/special/approot" + (path.Length == 0 ? string.Empty : ":/" + path + ":");

        public static bool Exists(string fullPath) => File.Exists(fullPath) || Directory.Exists(fullPath);

        /// <summary>The item's place on disk; itemNotFound when nothing is there.</summary>
        public static string Existing(string path)
        {
            var fullPath = CloudFolder.Resolve(Root, path);
            if (!Exists(fullPath))
            {
                throw new Microsoft.Graph.ServiceException("itemNotFound", "The resource could not be found.", HttpStatusCode.NotFound);
            }
            return fullPath;
        }

        /// <summary>Where new content for path goes; its folders are made, a folder in the way or no space left fails.</summary>
        public static string Writable(string path, long length)
        {
            if (path.Length == 0)
            {
                throw new Microsoft.Graph.ServiceException("invalidRequest", "The app folder has no content.", HttpStatusCode.BadRequest);
            }
            var fullPath = CloudFolder.Resolve(Root, path);
            if (Directory.Exists(fullPath))
            {
                throw new Microsoft.Graph.ServiceException("nameAlreadyExists", "A folder with this name already exists.", HttpStatusCode.Conflict);
            }
            if (!CloudFolder.HasSpace(Root, length))
            {
                throw new Microsoft.Graph.ServiceException("quotaLimitReached", "Insufficient Space Available.", HttpStatusCode.InsufficientStorage);
            }
            return fullPath;
        }

        public static void Delete(string fullPath)
        {
            if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, true);
            }
            else
            {
                File.Delete(fullPath);
            }
        }

        /// <summary>"name 1.ext", "name 2.ext", ... the first one not taken in folder.</summary>
        public static string FreeName(string folder, string name)
        {
            var stem = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name);
            for (var n = 1; ; n++)
            {
                var candidate = Path.Combine(folder, $"{stem} {n}{extension}");
                if (!Exists(CloudFolder.Resolve(folder, Path.GetFileName(candidate))))
                {
                    return candidate;
                }
            }
        }

        public static void SetModified(string fullPath, DateTimeOffset modified)
        {
            var utc = CloudFolder.ToSeconds(modified.UtcDateTime);
            if (Directory.Exists(fullPath))
            {
                Directory.SetLastWriteTimeUtc(fullPath, utc);
            }
            else
            {
                File.SetLastWriteTimeUtc(fullPath, utc);
            }
        }

        public static Microsoft.Graph.DriveItem ToDriveItem(string fullPath, string[] select)
        {
            bool Wanted(string property) => select == null || select.Contains(property, StringComparer.OrdinalIgnoreCase);
            var isFolder = Directory.Exists(fullPath);
            var item = new Microsoft.Graph.DriveItem();
            if (Wanted("name"))
            {
                item.Name = Path.GetFileName(fullPath);
            }
            if (Wanted("size"))
            {
                item.Size = isFolder
                    ? Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length)
                    : new FileInfo(fullPath).Length;
            }
            if (Wanted("fileSystemInfo"))
            {
                var modified = isFolder ? Directory.GetLastWriteTimeUtc(fullPath) : File.GetLastWriteTimeUtc(fullPath);
                item.FileSystemInfo = new Microsoft.Graph.FileSystemInfo { LastModifiedDateTime = new DateTimeOffset(DateTime.SpecifyKind(modified, DateTimeKind.Utc)) };
            }
            return item;
        }

        public static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>What an upload session will commit: the item's path and the modified time asked for.</summary>
        public class Session
        {
            public string Path { get; set; }
            public DateTimeOffset? LastModified { get; set; }
        }

        public static string OpenSession(string path, DateTimeOffset? lastModified)
        {
            var id = CloudFolder.NewId(16);
            File.WriteAllText(Path.Combine(Sessions, id + ".json"), JsonSerializer.Serialize(new Session { Path = path, LastModified = lastModified }));
            File.WriteAllBytes(Path.Combine(Sessions, id + ".part"), Array.Empty<byte>());
            return id;
        }

        /// <summary>Appends a slice that starts at offset; a slice out of order is refused, as the service does.</summary>
        public static void AppendToSession(string id, long offset, ReadOnlySpan<byte> slice)
        {
            var part = Path.Combine(Sessions, id + ".part");
            if (!File.Exists(part))
            {
                throw new Microsoft.Graph.ServiceException("itemNotFound", "The upload session was not found.", HttpStatusCode.NotFound);
            }
            using (var file = new FileStream(part, FileMode.Open, FileAccess.Write))
            {
                if (file.Length != offset)
                {
                    throw new Microsoft.Graph.ServiceException("invalidRange", "The uploaded fragment does not start where the upload stands.", HttpStatusCode.RequestedRangeNotSatisfiable);
                }
                file.Seek(0, SeekOrigin.End);
                file.Write(slice);
            }
        }

        /// <summary>Makes the uploaded data the item's content, replacing any file there.</summary>
        public static void CommitSession(string id)
        {
            var record = Path.Combine(Sessions, id + ".json");
            var part = Path.Combine(Sessions, id + ".part");
            if (!File.Exists(record) || !File.Exists(part))
            {
                throw new Microsoft.Graph.ServiceException("itemNotFound", "The upload session was not found.", HttpStatusCode.NotFound);
            }
            var session = JsonSerializer.Deserialize<Session>(File.ReadAllText(record));
            var data = File.ReadAllBytes(part);
            var target = Writable(session.Path, data.Length);
            CloudFolder.WriteFile(target, data, CloudFolder.ToSeconds((session.LastModified ?? DateTimeOffset.UtcNow).UtcDateTime));
            File.Delete(part);
            File.Delete(record);
        }
    }
}
