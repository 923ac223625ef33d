// Stand-in for the Dropbox SDK's files namespace (Dropbox.Api.Files): the file routes do the real work
// on the account's folder, DataDirectory/cloud/dropbox, where "/v4_database" is the file
// cloud/dropbox/v4_database and a file's client_modified time is its write time, in whole seconds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Cloud;

namespace Dropbox.Api.Files
{
    public abstract class Metadata
    {
        internal Metadata(string name, string pathLower)
        {
            Name = name;
            PathLower = pathLower;
        }

        public string Name { get; }

        public string PathLower { get; }

        public bool IsFile => this is FileMetadata;

        public FileMetadata AsFile => this as FileMetadata;
    }

    /// <summary>
    /// File metadata here has only a name, lower-case path, client time and size, while the
    /// service's also gives an id, rev, server-modified time and content hash.
    /// </summary>
    public class FileMetadata : Metadata
    {
        internal FileMetadata(string name, string pathLower, DateTime clientModified, ulong size) : base(name, pathLower)
        {
            ClientModified = clientModified;
            Size = size;
        }

        public DateTime ClientModified { get; }

        public ulong Size { get; }
    }

    public class FolderMetadata : Metadata
    {
        internal FolderMetadata(string name, string pathLower) : base(name, pathLower)
        {
        }
    }

    public class ListFolderResult
    {
        internal ListFolderResult(IList<Metadata> entries, string cursor, bool hasMore)
        {
            Entries = entries;
            Cursor = cursor;
            HasMore = hasMore;
        }

        public IList<Metadata> Entries { get; }

        public string Cursor { get; }

        public bool HasMore { get; }
    }

    /// <summary>What an upload does when the path already holds a file: add (the default) or overwrite.</summary>
    public class WriteMode
    {
        private WriteMode()
        {
        }

        public sealed class Add : WriteMode
        {
            public static readonly Add Instance = new Add();
        }

        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null)
        {
            Path = path;
            Mode = mode ?? WriteMode.Add.Instance;
            Autorename = autorename;
            ClientModified = clientModified;
        }

        internal string Path { get; }

        internal WriteMode Mode { get; }

        internal bool Autorename { get; }

