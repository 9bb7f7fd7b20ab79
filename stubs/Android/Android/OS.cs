// A stand-in of the Android host: Android.OS, Android.Net, Android.Util and the small namespaces.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new();

        public Bundle() { }

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => Get(key) as string;
        public void PutInt(string key, int value) => _values[key] = value;
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;

        internal void Put(string key, object value) => _values[key] = value;
        internal object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    // Only the number of the API level is read.
    public enum BuildVersionCodes { }

    public class Build
    {
        public class VERSION
        {
            /// <summary>
            /// The API level is fixed at 29; on Android it is the level of the device that runs the
            /// app.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)29;
        }
    }

    public interface IBinder { }

    /// <summary>External storage is mounted (its app folder lies under the phone's data folder).</summary>
    public class Environment
    {
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState => MediaMounted;
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        internal Uri() { }

        public abstract string Scheme { get; }
        public abstract Builder BuildUpon();

        public static Uri Parse(string uriString) => new StringUri(uriString);

        public virtual string GetQueryParameter(string key)
        {
            var text = ToString();
            var query = text.IndexOf('?');
            if (query < 0)
                return null;
            var end = text.IndexOf('#', query);
            foreach (var pair in text[(query + 1)..(end < 0 ? text.Length : end)].Split('&'))
            {
                var parts = pair.Split('=', 2);
                if (System.Uri.UnescapeDataString(parts[0]) == key)
                    return parts.Length > 1 ? System.Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return null;
        }

        public sealed class Builder : Java.Lang.Object
        {
            string _text;

            internal Builder(string text) { _text = text; }

            public Builder ClearQuery()
            {
                var query = _text.IndexOf('?');
                if (query >= 0)
                {
                    var fragment = _text.IndexOf('#', query);
                    _text = _text[..query] + (fragment < 0 ? "" : _text[fragment..]);
                }
                return this;
            }

            public Uri Build() => new StringUri(_text);
        }

        sealed class StringUri : Uri
        {
            readonly string _text;

            public StringUri(string text) { _text = text; }

            public override string Scheme
            {
                get
                {
                    var colon = _text.IndexOf(':');
                    return colon > 0 && System.Text.RegularExpressions.Regex.IsMatch(_text[..colon], "^[A-Za-z][A-Za-z0-9+.-]*$")
                        ? _text[..colon] : null;
                }
            }

            public override Builder BuildUpon() => new Builder(_text);
            public override string ToString() => _text;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }

        public bool IsConnected => true;
        public ConnectivityType Type => ConnectivityType.Wifi;
    }

    /// <summary>The phone has Wi-Fi until the host switches it off; it has no mobile data.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        public NetworkInfo ActiveNetworkInfo => Phone.Current.Wifi ? new NetworkInfo() : null;
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    /// <summary>Logcat is the standard error stream.</summary>
    public sealed class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs() { }
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind { MiniKind = 1 }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.Database
{
    // 002 imports this namespace and uses none of its types.
    static class NamespacePlaceholder { }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }

    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}
