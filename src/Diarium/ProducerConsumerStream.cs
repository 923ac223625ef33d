using System;
using System.IO;

namespace Diarium
{
	/// <summary>
	/// A thread-safe first-in first-out byte buffer: one side writes, the other reads what has been
	/// written so far. Read never blocks; with nothing buffered it returns 0.
	/// </summary>
	public class ProducerConsumerStream : Stream
	{
		readonly object sync = new object();
		byte[] buffer = new byte[0];
		int start, end;

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => true;

		/// <summary>
		/// The number of bytes written but not read yet.
		/// </summary>
		public override long Length
		{
			get
			{
				lock (sync)
				{
					return end - start;
				}
			}
		}

		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] target, int offset, int count)
		{
			lock (sync)
			{
				var read = Math.Min(count, end - start);
				Buffer.BlockCopy(buffer, start, target, offset, read);
				start += read;
				if (start == end)
				{
					start = end = 0;
				}
				return read;
			}
		}

		public override void Write(byte[] source, int offset, int count)
		{
			lock (sync)
			{
				if (end + count > buffer.Length)
				{
					// Unread bytes move to the front; the buffer grows only when they don't fit.
					var unread = end - start;
					var target = unread + count > buffer.Length ? new byte[Math.Max(unread + count, buffer.Length * 2)] : buffer;
					Buffer.BlockCopy(buffer, start, target, 0, unread);
					buffer = target;
					start = 0;
					end = unread;
				}
				Buffer.BlockCopy(source, offset, buffer, end, count);
				end += count;
			}
		}

		public override void Flush() { }

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
