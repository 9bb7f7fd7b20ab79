// A stand-in of the Android host: the Material components that 002 calls, plus the namespaces of
// Xamarin.Essentials (the media picker) and Plugin.CurrentActivity.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.AppBar
{
    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public virtual string Title { get; set; }

        internal override string Describe() => $"\"{Title}\"";
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>The host shows the text of the last snackbar shown on the current screen.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        Snackbar(string text) { Text = text; }

        internal string Text { get; }

        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view.Context.GetString(resId));

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public virtual void Show() => Phone.Current.ShowSnackbar(Text);
    }
}

namespace Google.Android.Material.TextField
{
    /// <summary>Setting Error shows it; turning ErrorEnabled off clears it.</summary>
    public class TextInputLayout : LinearLayout
    {
        string _error;

        public TextInputLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public virtual string Error
        {
            get => _error;
            set
            {
                _error = value;
                if (value != null)
                    ErrorEnabled = true;
            }
        }

        public virtual bool ErrorEnabled { get; set; }

        internal override string Describe() => ErrorEnabled && _error != null ? $"error \"{_error}\"" : "";
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>The tabs of a pager, titled by its adapter; a tap on row n by the host selects tab n.</summary>
    public class TabLayout : FrameLayout
    {
        public TabLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal AndroidX.ViewPager.Widget.ViewPager Pager { get; private set; }

        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager) => Pager = viewPager;

        internal override string Describe() => Pager == null ? "" : string.Join(" ", Enumerable.Range(0, Pager.Count)
            .Select(i => i == Pager.CurrentItem ? $"[{Pager.PageTitle(i)}]" : Pager.PageTitle(i)));
    }
}

namespace Google.Android.Material.TabLayout
{
    // 002 imports this namespace and uses none of its types.
    static class NamespacePlaceholder { }
}

namespace Plugin.CurrentActivity
{
    // 002 imports this namespace and uses none of its types.
    static class NamespacePlaceholder { }
}

namespace Xamarin.Essentials
{
    public class FileResult
    {
        internal FileResult(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    /// <summary>The picker's screen comes and goes; the user picks a blank placeholder photo or video, copied to the app's cache.</summary>
    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync() => Pick("placeholder.jpg");

        public static Task<FileResult> PickVideoAsync() => Pick("placeholder.mp4");

        static Task<FileResult> Pick(string placeholder) => Phone.Current.Screens.Visit(() =>
        {
            var folder = Phone.Current.DataFolder("cache").AbsolutePath;
            var path = Path.Combine(folder, "picked_" + Guid.NewGuid().ToString("N") + Path.GetExtension(placeholder));
            File.WriteAllBytes(path, Placeholders.Bytes(placeholder));
            return new FileResult(path);
        });
    }
}
