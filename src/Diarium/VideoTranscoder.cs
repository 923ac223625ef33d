using Android.Media;
using Android.Runtime;
using MeltaRo;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Diarium
{
	/// <summary>
	/// Re-encodes a video attachment to H.264 in an .mp4, at most Helper.VideoLongestEdge pixels on
	/// its longest edge, Helper.VideoFrameRate frames a second and Helper.VideoAttachmentBitrate.
	/// A decoder and an encoder run in async callback mode; each decoded frame is scaled on the
	/// CPU and handed to the encoder, and the muxer writes the encoded frames. An AAC sound track
	/// is copied over unchanged.
	/// </summary>
	public class VideoTranscoder : MediaCodec.Callback
	{
		private const string OutputMime = "video/avc";
		private const string AacMime = "audio/mp4a-latm";

		// MediaCodecInfo.CodecCapabilities colour formats.
		private const int ColorFormatYUV420Planar = 19;
		private const int ColorFormatYUV420PackedPlanar = 20;
		private const int ColorFormatYUV420SemiPlanar = 21;
		private const int ColorFormatYUV420PackedSemiPlanar = 39;
		private const int ColorFormatYUV420Flexible = 0x7F420888;

		/// <summary>
		/// Released once when the encoder has written its last frame, or by OnError.
		/// </summary>
		private readonly SemaphoreSlim sema = new SemaphoreSlim(0);
		private readonly object sync = new object();

		private MediaExtractor mediaExtractor;
		private MediaCodec decoder, encoder;
		private MediaMuxer mux;
		private Exception exception;

		/// <summary>
		/// Decoded frames waiting for an encoder input buffer; the decoder's buffer is released
		/// only once its frame has been passed on, so the decoder cannot run ahead of the encoder.
		/// </summary>
		private readonly Queue<(int index, int size, long timeUs, bool endOfStream)> decodedFrames = new Queue<(int, int, long, bool)>();
		private readonly Queue<int> freeEncoderInputs = new Queue<int>();
		private bool decoderDone, encoderInputDone;

		// Layout of the decoded frames, from the decoder's output format.
		private int colorFormat, stride, sliceHeight, cropLeft, cropTop, frameWidth, frameHeight;
		private int outputWidth, outputHeight;

		private long durationUs, frameIntervalUs, nextFrameUs = long.MinValue, lastQueuedUs;
		private int videoTrack = -1, audioTrack = -1, audioSourceTrack = -1;
		private MediaFormat audioFormat;
		private bool muxerStarted;
		private int percentageDone;
		private Action<int> progressCallback;

		public VideoTranscoder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public VideoTranscoder()
		{
		}

		public override void OnInputBufferAvailable(MediaCodec codec, int index)
		{
			if (codec == decoder)
			{
				var buffer = codec.GetInputBuffer(index);
				var size = mediaExtractor.ReadSampleData(buffer, offset: 0);

				if (size > 0)
				{
					codec.QueueInputBuffer(index, offset: 0, size, mediaExtractor.SampleTime, 0);
					mediaExtractor.Advance();
				}
				else
				{
					codec.QueueInputBuffer(index, offset: 0, 0, 0, MediaCodecBufferFlags.EndOfStream);
				}
			}
			else
			{
				lock (sync)
				{
					freeEncoderInputs.Enqueue(index);
					Pump();
				}
			}
		}

		public override void OnOutputBufferAvailable(MediaCodec codec, int index, MediaCodec.BufferInfo info)
		{
			try
			{
				if (codec == decoder)
				{
					lock (sync)
					{
						decodedFrames.Enqueue((index, info.Size, info.PresentationTimeUs, (info.Flags & MediaCodecBufferFlags.EndOfStream) == MediaCodecBufferFlags.EndOfStream));
						Pump();
					}
					return;
				}

				var buffer = codec.GetOutputBuffer(index);

				// Codec config buffers are not written as samples, because the muxer takes that
				// data from the track format added in OnOutputFormatChanged.
				if ((info.Flags & MediaCodecBufferFlags.CodecConfig) == 0 && info.Size > 0 && muxerStarted)
				{
					mux.WriteSampleData(videoTrack, buffer, info);

					// Progress compares the encoded time with the source duration, so 2.5 s of a
					// 10 s video reports 25; it is reported only when the whole number changes.
					var percent = durationUs > 0 ? (int)Math.Min(100, 100.0 * info.PresentationTimeUs / durationUs) : 0;
					if (percentageDone != percent)
					{
						percentageDone = percent;
						progressCallback?.Invoke(percentageDone);
					}
				}

				codec.ReleaseOutputBuffer(index, false);

				if ((info.Flags & MediaCodecBufferFlags.EndOfStream) == MediaCodecBufferFlags.EndOfStream)
					sema.Release();
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		public override void OnOutputFormatChanged(MediaCodec codec, MediaFormat format)
		{
			try
			{
				if (codec == decoder)
				{
					lock (sync)
						ReadFrameLayout(format);
					return;
				}

				// The muxer can only start once the encoder reports its actual output format, and
				// every track must be added before it starts.
				videoTrack = mux.AddTrack(codec.OutputFormat);
				if (audioFormat != null)
					audioTrack = mux.AddTrack(audioFormat);
				mux.Start();
				muxerStarted = true;
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		public override void OnError(MediaCodec codec, MediaCodec.CodecException e)
		{
			Fail(e);
		}

		private void Fail(Exception e)
		{
			// Only the first error is kept, and the wait in ConvertAsync ends at once.
			if (Interlocked.CompareExchange(ref exception, e, null) == null)
				sema.Release();
		}

		private void ReadFrameLayout(MediaFormat format)
		{
			colorFormat = format.GetInteger(MediaFormat.KeyColorFormat);
			int width = format.GetInteger(MediaFormat.KeyWidth);
			int height = format.GetInteger(MediaFormat.KeyHeight);

			// Rows may be padded, and the visible picture may be a crop of the decoded one.
			stride = format.ContainsKey(MediaFormat.KeyStride) ? format.GetInteger(MediaFormat.KeyStride) : width;
			sliceHeight = format.ContainsKey(MediaFormat.KeySliceHeight) ? format.GetInteger(MediaFormat.KeySliceHeight) : height;
			if (stride <= 0) stride = width;
			if (sliceHeight <= 0) sliceHeight = height;

			if (format.ContainsKey("crop-left") && format.ContainsKey("crop-right") && format.ContainsKey("crop-top") && format.ContainsKey("crop-bottom"))
			{
				cropLeft = format.GetInteger("crop-left");
				cropTop = format.GetInteger("crop-top");
				frameWidth = format.GetInteger("crop-right") - cropLeft + 1;
				frameHeight = format.GetInteger("crop-bottom") - cropTop + 1;
			}
			else
			{
				cropLeft = cropTop = 0;
				frameWidth = width;
				frameHeight = height;
			}
		}

		/// <summary>
		/// Hands decoded frames to free encoder input buffers, dropping frames that come sooner
		/// than the output frame rate allows, and ends the encoder's input after the decoder's
		/// last frame. Called under the lock from both codecs' callbacks.
		/// </summary>
		private void Pump()
		{
			while (decodedFrames.Count > 0)
			{
				var frame = decodedFrames.Peek();
				bool keep = frame.size > 0 && frame.timeUs >= nextFrameUs;

				if (keep && freeEncoderInputs.Count == 0)
					return;

				decodedFrames.Dequeue();

				if (keep)
				{
					var source = decoder.GetOutputBuffer(frame.index);
					byte[] chunk = new byte[frame.size];
					source.Get(chunk);

					byte[] converted = ToNV12(chunk);
					int inputIndex = freeEncoderInputs.Dequeue();
					var target = encoder.GetInputBuffer(inputIndex);
					target.Put(converted, 0, converted.Length);
					encoder.QueueInputBuffer(inputIndex, 0, converted.Length, frame.timeUs, 0);

					lastQueuedUs = frame.timeUs;

					// The next frame is due one interval later on a fixed grid, so 30 frames a
					// second become 20 and not 15.
					nextFrameUs = nextFrameUs == long.MinValue ? frame.timeUs + frameIntervalUs : nextFrameUs + frameIntervalUs;
					if (nextFrameUs <= frame.timeUs)
						nextFrameUs = frame.timeUs + frameIntervalUs;
				}

				decoder.ReleaseOutputBuffer(frame.index, false);

				if (frame.endOfStream)
					decoderDone = true;
			}

			if (decoderDone && !encoderInputDone && freeEncoderInputs.Count > 0)
			{
				encoderInputDone = true;
				encoder.QueueInputBuffer(freeEncoderInputs.Dequeue(), 0, 0, lastQueuedUs, MediaCodecBufferFlags.EndOfStream);
			}
		}

		/// <summary>
		/// Scales a decoded YUV 4:2:0 frame (planar or semi-planar) bilinearly to the output size
		/// and writes it semi-planar (NV12): the Y plane, then U and V interleaved.
		/// </summary>
		private byte[] ToNV12(byte[] frame)
		{
			bool planar;
			switch (colorFormat)
			{
				case ColorFormatYUV420Planar:
				case ColorFormatYUV420PackedPlanar:
					planar = true;
					break;
				case ColorFormatYUV420SemiPlanar:
				case ColorFormatYUV420PackedSemiPlanar:
				case ColorFormatYUV420Flexible:
					planar = false;
					break;
				default:
					throw new NotSupportedException("Decoder colour format " + colorFormat);
			}

			int ySize = outputWidth * outputHeight;
			byte[] result = new byte[ySize * 3 / 2];

			// Luma.
			ScalePlane(frame, cropTop * stride + cropLeft, stride, 1, frameWidth, frameHeight, result, 0, outputWidth, 1, outputWidth, outputHeight);

			// Chroma at half resolution in both directions.
			int chromaOffset = stride * sliceHeight;
			int chromaWidth = frameWidth / 2, chromaHeight = frameHeight / 2;
			int outChromaWidth = outputWidth / 2, outChromaHeight = outputHeight / 2;

			if (planar)
			{
				int chromaStride = stride / 2;
				int uStart = chromaOffset + cropTop / 2 * chromaStride + cropLeft / 2;
				int vStart = chromaOffset + chromaStride * (sliceHeight / 2) + cropTop / 2 * chromaStride + cropLeft / 2;
				ScalePlane(frame, uStart, chromaStride, 1, chromaWidth, chromaHeight, result, ySize, outputWidth, 2, outChromaWidth, outChromaHeight);
				ScalePlane(frame, vStart, chromaStride, 1, chromaWidth, chromaHeight, result, ySize + 1, outputWidth, 2, outChromaWidth, outChromaHeight);
			}
			else
			{
				int start = chromaOffset + cropTop / 2 * stride + cropLeft / 2 * 2;
				ScalePlane(frame, start, stride, 2, chromaWidth, chromaHeight, result, ySize, outputWidth, 2, outChromaWidth, outChromaHeight);
				ScalePlane(frame, start + 1, stride, 2, chromaWidth, chromaHeight, result, ySize + 1, outputWidth, 2, outChromaWidth, outChromaHeight);
			}

			return result;
		}

		/// <summary>
		/// Bilinear scaling of one plane; step is the distance between two samples of the plane in
		/// a row (2 for interleaved chroma).
		/// </summary>
		private static void ScalePlane(byte[] src, int srcOffset, int srcStride, int srcStep, int srcWidth, int srcHeight, byte[] dst, int dstOffset, int dstStride, int dstStep, int dstWidth, int dstHeight)
		{
			for (int y = 0; y < dstHeight; y++)
			{
				// Positions in 16.16 fixed point, sampled at pixel centres.
				long sy = Math.Max(0, ((2L * y + 1) * srcHeight << 16) / (2 * dstHeight) - (1 << 15));
				int y0 = Math.Min((int)(sy >> 16), srcHeight - 1);
				int y1 = Math.Min(y0 + 1, srcHeight - 1);
				int fy = (int)(sy & 0xFFFF);

				int row0 = srcOffset + y0 * srcStride, row1 = srcOffset + y1 * srcStride;
				int dstRow = dstOffset + y * dstStride;

				for (int x = 0; x < dstWidth; x++)
				{
					long sx = Math.Max(0, ((2L * x + 1) * srcWidth << 16) / (2 * dstWidth) - (1 << 15));
					int x0 = Math.Min((int)(sx >> 16), srcWidth - 1);
					int x1 = Math.Min(x0 + 1, srcWidth - 1);
					int fx = (int)(sx & 0xFFFF);

					int a = src[row0 + x0 * srcStep], b = src[row0 + x1 * srcStep];
					int c = src[row1 + x0 * srcStep], d = src[row1 + x1 * srcStep];

					long top = a * (65536L - fx) + b * (long)fx;
					long bottom = c * (65536L - fx) + d * (long)fx;
					dst[dstRow + x * dstStep] = (byte)((top * (65536L - fy) + bottom * fy + (1L << 31)) >> 32);
				}
			}
		}

		/// <summary>
		/// The converted video, or the input unchanged when it is already within the limits.
		/// Throws when the device cannot decode or encode it; the caller then keeps the original.
		/// </summary>
		public async Task<byte[]> ConvertAsync(byte[] bytes, string filename, string fileExt, Action<int> progressPercent)
		{
			progressCallback = progressPercent;
			progressCallback?.Invoke(0);

			Java.IO.File inputFile = Tools.GetTempFile(filename, fileExt, bytes);
			Java.IO.File outputFile = Tools.GetTempFile(Guid.NewGuid().ToString(), ".mp4");

			try
			{
				mediaExtractor = new MediaExtractor();
				mediaExtractor.SetDataSource(inputFile.AbsolutePath);

				int videoSourceTrack = -1;
				for (int i = 0; i < mediaExtractor.TrackCount; i++)
				{
					string mime = mediaExtractor.GetTrackFormat(i).GetString(MediaFormat.KeyMime);
					if (videoSourceTrack < 0 && mime.StartsWith("video/"))
						videoSourceTrack = i;
					else if (audioSourceTrack < 0 && mime.StartsWith("audio/"))
						audioSourceTrack = i;
				}

				if (videoSourceTrack < 0)
					throw new NotSupportedException("No video track in " + filename + fileExt);

				MediaFormat inputFormat = mediaExtractor.GetTrackFormat(videoSourceTrack);
				int width = inputFormat.GetInteger(MediaFormat.KeyWidth);
				int height = inputFormat.GetInteger(MediaFormat.KeyHeight);
				durationUs = inputFormat.GetLong(MediaFormat.KeyDurationUs);

				// Small enough already: no larger than the longest edge and no more bits per
				// second than the target, so re-encoding would only lose quality.
				long bitsPerSecond = durationUs > 0 ? (long)(bytes.Length * 8 * 1_000_000.0 / durationUs) : long.MaxValue;
				if (Math.Max(width, height) <= Helper.VideoLongestEdge && bitsPerSecond <= Helper.VideoAttachmentBitrate)
					return bytes;

				if (audioSourceTrack >= 0)
				{
					audioFormat = mediaExtractor.GetTrackFormat(audioSourceTrack);

					// Only AAC is copied into the .mp4 as it is.
					if (audioFormat.GetString(MediaFormat.KeyMime) != AacMime)
						throw new NotSupportedException("Sound track " + audioFormat.GetString(MediaFormat.KeyMime));
				}

				// Output size: the longest edge scaled down to the limit, both sides multiples of 16
				// as encoders expect.
				float scale = Math.Min(1f, Helper.VideoLongestEdge / Math.Max(width, height));
				outputWidth = Math.Max(16, (int)Math.Round(width * scale / 16) * 16);
				outputHeight = Math.Max(16, (int)Math.Round(height * scale / 16) * 16);
				frameIntervalUs = 1_000_000L / Helper.VideoFrameRate;

				// Until the decoder reports its output format, frames are taken as tightly packed.
				colorFormat = ColorFormatYUV420Flexible;
				stride = frameWidth = width;
				sliceHeight = frameHeight = height;

				mux = new MediaMuxer(outputFile.AbsolutePath, MuxerOutputType.Mpeg4);
				if (inputFormat.ContainsKey(MediaFormat.KeyRotation))
					mux.SetOrientationHint(inputFormat.GetInteger(MediaFormat.KeyRotation));

				MediaFormat format = MediaFormat.CreateVideoFormat(OutputMime, outputWidth, outputHeight);
				format.SetInteger(MediaFormat.KeyColorFormat, ColorFormatYUV420SemiPlanar);
				format.SetInteger(MediaFormat.KeyBitRate, Helper.VideoAttachmentBitrate);
				format.SetInteger(MediaFormat.KeyFrameRate, (int)Helper.VideoFrameRate);
				format.SetInteger(MediaFormat.KeyIFrameInterval, 2);

				encoder = MediaCodec.CreateEncoderByType(OutputMime);
				encoder.SetCallback(this);
				encoder.Configure(format, null, null, MediaCodecConfigFlags.Encode);

				mediaExtractor.SelectTrack(videoSourceTrack);

				// The decoder is asked for plain YUV 4:2:0 in byte buffers.
				inputFormat.SetInteger(MediaFormat.KeyColorFormat, ColorFormatYUV420Flexible);
				decoder = MediaCodec.CreateDecoderByType(inputFormat.GetString(MediaFormat.KeyMime));
				decoder.SetCallback(this);
				decoder.Configure(inputFormat, null, null, 0);

				encoder.Start();
				decoder.Start();

				// Waits for the encoder's end of stream, or for an error.
				await sema.WaitAsync();

				if (exception != null)
					throw exception;

				if (audioTrack >= 0)
					CopyAudio(inputFile.AbsolutePath);
			}
			finally
			{
				mediaExtractor?.Release();
				decoder?.Stop();
				decoder?.Release();
				encoder?.Stop();
				encoder?.Release();
				if (muxerStarted)
					mux.Stop();
				mux?.Release();
				Helper.TryDeleteFile(inputFile);
				// Disposed last, after both codecs have stopped calling back; each instance
				// converts one video.
				sema.Dispose();
			}

			// The output file is read only after the muxer has been stopped in the finally block
			// above, and it is deleted afterwards even if reading fails.
			try
			{
				return System.IO.File.ReadAllBytes(outputFile.Path);
			}
			finally { Helper.TryDeleteFile(outputFile); }
		}

		/// <summary>
		/// Copies the AAC samples of the source's sound track into the output unchanged.
		/// </summary>
		private void CopyAudio(string path)
		{
			var audioExtractor = new MediaExtractor();
			try
			{
				audioExtractor.SetDataSource(path);
				audioExtractor.SelectTrack(audioSourceTrack);

				int capacity = audioFormat.ContainsKey(MediaFormat.KeyMaxInputSize) ? audioFormat.GetInteger(MediaFormat.KeyMaxInputSize) : 256 * 1024;
				var buffer = Java.Nio.ByteBuffer.Allocate(capacity);
				var info = new MediaCodec.BufferInfo();

				int size;
				while ((size = audioExtractor.ReadSampleData(buffer, 0)) >= 0)
				{
					info.Set(0, size, audioExtractor.SampleTime, 0);
					mux.WriteSampleData(audioTrack, buffer, info);
					audioExtractor.Advance();
				}
			}
			finally
			{
				audioExtractor.Release();
			}
		}
	}
}
