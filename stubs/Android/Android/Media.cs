// A stand-in of the Android host: Android.Media. No codec: a recording is the placeholder MP4, an
// extractor cuts a file into the timed samples of one video track, and a muxer writes samples
// back as an MP4 file that lasts as long as they span.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Host;
using Android.Provider;

namespace Android.Media
{
    public enum AudioSource { Default = 0 }

    public enum VideoSource { Camera = 1 }

    public enum VideoEncoder { H264 = 2 }

    public enum CamcorderQuality { High = 1, Q480p = 4, Q720p = 5, Q1080p = 6 }

    public enum MuxerOutputType { Mpeg4 = 0 }

    public enum MetadataKey { Duration = 9, VideoRotation = 24 }

    public enum MediaExtractorSeekTo { ClosestSync = 2 }

    [Flags]
    public enum MediaExtractorSampleFlags { None = 0, Sync = 1, Encrypted = 2 }

    [Flags]
    public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1 }

    public class CamcorderProfile : Java.Lang.Object
    {
        CamcorderProfile() { }

        public VideoEncoder VideoCodec { get; set; }
        public int VideoFrameWidth { get; set; }
        public int VideoFrameHeight { get; set; }

        public static bool HasProfile(int cameraId, CamcorderQuality quality) => true;

        /// <summary>
        /// The profile's codec and frame size are left at their default values; Android fills them
        /// from the device's profile for that quality.
        /// </summary>
        public static CamcorderProfile Get(int cameraId, CamcorderQuality quality) => new CamcorderProfile();
    }

    /// <summary>Stopping the recorder writes the placeholder MP4 to the output file.</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        string _outputFile;
        bool _started;

        public MediaRecorder() { }

        public virtual void SetCamera(Android.Hardware.Camera c) { }
        public virtual void SetAudioSource(AudioSource audioSource) { }
        public virtual void SetVideoSource(VideoSource videoSource) { }
        public virtual void SetProfile(CamcorderProfile profile) { }
        public virtual void SetOutputFile(string path) => _outputFile = path;
        public virtual void SetOrientationHint(int degrees) { }

        public virtual void Prepare()
        {
            if (_outputFile == null)
                throw new Java.Lang.IllegalStateException("No output file.");
        }

        public virtual void Start() => _started = true;

        public virtual void Stop()
        {
            if (!_started)
                throw new Java.Lang.IllegalStateException("Not recording.");
            _started = false;
            File.WriteAllBytes(_outputFile, Placeholders.Bytes("placeholder.mp4"));
        }

        public virtual void Reset() => _started = false;
        public virtual void Release() { }
    }

    public sealed class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeyMaxInputSize = "max-input-size";

        readonly Dictionary<string, object> _values = new();

        internal MediaFormat(string mime, int maxInputSize)
        {
            _values[KeyMime] = mime;
            _values[KeyMaxInputSize] = maxInputSize;
        }

        public bool ContainsKey(string name) => _values.ContainsKey(name);
        public string GetString(string name) => _values[name] as string;
        public int GetInteger(string name) => (int)_values[name];
    }

    /// <summary>
    /// A file is one video track: its bytes cut into one sample for each 100 ms of its duration
    /// (as its MP4 header gives it), with the times spread evenly from 0 to the duration. Every
    /// sample is a sync sample.
    /// </summary>
    public sealed class MediaExtractor : Java.Lang.Object
    {
        const long SampleSpanUs = 100_000;

        byte[] _data;
        long _durationUs;
        int _samples;
        int _index;
        bool _selected;

        public MediaExtractor() { }

        public int TrackCount => _data == null ? 0 : 1;
        public int SampleTrackIndex => HasSample ? 0 : -1;
        public long SampleTime => HasSample ? TimeOf(_index) : -1;
        public MediaExtractorSampleFlags SampleFlags => MediaExtractorSampleFlags.Sync;

        bool HasSample => _selected && _index < _samples;

        public void SetDataSource(string path)
        {
            _data = File.ReadAllBytes(path);
            _durationUs = Placeholders.Mp4Duration(_data) * 1000L;
            _samples = (int)Math.Max(1, Math.Min(_durationUs / SampleSpanUs + 1, _data.Length));
        }

        /// <summary>
        /// The index is ignored, and the format holds only the mime type and a maximum input size;
        /// Android's video track format also gives width, height, duration and more.
        /// </summary>
        public MediaFormat GetTrackFormat(int index) => new MediaFormat("video/avc", _data.Length / _samples + 1);

        public void SelectTrack(int index) => _selected = true;
        public void Release() { }

        /// <summary>Goes to the sample whose time is closest to timeUs.</summary>
        public void SeekTo(long timeUs, MediaExtractorSeekTo mode)
        {
            _index = 0;
            while (_index + 1 < _samples && Math.Abs(TimeOf(_index + 1) - timeUs) < Math.Abs(TimeOf(_index) - timeUs))
                _index++;
        }

        public int ReadSampleData(Java.Nio.ByteBuffer byteBuf, int offset)
        {
            if (!HasSample)
                return -1;
            var start = Start(_index);
            var size = Start(_index + 1) - start;
            Array.Copy(_data, start, byteBuf.Bytes, offset, size);
            return size;
        }

        public bool Advance()
        {
            if (_index < _samples)
                _index++;
            return HasSample;
        }

        int Start(int sample) => (int)((long)_data.Length * sample / _samples);

        long TimeOf(int sample) => _samples == 1 ? 0 : _durationUs * sample / (_samples - 1);
    }

    public sealed class MediaCodec : Java.Lang.Object
    {
        MediaCodec() { }

        public sealed class BufferInfo : Java.Lang.Object
        {
            public BufferInfo() { }

            public int Offset { get; set; }
            public int Size { get; set; }
            public long PresentationTimeUs { get; set; }
            public MediaCodecBufferFlags Flags { get; set; }
        }
    }

    /// <summary>
    /// Writes the samples it is given, one after the other, in the media data of an MP4 file
    /// whose movie header lasts the span of their times.
    /// </summary>
    public sealed class MediaMuxer : Java.Lang.Object
    {
        readonly string _path;
        readonly MemoryStream _samples = new();
        long _firstUs = -1;
        long _lastUs;
        int _tracks;
        bool _started;

        public MediaMuxer(string path, MuxerOutputType format) { _path = path; }

        /// <summary>
        /// Tracks can be added at any time; Android throws IllegalStateException once the muxer has
        /// started.
        /// </summary>
        public int AddTrack(MediaFormat format) => _tracks++;
        public void SetOrientationHint(int degrees) { }
        public void Start() => _started = true;

        /// <summary>
        /// The track index is ignored, and samples are taken before Start too; Android throws
        /// IllegalStateException for a sample written before Start.
        /// </summary>
        public void WriteSampleData(int trackIndex, Java.Nio.ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo)
        {
            _samples.Write(byteBuf.Bytes, bufferInfo.Offset, bufferInfo.Size);
            if (_firstUs < 0)
                _firstUs = bufferInfo.PresentationTimeUs;
            _lastUs = bufferInfo.PresentationTimeUs;
        }

        public void Stop()
        {
            if (!_started || _samples.Length == 0)
                throw new Java.Lang.IllegalStateException("Failed to stop the muxer");
            _started = false;

            // The movie header (version 0): times, a timescale of 1000 and the duration in ms,
            // then rate, volume, matrix and the next track id.
            var mvhd = new byte[100];
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(12), 1000);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(16), (uint)((_lastUs - _firstUs) / 1000));
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(20), 0x00010000);
            BinaryPrimitives.WriteUInt16BigEndian(mvhd.AsSpan(24), 0x0100);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(36), 0x00010000);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(52), 0x00010000);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(68), 0x40000000);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(96), (uint)_tracks + 1);

            using var file = File.Create(_path);
            WriteBox(file, "ftyp", System.Text.Encoding.ASCII.GetBytes("isom\0\0\0\0isom"));
            WriteBox(file, "mdat", _samples.ToArray());
            using var moov = new MemoryStream();
            WriteBox(moov, "mvhd", mvhd);
            WriteBox(file, "moov", moov.ToArray());
        }

        public void Release() { }

        static void WriteBox(Stream stream, string type, byte[] content)
        {
            var header = new byte[8];
            BinaryPrimitives.WriteUInt32BigEndian(header, (uint)(content.Length + 8));
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
            stream.Write(header);
            stream.Write(content);
        }
    }

    /// <summary>A video is upright and lasts as long as its MP4 header says.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string _path;

        public MediaMetadataRetriever() { }

        public virtual void SetDataSource(string path) => _path = path;
        public virtual void Release() { }

        public virtual string ExtractMetadata(MetadataKey keyCode) => keyCode switch
        {
            MetadataKey.Duration => Placeholders.Mp4Duration(_path).ToString(),
            MetadataKey.VideoRotation => "0",
            _ => null,
        };
    }

    public class ThumbnailUtils : Java.Lang.Object
    {
        /// <summary>
        /// The video file itself goes through DecodeFile, so any non-empty file gives a 640x480
        /// bitmap; Android takes a frame from the video and scales it for the kind.
        /// </summary>
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind) => BitmapFactory.DecodeFile(filePath);
    }
}
