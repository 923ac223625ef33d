// Stand-in for android.webkit's MIME type map and android.media of Mono.Android. There is no microphone,
// no sound and no media codec: the recorder writes an empty file, the player plays a clip of no length,
// and the extractor and codecs report that they cannot read or transcode (callers fall back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Android.Webkit
{
    /// <summary>The device's table of file extensions and MIME types.</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only the extensions in this table are known, so any other extension gives null from
        /// GetMimeTypeFromExtension. Android's map covers many more types.
        /// </summary>
        private static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["webp"] = "image/webp",
            ["heic"] = "image/heic", ["bmp"] = "image/bmp", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp", ["webm"] = "video/webm",
            ["mov"] = "video/quicktime", ["mkv"] = "video/x-matroska", ["m4a"] = "audio/mp4", ["mp3"] = "audio/mpeg", ["aac"] = "audio/aac",
            ["wav"] = "audio/x-wav", ["ogg"] = "audio/ogg", ["pdf"] = "application/pdf", ["zip"] = "application/zip",
            ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html", ["csv"] = "text/comma-separated-values",
            ["json"] = "application/json", ["xml"] = "text/xml", ["db"] = "application/octet-stream",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var t) ? t : null;


        public static string GetFileExtensionFromUrl(string url)
        {
            // A null url throws here, where Android returns an empty string. This stub also skips
            // Android's check of which characters the file name may contain, so it returns an
            // extension for names Android would reject.
            var path = url.Split('?', '#')[0];
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1);
        }
    }
}

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        /// <summary>
        /// Gives a blank bitmap of the requested size and never reads the source's pixels. Android
        /// scales and center-crops the source into the thumbnail.
        /// </summary>
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height) =>
            Android.Graphics.Bitmap.CreateBitmap(width, height, source.BitmapConfig);
    }

    public enum AudioSource { Default = 0, Mic = 1 }

    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }

    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }

    /// <summary>The microphone's recorder: records what it was asked for; the file it makes holds no audio.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        /// <summary>The last recorder's settings, as the app asked for them.</summary>
        public static string LastRequest { get; private set; }

        private string outputFile;
        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        private bool started;

        public MediaRecorder() { }
        public MediaRecorder(Android.Content.Context context) { }

        public void SetAudioSource(AudioSource audioSource) => settings["source"] = audioSource;
        public void SetOutputFormat(OutputFormat outputFormat) => settings["format"] = outputFormat;
        public void SetAudioEncoder(AudioEncoder audioEncoder) => settings["encoder"] = audioEncoder;
        public void SetAudioSamplingRate(int samplingRate) => settings["rate"] = samplingRate;
        public void SetAudioEncodingBitRate(int bitRate) => settings["bitrate"] = bitRate;
        public void SetAudioChannels(int numChannels) => settings["channels"] = numChannels;
        public void SetOutputFile(string path) => outputFile = path;

        public void Prepare()
        {
            if (outputFile == null)
            {
                throw new Java.Lang.IllegalStateException("No output file specified");
            }
            System.IO.File.WriteAllBytes(outputFile, Array.Empty<byte>());
            LastRequest = string.Join(", ", settings.Select(kv => kv.Key + "=" + kv.Value)) + " -> " + outputFile;
        }

        public void Start()
        {
            // Start here does not require an earlier Prepare. Android's recorder throws
            // IllegalStateException when it is started before being prepared.
            started = true;
            Host.Raise("recording audio: " + LastRequest);
        }

        /// <summary>
        /// Pause and Resume do nothing here and never throw, whatever state the recorder is in.
        /// </summary>
        public void Pause() { }
        public void Resume() { }

        public void Stop()
        {
            if (!started)
            {
                throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            }
            started = false;
        }

        public void Release() { }
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>The player: there is no sound, so a clip plays for no time and completes at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string dataSource;
        private bool prepared;

        public event EventHandler Completion;

        /// <summary>
        /// Duration and CurrentPosition are always 0 here. Android reports the clip's length and
        /// position in milliseconds.
        /// </summary>
        public int Duration => 0;
        public int CurrentPosition => 0;
        public bool IsPlaying { get; private set; }

        public Task SetDataSourceAsync(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return Task.FromException(new Java.IO.IOException("setDataSource failed: " + path));
            }
            dataSource = path;
            return Task.CompletedTask;
        }

        public void SetAudioAttributes(AudioAttributes attributes) { }

        public void Prepare()
        {
            if (dataSource == null)
            {
                throw new Java.Lang.IllegalStateException("prepare called in an invalid state");
            }
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("start called in an invalid state");
            }
            IsPlaying = true;
            Host.Raise("playing: " + dataSource);
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                if (IsPlaying)
                {
                    IsPlaying = false;
                    Completion?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public void Pause() => IsPlaying = false;
        /// <summary>
        /// SeekTo ignores its argument; there is no position to move.
        /// </summary>
        public void SeekTo(int msec) { }
        public void Stop() => IsPlaying = false;

        public void Release()
        {
            IsPlaying = false;
            prepared = false;
        }
    }

    public enum Option { PreviousSync = 0, NextSync = 1, ClosestSync = 2, Closest = 3 }

    /// <summary>Reads frames and metadata of a media file: no decoder, so there is no frame to give.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        public void SetDataSource(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new Java.Lang.IllegalArgumentException("setDataSource failed: " + path);
            }
        }

        /// <summary>
        /// Always null here, even for a readable video. Android returns a frame when it can decode
        /// one.
        /// </summary>
        public Android.Graphics.Bitmap GetFrameAtTime(long timeUs, Option option) => null;

        public void Release() { }
    }

    public class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeySampleRate = "sample-rate";
        public const string KeyChannelCount = "channel-count";
        public const string KeyDurationUs = "durationUs";
        public const string KeyAacProfile = "aac-profile";
        public const string KeyBitRate = "bitrate";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyColorFormat = "color-format";
        public const string KeyFrameRate = "frame-rate";
        public const string KeyIFrameInterval = "i-frame-interval";
        public const string KeyRotation = "rotation-degrees";
        public const string KeyStride = "stride";
        public const string KeySliceHeight = "slice-height";
        public const string KeyMaxInputSize = "max-input-size";

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
        {
            var format = new MediaFormat();
            format.values[KeyMime] = mime;
            format.values[KeySampleRate] = sampleRate;
            format.values[KeyChannelCount] = channelCount;
            return format;
        }

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat();
            format.values[KeyMime] = mime;
            format.values[KeyWidth] = width;
            format.values[KeyHeight] = height;
            return format;
        }

        public bool ContainsKey(string name) => values.ContainsKey(name);

        public int GetInteger(string name) => values.TryGetValue(name, out var v) ? Convert.ToInt32(v) : throw new Java.Lang.NullPointerException(name);
        public long GetLong(string name) => values.TryGetValue(name, out var v) ? Convert.ToInt64(v) : throw new Java.Lang.NullPointerException(name);
        public string GetString(string name) => values.TryGetValue(name, out var v) ? (string)v : null;
        public void SetInteger(string name, int value) => values[name] = value;
    }

    /// <summary>Reads encoded samples from a media file: the device has no extractor, so no file can be opened.</summary>
    public class MediaExtractor : Java.Lang.Object
    {
        public long SampleTime => -1;
        public int TrackCount => 0;

        /// <summary>
        /// Always throws, whatever the file. Android's extractor opens files in the formats it
        /// supports.
        /// </summary>
        public void SetDataSource(string path) => throw new Java.IO.IOException("Failed to instantiate extractor.");

        public void SelectTrack(int index) => throw new Java.Lang.IllegalStateException("no data source");
        public MediaFormat GetTrackFormat(int index) => throw new Java.Lang.IllegalStateException("no data source");
        public int ReadSampleData(Java.Nio.ByteBuffer byteBuf, int offset) => -1;
        public bool Advance() => false;
        public void Release() { }
    }

    [Flags]
    public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1, SyncFrame = 1, CodecConfig = 2, EndOfStream = 4 }

    [Flags]
    public enum MediaCodecConfigFlags { None = 0, Encode = 1 }

    public enum MediaCodecProfileType { Aacprofilemain = 1, Aacprofilelc = 2 }

    public enum MuxerOutputType { Mpeg4 = 0, Webm = 1, ThreeGpp = 2 }

    /// <summary>The device's media codecs: there are none, so none can be made.</summary>
    public sealed class MediaCodec : Java.Lang.Object
    {
        private MediaCodec() { }

        /// <summary>
        /// Both factories always throw here. Android returns a codec when the device supports the
        /// type.
        /// </summary>
        public static MediaCodec CreateDecoderByType(string type) => throw new Java.IO.IOException("No decoder for " + type);
        public static MediaCodec CreateEncoderByType(string type) => throw new Java.IO.IOException("No encoder for " + type);

        public MediaFormat OutputFormat => throw new Java.Lang.IllegalStateException();

        public void SetCallback(Callback cb) { }
        public void Configure(MediaFormat format, Java.Lang.Object surface, Java.Lang.Object crypto, MediaCodecConfigFlags flags) { }
        public void Start() { }
        public void Stop() { }
        public void Release() { }
        public Java.Nio.ByteBuffer GetInputBuffer(int index) => throw new Java.Lang.IllegalStateException();
        public Java.Nio.ByteBuffer GetOutputBuffer(int index) => throw new Java.Lang.IllegalStateException();
        public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags) { }
        public void ReleaseOutputBuffer(int index, bool render) { }

        public sealed class BufferInfo : Java.Lang.Object
        {
            public int Offset { get; set; }
            public int Size { get; set; }
            public long PresentationTimeUs { get; set; }
            public MediaCodecBufferFlags Flags { get; set; }

            public void Set(int newOffset, int newSize, long newTimeUs, MediaCodecBufferFlags newFlags)
            {
                Offset = newOffset;
                Size = newSize;
                PresentationTimeUs = newTimeUs;
                Flags = newFlags;
            }
        }

        public sealed class CodecException : Java.Lang.IllegalStateException
        {
            public CodecException(string message) : base(message) { }
        }

        public abstract class Callback : Java.Lang.Object
        {
            protected Callback() { }
            protected Callback(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

            public abstract void OnInputBufferAvailable(MediaCodec codec, int index);
            public abstract void OnOutputBufferAvailable(MediaCodec codec, int index, BufferInfo info);
            public abstract void OnOutputFormatChanged(MediaCodec codec, MediaFormat format);
            public abstract void OnError(MediaCodec codec, CodecException e);
        }
    }

    /// <summary>Writes encoded samples into a container file: nothing reaches it without a codec.</summary>
    public class MediaMuxer : Java.Lang.Object
    {
        /// <summary>
        /// The path is ignored and no file is created. Android's muxer opens or creates the output
        /// file in its constructor.
        /// </summary>
        public MediaMuxer(string path, MuxerOutputType format) { }

        public void SetOrientationHint(int degrees) { }

        public int AddTrack(MediaFormat format) => throw new Java.Lang.IllegalStateException("Muxer is not initialized.");
        public void Start() => throw new Java.Lang.IllegalStateException("Muxer is not initialized.");
        public void WriteSampleData(int trackIndex, Java.Nio.ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo) => throw new Java.Lang.IllegalStateException("Muxer is not initialized.");
        public void Stop() { }
        public void Release() { }
    }
}
