// Stand-in for java.io and java.nio.channels of Mono.Android: Java streams and files over System.IO.
// Java streams derive from System.IO.Stream, as Xamarin hands them to .NET code.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string path) { Path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, which Java's getAbsolutePath leaves in
        /// the path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            // A directory that is not empty makes Directory.Delete throw IOException here, where
            // Java's delete returns false.
            if (Directory.Exists(Path)) { Directory.Delete(Path); return true; }
            return false;
        }

        public override string ToString() => Path;
    }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { FilePath = path; }
        internal string FilePath { get; }
    }

    /// <summary>A Java stream, handed to .NET code as a System.IO.Stream over the real one.</summary>
    public abstract class JavaStream : Stream, Android.Runtime.IJavaObject
    {
        protected readonly Stream inner;
        protected JavaStream(Stream inner) { this.inner = inner; }
        public IntPtr Handle => IntPtr.Zero;
        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => inner.Position = value; }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override void Close() { inner.Dispose(); base.Close(); }
    }

    public abstract class JavaFileStream : JavaStream
    {
        protected JavaFileStream(FileStream inner) : base(inner) { }
        /// <summary>
        /// Each read builds a new channel over the same stream, while Java hands back one channel
        /// per stream.
        /// </summary>
        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel((FileStream)inner);
    }

    public class FileInputStream : JavaFileStream
    {
        public FileInputStream(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
        public FileInputStream(File file) : this(file.Path) { }
        public FileInputStream(FileDescriptor fd) : this(fd.FilePath) { }
    }

    public class FileOutputStream : JavaFileStream
    {
        public FileOutputStream(string path) : base(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { }
        public FileOutputStream(File file) : this(file.Path) { }
        public FileOutputStream(FileDescriptor fd) : this(fd.FilePath) { }
    }

    public class BufferedOutputStream : JavaStream
    {
        public BufferedOutputStream(Stream stream) : base(new BufferedStream(stream)) { }
    }

    public class RandomAccessFile : Java.Lang.Object
    {
        private readonly FileStream stream;

        public RandomAccessFile(File file, string mode)
        {
            if (!file.Exists() && mode == "r")
            {
                throw new FileNotFoundException(file.Path);
            }
            // Any mode other than "r" opens the file read-write here, while Java rejects modes it
            // does not know with IllegalArgumentException.
            stream = new FileStream(file.Path, mode == "r" ? FileMode.Open : FileMode.OpenOrCreate, mode == "r" ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        public long Length() => stream.Length;

        public async Task ReadFullyAsync(byte[] buffer)
        {
            await stream.ReadExactlyAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
        }

        public void Close() => stream.Dispose();
    }
}

namespace Java.Nio.Channels
{
    public interface IWritableByteChannel : Android.Runtime.IJavaObject
    {
    }

    public sealed class FileChannel : Java.Lang.Object, IWritableByteChannel
    {
        private readonly FileStream stream;
        internal FileChannel(FileStream stream) { this.stream = stream; }

        public long Size() => stream.Length;

        /// <summary>Copies up to count bytes from position into the target channel; returns how many.</summary>
        public async Task<long> TransferToAsync(long position, long count, IWritableByteChannel target)
        {
            // The target must be a FileChannel, or the cast throws.
            var to = ((FileChannel)target).stream;
            // This moves the source stream's position, which Java's transferTo leaves unchanged.
            stream.Position = position;
            var buffer = new byte[(int)Math.Min(count, 1 << 20)];
            long done = 0;
            while (done < count)
            {
                int read = await stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, count - done)).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }
                await to.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                done += read;
            }
            await to.FlushAsync().ConfigureAwait(false);
            return done;
        }
    }
}

namespace Java.Nio
{
    /// <summary>A byte buffer over an array, with a position and a limit.</summary>
    public class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] data;
        private int position;
        private int limit;

        private ByteBuffer(byte[] data) { this.data = data; limit = data.Length; }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(new byte[capacity]);

        public int Limit() => limit;

        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > limit - position)
            {
                throw new BufferUnderflowException();
            }
            Array.Copy(data, position, dst, 0, dst.Length);
            position += dst.Length;
            return this;
        }

        public ByteBuffer Put(byte[] src, int offset, int length)
        {
            if (length > limit - position)
            {
                throw new BufferOverflowException();
            }
            Array.Copy(src, offset, data, position, length);
            position += length;
            return this;
        }
    }

    public class BufferUnderflowException : Java.Lang.RuntimeException
    {
    }

    public class BufferOverflowException : Java.Lang.RuntimeException
    {
    }
}
