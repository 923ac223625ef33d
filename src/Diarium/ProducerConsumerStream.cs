using System;
using System.IO;

namespace Diarium
{
	/// <summary>
	/// A first-in first-out byte buffer shared by two threads: one side writes, the other reads
	/// what has been written so far. Read never waits; it returns 0 when nothing is buffered, since
	/// both sides may be codec callbacks on the same looper.
	/// </summary>
	public class ProducerConsumerStream : Stream
	{
		private readonly object sync = new object();
		private byte[] buffer = new byte[64 * 1024];
		private int readPosition, writePosition;

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => true;

		/// <summary>
		/// The number of bytes written and not yet read.
		/// </summary>
		public override long Length
		{
			get
			{
				lock (sync)
					return writePosition - readPosition;
			}
		}

		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			lock (sync)
			{
				int available = Math.Min(count, writePosition - readPosition);
				Array.Copy(buffer, readPosition, destination, offset, available);
				readPosition += available;

				// Once everything is read both positions go back to the start, so the buffer does
				// not grow while the reader keeps up.
				if (readPosition == writePosition)
					readPosition = writePosition = 0;

				return available;
			}
		}

		public override void Write(byte[] source, int offset, int count)
		{
			lock (sync)
			{
				if (writePosition + count > buffer.Length)
				{
					// Moves the unread bytes to the front, and grows the buffer only if that is
					// still not enough room.
					int unread = writePosition - readPosition;
					byte[] target = unread + count > buffer.Length ? new byte[Math.Max(buffer.Length * 2, unread + count)] : buffer;
					Array.Copy(buffer, readPosition, target, 0, unread);
					buffer = target;
					readPosition = 0;
					writePosition = unread;
				}

				Array.Copy(source, offset, buffer, writePosition, count);
				writePosition += count;
			}
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