        internal DateTime? ClientModified { get; }
    }

    public class UploadSessionType
    {
    }

    public class UploadSessionStartResult
    {
        internal UploadSessionStartResult(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        internal string SessionId { get; }

        internal ulong Offset { get; }
    }

    public class UploadSessionFinishArg
    {
        public UploadSessionFinishArg(UploadSessionCursor cursor, CommitInfo commit)
        {
            Cursor = cursor;
            Commit = commit;
        }

        internal UploadSessionCursor Cursor { get; }

        internal CommitInfo Commit { get; }
    }

    public class UploadSessionFinishBatchResult
    {
    }

    public class DeleteArg
    {
        public DeleteArg(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class DeleteBatchLaunch
    {
    }

    public class SharedLink
    {
    }

    public class LookupError
    {
        internal LookupError(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        public bool IsNotFound => Tag == "not_found";
    }

    /// <summary>The error of a call on one path: the path's lookup failed.</summary>
    public abstract class PathError
    {
        internal PathError(LookupError path)
        {
            AsPath = new Path(path);
        }

        public bool IsPath => AsPath != null;

        public Path AsPath { get; }

        public sealed class Path
        {
            internal Path(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class DownloadError : PathError
    {
        internal DownloadError(LookupError path) : base(path) { }
    }

    public class ListFolderError : PathError
    {
        internal ListFolderError(LookupError path) : base(path) { }
    }

    public class GetMetadataError : PathError
    {
        internal GetMetadataError(LookupError path) : base(path) { }
    }

    public class WriteError
    {
        internal WriteError(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        public bool IsInsufficientSpace => Tag == "insufficient_space";
    }

    public class UploadWriteFailed
    {
        internal UploadWriteFailed(WriteError reason)
        {
            Reason = reason;
        }

        public WriteError Reason { get; }
    }

    public class UploadError
    {
        internal UploadError(WriteError reason)
        {
            AsPath = new Path(new UploadWriteFailed(reason));
        }

        public Path AsPath { get; }

        public sealed class Path
        {
            internal Path(UploadWriteFailed value)
            {
                Value = value;
            }

            public UploadWriteFailed Value { get; }
        }
    }

    public interface IDownloadResponse<out TResponse> : IDisposable
    {
        Task<byte[]> GetContentAsByteArrayAsync();
    }
}

namespace Dropbox.Api.Files.Routes
{
    /// <summary>
    /// The file routes the app calls. Each call first checks the token, then works on the account's
    /// folder on the thread pool, so it completes later as a network call does.
    /// </summary>
    public class FilesUserRoutes
    {
        private const uint DefaultListLimit = 2000;
        private readonly DropboxAccount account;

        internal FilesUserRoutes(DropboxAccount account)
        {
            this.account = account;
        }

        /// <summary>Starts an upload session with the body as its first (and, when close is set, only) part.</summary>
        public Task<UploadSessionStartResult> UploadSessionStartAsync(bool close = false, UploadSessionType sessionType = null, string contentHash = null, Stream body = null)
        {
            // The close, sessionType and contentHash arguments are ignored, whereas the service
            // checks a given content hash against the body and rejects a mismatch.
            var data = ReadBody(body);
            return Task.Run(() =>
            {
                account.Authorize();
                var sessionId = CloudFolder.NewId(16);
                File.WriteAllBytes(System.IO.Path.Combine(account.Sessions, sessionId), data);
                return new UploadSessionStartResult(sessionId);
            });
        }

        /// <summary>
        /// Commits each session to its path. As with the service, an entry whose session is unknown,
        /// whose offset does not match the data received, or whose path is taken fails on its own
        /// without failing the batch.
        /// </summary>
        public Task<UploadSessionFinishBatchResult> UploadSessionFinishBatchV2Async(IEnumerable<UploadSessionFinishArg> entries)
        {
            var list = entries.ToList();
            return Task.Run(() =>
            {
                account.Authorize();
                foreach (var entry in list)
                {
                    var sessionFile = System.IO.Path.Combine(account.Sessions, entry.Cursor.SessionId);
                    if (!File.Exists(sessionFile) || (ulong)new FileInfo(sessionFile).Length != entry.Cursor.Offset)
                    {
                        continue;
                    }
                    var target = CloudFolder.Resolve(account.Root, entry.Commit.Path);
                    if (Commit(ref target, File.ReadAllBytes(sessionFile), entry.Commit.Mode, entry.Commit.Autorename, entry.Commit.ClientModified) == null)
                    {
                        File.Delete(sessionFile);
                    }
                }
                // The result is empty here, so a caller cannot tell which entries failed; the
                // SDK's result lists one outcome per entry.
                return new UploadSessionFinishBatchResult();
            });
        }

        public Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, Stream body = null)
        {
            var data = ReadBody(body);
            return Task.Run(() =>
            {
                account.Authorize();
                var target = CloudFolder.Resolve(account.Root, path);
                var error = Commit(ref target, data, mode ?? WriteMode.Add.Instance, autorename, clientModified);
                if (error != null)
                {
                    throw new ApiException<UploadError>(new UploadError(new WriteError(error)), "path/" + error + "/");
                }
                return (FileMetadata)ToMetadata(target);
            });
        }

        public Task<DeleteBatchLaunch> DeleteBatchAsync(IEnumerable<DeleteArg> entries)
        {
            var list = entries.ToList();
            return Task.Run(() =>
            {
                // Deletion happens at once and a missing path is skipped silently, whereas the
                // service runs the batch as a job and reports each entry's result when that job is
                // checked.
                account.Authorize();
                foreach (var entry in list)
                {
                    var target = CloudFolder.Resolve(account.Root, entry.Path);
                    if (File.Exists(target))
                    {
                        File.Delete(target);
                    }
                    else if (Directory.Exists(target))
                    {
                        Directory.Delete(target, true);
                    }
                }
                return new DeleteBatchLaunch();
            });
        }

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            return Task.Run<IDownloadResponse<FileMetadata>>(() =>
            {
                account.Authorize();
                var target = CloudFolder.Resolve(account.Root, path);
                if (!File.Exists(target))
                {
                    var tag = Directory.Exists(target) ? "not_file" : "not_found";
                    throw new ApiException<DownloadError>(new DownloadError(new LookupError(tag)), "path/" + tag + "/");
                }
                return new DownloadResponse(File.ReadAllBytes(target));
            });
        }

        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false,
            bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true, uint? limit = null, SharedLink sharedLink = null,
            FileProperties.TemplateFilterBase includePropertyGroups = null, bool includeNonDownloadableFiles = true)
        {
            return Task.Run(() =>
            {
                // Only path, recursive and limit take effect here; the other options, such as
                // includeDeleted or includeMediaInfo, change nothing in the listing.
                account.Authorize();
                var folder = CloudFolder.Resolve(account.Root, path);
                var servicePath = folder == account.Root ? string.Empty : CloudFolder.ServicePath(account.Root, folder);
                // The limit is passed on without the SDK's range check of 1 to 2000, and ListPage
                // raises a 0 to 1.
                return ListPage(new ListCursor { Path = servicePath, Recursive = recursive, Offset = 0, Limit = limit ?? DefaultListLimit });
            });
        }

        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            return Task.Run(() =>
            {
                account.Authorize();
                ListCursor position;
                try
                {
                    position = JsonSerializer.Deserialize<ListCursor>(Encoding.UTF8.GetString(Convert.FromBase64String(cursor)));
                }
                catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentNullException)
                {
                    throw new ArgumentException("Invalid cursor", nameof(cursor), e);
                }
                return ListPage(position);
            });
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.Run(() =>
            {
                account.Authorize();
                var target = CloudFolder.Resolve(account.Root, path);
                if (!File.Exists(target) && !Directory.Exists(target))
                {
                    throw new ApiException<GetMetadataError>(new GetMetadataError(new LookupError("not_found")), "path/not_found/");
                }
                return ToMetadata(target);
            });
        }

        /// <summary>Where a listing stands: the folder, and how many entries were handed out already.</summary>
        private class ListCursor
        {
            public string Path { get; set; }
            public bool Recursive { get; set; }
            public int Offset { get; set; }
            public uint Limit { get; set; }
        }

        private ListFolderResult ListPage(ListCursor position)
        {
            var folder = CloudFolder.Resolve(account.Root, position.Path);
            if (!Directory.Exists(folder))
            {
                var tag = File.Exists(folder) ? "not_folder" : "not_found";
                throw new ApiException<ListFolderError>(new ListFolderError(new LookupError(tag)), "path/" + tag + "/");
            }
            var all = Directory.EnumerateFileSystemEntries(folder, "*", position.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderBy(e => e, StringComparer.OrdinalIgnoreCase)
                .ToList();
            var page = all.Skip(position.Offset).Take((int)Math.Max(1, position.Limit)).Select(ToMetadata).ToList();
            var next = new ListCursor { Path = position.Path, Recursive = position.Recursive, Offset = position.Offset + page.Count, Limit = position.Limit };
            var cursor = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(next)));
            return new ListFolderResult(page, cursor, next.Offset < all.Count);
        }

        private Metadata ToMetadata(string fullPath)
        {
            var name = System.IO.Path.GetFileName(fullPath);
            var pathLower = CloudFolder.ServicePath(account.Root, fullPath).ToLowerInvariant();
            if (Directory.Exists(fullPath))
            {
                return new FolderMetadata(name, pathLower);
            }
            var info = new FileInfo(fullPath);
            return new FileMetadata(name, pathLower, DateTime.SpecifyKind(info.LastWriteTimeUtc, DateTimeKind.Utc), (ulong)info.Length);
        }

        /// <summary>
        /// Writes an upload to its path and returns null, or returns why it could not: the path is a
        /// folder or holds other content under the add mode ("conflict", unless autorename picks a
        /// free name such as "a (1).txt"), or the account is out of space ("insufficient_space").
        /// </summary>
        private string Commit(ref string target, byte[] data, WriteMode mode, bool autorename, DateTime? clientModified)
        {
            if (File.Exists(target) && mode is WriteMode.Add && File.ReadAllBytes(target).AsSpan().SequenceEqual(data))
            {
                return null;
            }
            if (Directory.Exists(target) || (File.Exists(target) && mode is WriteMode.Add))
            {
                if (!autorename)
                {
                    return "conflict";
                }
                var folder = System.IO.Path.GetDirectoryName(target);
                var stem = System.IO.Path.GetFileNameWithoutExtension(target);
                var extension = System.IO.Path.GetExtension(target);
                var n = 1;
                do
                {
                    target = System.IO.Path.Combine(folder, $"{stem} ({n++}){extension}");
                }
                while (File.Exists(target) || Directory.Exists(target));
            }
            if (!CloudFolder.HasSpace(account.Root, data.Length))
            {
                return "insufficient_space";
            }
            var modified = clientModified ?? DateTime.UtcNow;
            if (modified.Kind == DateTimeKind.Local)
            {
                modified = modified.ToUniversalTime();
            }
            CloudFolder.WriteFile(target, data, CloudFolder.ToSeconds(modified));
            return null;
        }

        /// <summary>The request body, read from the stream's current position as the SDK sends it.</summary>
        private static byte[] ReadBody(Stream body)
        {
            if (body == null)
            {
                return Array.Empty<byte>();
            }
            using (var copy = new MemoryStream())
            {
                body.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private sealed class DownloadResponse : IDownloadResponse<FileMetadata>
        {
            private readonly byte[] content;

            public DownloadResponse(byte[] content)
            {
                this.content = content;
            }

            public Task<byte[]> GetContentAsByteArrayAsync() => Task.FromResult(content);

            public void Dispose()
            {
            }
        }
    }
}
