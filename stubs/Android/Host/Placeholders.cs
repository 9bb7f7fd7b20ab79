// A stand-in of the Android host: the blank placeholder media shipped in stubs/Android/Media (a
// JPEG photo, a PNG image, a 5 second MP4 video) and the duration of an MP4 file.
using System;
using System.Buffers.Binary;
using System.IO;

namespace Android.Host
{
    static class Placeholders
    {
        public static byte[] Bytes(string name)
        {
            using var stream = typeof(Placeholders).Assembly.GetManifestResourceStream(name)
                ?? throw new FileNotFoundException("No placeholder " + name);
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>The duration in ms from the movie header (moov/mvhd) of an MP4 file, or 0.</summary>
        public static int Mp4Duration(string path) =>
            Mp4Duration(File.Exists(path) ? File.ReadAllBytes(path) : Array.Empty<byte>());

        /// <summary>The duration in ms from the movie header of the bytes of an MP4 file, or 0.</summary>
        public static int Mp4Duration(byte[] data)
        {
            var (moov, moovEnd) = Find(data, 0, data.Length, "moov");
            var mvhd = moov < 0 ? -1 : Find(data, moov, moovEnd, "mvhd").Start;
            if (mvhd < 0)
                return 0;
            var version = data[mvhd];
            var at = mvhd + (version == 1 ? 20 : 12);
            long timescale = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(at));
            long duration = version == 1
                ? (long)BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(at + 4))
                : BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(at + 4));
            return timescale == 0 ? 0 : (int)(duration * 1000 / timescale);
        }

        /// <summary>The content (start, end) of the first box of this type between start and end.</summary>
        static (int Start, int End) Find(byte[] data, int start, int end, string type)
        {
            while (start + 8 <= end)
            {
                var size = (long)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(start));
                var header = 8;
                if (size == 1 && start + 16 <= end)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(start + 8));
                    header = 16;
                }
                else if (size == 0)
                    size = end - start;
                if (size < header || start + size > end)
                    break;
                if (System.Text.Encoding.ASCII.GetString(data, start + 4, 4) == type)
                    return (start + header, (int)(start + size));
                start += (int)size;
            }
            return (-1, -1);
        }
    }
}
