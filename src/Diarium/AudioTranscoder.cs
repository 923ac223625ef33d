/*
 * Converts an audio byte array to an AAC-LC .m4a file and returns its bytes, using two
 * asynchronous MediaCodec instances that share this one callback object. Samples from a
 * MediaExtractor feed the decoder, decoded PCM goes into a ProducerConsumerStream, and the encoder
 * reads that stream and passes its output to a MediaMuxer. TranscodeAudio waits twice on a
 * semaphore: each codec releases it once at end-of-stream, and an error releases it twice. The
 * semaphore is disposed at the end, so an instance serves one call.
 */
using Android.Media;
using Android.OS;
using Android.Runtime;
using MeltaRo;
using Java.IO;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Diarium
{
	public class AudioTranscoder : MediaCodec.Callback
	{
		/// <summary>
		/// Starts at zero and is released once per finished codec, or twice on error, matching the
		/// two waits in TranscodeAudio.
		/// </summary>
		private SemaphoreSlim sema = new SemaphoreSlim(0);
		private MediaExtractor mediaExtractor;
		private MediaCodec decoder, encoder;
		private MediaMuxer mux;
		private bool muxerStarted;
		private MediaCodec.CodecException exception;
		/// <summary>
		/// Running timestamp for encoder input, derived from the number of PCM bytes consumed so
		/// far.
		/// </summary>
		private double presentationTimeUs;
		private ProducerConsumerStream bufferedStream = new ProducerConsumerStream();
		private int totalBytesRead, totalBytesWritten;
		private bool decoderDone;
		private int sampleRate, channelCount, percentageDone;
		private long durationUs;
		private Action<int> progressCallback;

        public AudioTranscoder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

		public AudioTranscoder()
		{
		}

		/// <summary>
		/// Both codecs call this; comparing against the decoder field decides whether the buffer is
		/// filled from the extractor or from decoded PCM.
		/// </summary>
		public override void OnInputBufferAvailable(MediaCodec codec, int index)
		{
			var buffer = codec.GetInputBuffer(index);

			if (codec == decoder)
			{
				var size = mediaExtractor.ReadSampleData(buffer, offset: 0);

				if (size > 0)
				{					
					codec.QueueInputBuffer(index, offset: 0, size, mediaExtractor.SampleTime, 0);
					mediaExtractor.Advance();
				}
				else
				{
					// A non-positive read means the extractor has no more samples, so an empty
					// end-of-stream buffer is queued.
					codec.QueueInputBuffer(index, offset: 0, 0, 0, MediaCodecBufferFlags.EndOfStream);
				}
			}
			else
			{
				// Keeps feeding the encoder until the decoder has finished and every decoded byte
				// has been read back; after that it signals end-of-stream.
				if (!(decoderDone && totalBytesWritten == totalBytesRead))
				{
					byte[] chunk = new byte[buffer.Limit()];
					int size = bufferedStream.Read(chunk, 0, buffer.Limit());

					totalBytesRead += size;

					buffer.Put(chunk, 0, size);
					codec.QueueInputBuffer(index, 0, size, (long)presentationTimeUs, 0);

					// Assumes 2 bytes per sample: at 44100 Hz stereo, 176400 bytes read gives
					// 1000000 µs.
					presentationTimeUs = (1000000L * totalBytesRead) / (2 * channelCount * sampleRate);
					// For example, 1000000 µs into a 4000000 µs track gives 25, and the callback
					// fires only when this whole-number value changes.
					var percent = (int)(((100.0 * presentationTimeUs) / durationUs));

					if (percentageDone != percent)
					{
						percentageDone = percent;
						progressCallback?.Invoke(percentageDone);
					}
				}
				else
				{
					codec.QueueInputBuffer(index, 0, 0, (long)presentationTimeUs, MediaCodecBufferFlags.EndOfStream);
				}
			}
		}

		public override void OnOutputBufferAvailable(MediaCodec codec, int index, MediaCodec.BufferInfo info)
		{
			var buffer = codec.GetOutputBuffer(index);

			if (codec == decoder)
			{
				byte[] chunk = new byte[info.Size];
				buffer.Get(chunk);
				bufferedStream.Write(chunk, 0, chunk.Length);

				totalBytesWritten += chunk.Length;
			}
			else
			{
				// Codec-config buffers are skipped because the muxer already got that data through
				// the track format in OnOutputFormatChanged.
				if ((info.Flags & MediaCodecBufferFlags.CodecConfig) == 0)
				{
					// Track index 0 is the only track added to the muxer.
					mux.WriteSampleData(0, buffer, info);
				}
			}

			codec.ReleaseOutputBuffer(index, false);

			// Sets decoderDone and releases one of the two semaphore waits.
			if ((info.Flags & MediaCodecBufferFlags.EndOfStream) == MediaCodecBufferFlags.EndOfStream)
			{
				decoderDone = true;
				sema.Release();
			}
		}

		public override void OnOutputFormatChanged(MediaCodec codec, MediaFormat format)
		{
			if (codec == encoder)
			{
				// The muxer can only accept samples after it has been given the encoder's final
				// format and started.
				mux.AddTrack(codec.OutputFormat);
				mux.Start();
				muxerStarted = true;
			}
		}

		public override void OnError(MediaCodec codec, MediaCodec.CodecException e)
		{
			exception = e;
			// Released twice so that both waits in TranscodeAudio return and the stored exception
			// can be thrown.
			sema.Release();
			sema.Release();
		}

		public async Task<byte[]> TranscodeAudio(byte[] bytes, string filename, string fileExt, Action<int> callback = null)
		{
			progressCallback = callback;
			progressCallback?.Invoke(0);

			// The extractor reads from a path, so the input bytes go through a temporary file.
			Java.IO.File inputFile = Tools.GetTempFile(filename, fileExt, bytes);
			Java.IO.File outputFile = Tools.GetTempFile(Guid.NewGuid().ToString(), ".m4a");

			try
			{
				mediaExtractor = new MediaExtractor();
				mediaExtractor.SetDataSource(inputFile.AbsolutePath);
				// Track 0 is taken as the audio source, and its format gives the rate, channel
				// count and duration.
				mediaExtractor.SelectTrack(0);

				MediaFormat currentFormat = mediaExtractor.GetTrackFormat(0);
				sampleRate = currentFormat.GetInteger(MediaFormat.KeySampleRate);
				channelCount = currentFormat.GetInteger(MediaFormat.KeyChannelCount);
				durationUs = currentFormat.GetLong(MediaFormat.KeyDurationUs);

				// Without a rate or channel count, the timestamp formula cannot work, so the
				// original bytes are returned unchanged.
				if (channelCount == 0 || sampleRate == 0)
				{
					Helper.TryDeleteFile(outputFile);
					return bytes;
				}

				decoder = MediaCodec.CreateDecoderByType(currentFormat.GetString(MediaFormat.KeyMime));
				decoder.SetCallback(this);
				decoder.Configure(currentFormat, null, null, 0);
				decoder.Start();

				mux = new MediaMuxer(outputFile.AbsolutePath, MuxerOutputType.Mpeg4);

				MediaFormat format = MediaFormat.CreateAudioFormat("audio/mp4a-latm", sampleRate, channelCount);
				format.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacprofilelc);
				format.SetInteger(MediaFormat.KeyBitRate, Helper.AudioAttachmentBitrate);

				encoder = MediaCodec.CreateEncoderByType("audio/mp4a-latm");
				encoder.SetCallback(this);
				encoder.Configure(format, null, null, MediaCodecConfigFlags.Encode);
				encoder.Start();

				await sema.WaitAsync();
				await sema.WaitAsync();

				if (exception != null)
				{
					throw exception;
				}
			}
			catch
			{
				Helper.TryDeleteFile(outputFile);
				throw;
			}
			finally
			{
				// Cleanup runs even on the early return, which is why each release is
				// null-guarded.
				sema.Dispose();
				mediaExtractor?.Release();
				decoder?.Stop();
				decoder?.Release();
				// A muxer that never got the encoder's format was not started, and Stop would throw.
				if (muxerStarted)
					mux.Stop();
				mux?.Release();
				encoder?.Stop();
				encoder?.Release();
				Helper.TryDeleteFile(inputFile);
			}
			
			try
			{
				// The file is read only after the muxer has been stopped, and then it is deleted.
				return System.IO.File.ReadAllBytes(outputFile.Path);
			}
			finally { Helper.TryDeleteFile(outputFile); }
		}
	}
}
