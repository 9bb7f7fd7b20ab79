// A stand-in of the Android host: Android.Graphics and Android.Webkit. No image is decoded or
// drawn: a bitmap only knows its size, saving one writes a blank placeholder image, and a canvas
// draws nothing.
using System;
using System.IO;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Widget;

namespace Android.Graphics
{
    public enum ImageFormatType { Rgb565 = 4, Jpeg = 256 }

    public class Matrix : Java.Lang.Object
    {
        public Matrix() { }

        /// <summary>
        /// Returns true and leaves the matrix unchanged; Android adds the rotation to the matrix.
        /// </summary>
        public bool PostRotate(float degrees) => true;
    }

    // Nothing is drawn, so a colour holds no value.
    public readonly struct Color
    {
        public static Color White => default;
        public static Color LightGray => default;
        public static Color DarkGray => default;
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }

        public Color Color { get; set; }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }

        public virtual void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public virtual void DrawCircle(float cx, float cy, float radius, Paint paint) { }
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        internal SurfaceTexture() { }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(string placeholder) { Placeholder = placeholder; }

            internal string Placeholder { get; }

            public static CompressFormat Jpeg { get; } = new CompressFormat("placeholder.jpg");
            public static CompressFormat Png { get; } = new CompressFormat("placeholder.png");
        }

        /// <summary>
        /// The matrix and source pixels are ignored, so the result is always width by height;
        /// Android maps the rectangle through the matrix, so a 90-degree rotation swaps the two
        /// sides.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) =>
            new Bitmap(width, height);

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(dstWidth, dstHeight);

        /// <summary>Writes the blank placeholder image of the format.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Placeholders.Bytes(format.Placeholder));
            return true;
        }

        public void Recycle() { }
    }

    /// <summary>Any file or data decodes to a 640x480 bitmap (scaled down by InSampleSize).</summary>
    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public Options() { }

            public int InSampleSize { get; set; } = 1;
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var scale = Math.Max(1, opts?.InSampleSize ?? 1);
            // Any non-empty length decodes, whatever the bytes are; Android returns null for data
            // it cannot decode as an image.
            return length > 0 ? new Bitmap(640 / scale, 480 / scale) : null;
        }

        /// <summary>
        /// Any non-empty file counts as an image here; Android returns null for a file it cannot
        /// decode.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) =>
            File.Exists(pathName) && new FileInfo(pathName).Length > 0 ? new Bitmap(640, 480) : null;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(string name) { Name = name; }

        internal string Name { get; }
    }
}

namespace Android.Webkit
{
    public abstract class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public abstract bool BuiltInZoomControls { set; }
        public abstract bool DisplayZoomControls { set; }
        public abstract bool LoadWithOverviewMode { set; }
        public abstract bool UseWideViewPort { set; }

        internal sealed class Settings : WebSettings
        {
            public override bool BuiltInZoomControls { set { } }
            public override bool DisplayZoomControls { set { } }
            public override bool LoadWithOverviewMode { set { } }
            public override bool UseWideViewPort { set { } }
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>Keeps the HTML it is given; the page starts and finishes loading on the looper.</summary>
    public class WebView : FrameLayout
    {
        WebViewClient _client = new WebViewClient();

        public WebView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal string Html { get; private set; }

        public virtual WebSettings Settings { get; } = new WebSettings.Settings();

        public virtual void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Html = data;
            var url = baseUrl ?? "about:blank";
            Phone.Current.Looper.Post(() =>
            {
                _client.OnPageStarted(this, url, null);
                _client.OnPageFinished(this, url);
            });
        }

        internal override string Describe()
        {
            var text = System.Text.RegularExpressions.Regex.Replace(Html ?? "", "<[^>]*>|\\s+", " ").Trim();
            return $"\"{(text.Length > 60 ? text[..60] + "..." : text)}\"";
        }
    }
}
