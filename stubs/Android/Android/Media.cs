// A stand-in of the Android host: Android.Media. No codec: a recording is the placeholder MP4, an
// extractor gives a file as one sample of one video track, and a muxer writes the samples back.
using System;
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

    /// <summary>A file is one video track with one sample: all of its bytes, at time 0.</summary>
    public sealed class MediaExtractor : Java.Lang.Object
    {
        byte[] _data;
        bool _selected;
        bool _read;

        public MediaExtractor() { }

        public int TrackCount => _data == null ? 0 : 1;
        public int SampleTrackIndex => _selected && !_read ? 0 : -1;
        public long SampleTime => _selected && !_read ? 0 : -1;
        public MediaExtractorSampleFlags SampleFlags => MediaExtractorSampleFlags.Sync;

        public void SetDataSource(string path) => _data = File.ReadAllBytes(path);

        public MediaFormat GetTrackFormat(int index) => new MediaFormat("video/avc", _data.Length);

        public void SelectTrack(int index) => _selected = true;

        public void SeekTo(long timeUs, MediaExtractorSeekTo mode) { }

        public int ReadSampleData(Java.Nio.ByteBuffer byteBuf, int offset)
        {
            if (!_selected || _read)
                return -1;
            Array.Copy(_data, 0, byteBuf.Bytes, offset, _data.Length);
            return _data.Length;
        }

        public bool Advance()
        {
            _read = true;
            return false;
        }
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

    /// <summary>Writes the samples it is given, one after the other, to the output file.</summary>
    public sealed class MediaMuxer : Java.Lang.Object
    {
        readonly string _path;
        readonly MemoryStream _samples = new();
        int _tracks;
        bool _started;

        public MediaMuxer(string path, MuxerOutputType format) { _path = path; }

        public int AddTrack(MediaFormat format) => _tracks++;
        public void SetOrientationHint(int degrees) { }
        public void Start() => _started = true;

        public void WriteSampleData(int trackIndex, Java.Nio.ByteBuffer byteBuf, MediaCodec.BufferInfo bufferInfo) =>
            _samples.Write(byteBuf.Bytes, bufferInfo.Offset, bufferInfo.Size);

        public void Stop()
        {
            if (!_started || _samples.Length == 0)
                throw new Java.Lang.IllegalStateException("Failed to stop the muxer");
            _started = false;
            File.WriteAllBytes(_path, _samples.ToArray());
        }

        public void Release() { }
    }

    /// <summary>A video is upright and lasts as long as its MP4 header says.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string _path;

        public MediaMetadataRetriever() { }

        public virtual void SetDataSource(string path) => _path = path;

        public virtual string ExtractMetadata(MetadataKey keyCode) => keyCode switch
        {
            MetadataKey.Duration => Placeholders.Mp4Duration(_path).ToString(),
            MetadataKey.VideoRotation => "0",
            _ => null,
        };
    }

    public class ThumbnailUtils : Java.Lang.Object
    {
        public static Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind) =>
            File.Exists(filePath) ? BitmapFactory.DecodeFile(filePath) : null;
    }
}
