// The stand-in cloud's own storage: each service keeps its files in DataDirectory/cloud/<service> and
// its records (issued tokens, open upload sessions) in DataDirectory/cloud/.service/<service>, or in the
// folder the device names (Servers.Folder), which two devices can share.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace Cloud
{
    internal static class CloudFolder
    {
        private static readonly object recordsLock = new object();

        /// <summary>The folder that holds a service's files, e.g. DataDirectory/cloud/dropbox.</summary>
        public static string Root(string service)
        {
            var root = Path.Combine(Servers.Folder ?? Path.Combine(Android.Host.DataDirectory, "cloud"), service);
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>The folder of a service's own records, kept apart from its files.</summary>
        public static string Records(string service)
        {
            var dir = Path.Combine(Root(".service"), service);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Maps a service path ("/v4_Media/x", "v4_Media/x/") onto the disk below root. Segments are
        /// matched without regard to case, as both services do; a segment that does not exist yet
        /// keeps the case it was given.
        /// </summary>
        public static string Resolve(string root, string path)
        {
            var current = root;
            foreach (var segment in (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == "." || segment == "..")
                {
                    throw new ArgumentException("Invalid path: " + path);
                }
                var existing = Directory.Exists(current)
                    ? Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase))
                    : null;
                current = existing ?? Path.Combine(current, segment);
            }
            return current;
        }

        /// <summary>The path of an item below root as the service shows it: "/a/b".</summary>
        public static string ServicePath(string root, string fullPath)
        {
            return "/" + Path.GetRelativePath(root, fullPath).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>Whether the disk under root can take this many more bytes (the account's free space).</summary>
        public static bool HasSpace(string root, long bytes)
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))).AvailableFreeSpace > bytes;
            }
            catch (ArgumentException)
            {
                return true;
            }
        }

        /// <summary>Writes a file, creating its folders, and gives it the modified time the service keeps.</summary>
        public static void WriteFile(string fullPath, byte[] data, DateTime modifiedUtc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, data);
            File.SetLastWriteTimeUtc(fullPath, modifiedUtc);
        }

        /// <summary>Both services keep modified times in whole seconds.</summary>
        public static DateTime ToSeconds(DateTime utc)
        {
            return new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        /// <summary>A new opaque string for a token, a code or a session id.</summary>
        public static string NewId(int bytes = 32)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Reads a service record, or a new one when there is none yet.</summary>
        public static T Load<T>(string service, string name) where T : new()
        {
            var file = Path.Combine(Records(service), name + ".json");
            lock (recordsLock)
            {
                return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : new T();
            }
        }

        /// <summary>Reads, changes and writes back a service record as one step.</summary>
        public static TResult Update<T, TResult>(string service, string name, Func<T, TResult> change) where T : new()
        {
            var file = Path.Combine(Records(service), name + ".json");
            lock (recordsLock)
            {
                var record = File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : new T();
                var result = change(record);
                File.WriteAllText(file, JsonSerializer.Serialize(record));
                return result;
            }
        }
    }
}
