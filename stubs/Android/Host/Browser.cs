// A stand-in of the Android host: the web browser and the shared preferences files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Host
{
    /// <summary>
    /// Opens a URL: GETs it, following http(s) redirects itself; a redirect to another scheme
    /// leaves the browser and comes back to the app as an ActionView intent with that URI.
    /// </summary>
    sealed class Browser
    {
        readonly Phone _phone;

        public Browser(Phone phone) { _phone = phone; }

        public string Url { get; private set; }

        public void Open(Android.Net.Uri uri)
        {
            // Counted as pending work, so that the phone is not idle while the page loads.
            _phone.Looper.OperationStarted();
            Task.Run(async () =>
            {
                try
                {
                    await Load(uri.ToString());
                }
                catch (Exception e) when (e is HttpRequestException or TaskCanceledException or UriFormatException)
                {
                    Log.Error("Browser", $"{uri}: {e.Message}");
                }
                finally
                {
                    _phone.Looper.OperationCompleted();
                }
            });
        }

        async Task Load(string url)
        {
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            for (var hops = 0; hops < 20; hops++)
            {
                Url = url;
                using var response = await client.GetAsync(url);
                var location = response.Headers.Location;
                // Any response that is not a redirect ends the load, leaving Url at that page;
                // unlike a real browser, its body is never read or shown.
                if ((int)response.StatusCode < 300 || (int)response.StatusCode >= 400 || location == null)
                    return;
                var next = location.IsAbsoluteUri ? location.OriginalString : new Uri(new Uri(url), location).AbsoluteUri;
                var scheme = Android.Net.Uri.Parse(next).Scheme;
                if (scheme != "http" && scheme != "https")
                {
                    Url = null;
                    _phone.Screens.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(next)));
                    return;
                }
                url = next;
            }
        }
    }

    /// <summary>String preferences, kept in shared_prefs/NAME.xml as Android does.</summary>
    sealed class SharedPreferences : ISharedPreferences
    {
        readonly string _file;
        readonly Dictionary<string, string> _values;

        public SharedPreferences(string file)
        {
            _file = file;
            // Only string entries are read and stored, unlike Android, whose preferences file also
            // holds int, long, float, boolean and string-set values.
            _values = System.IO.File.Exists(file)
                ? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences _preferences;
            readonly List<Action<Dictionary<string, string>>> _changes = new();

            public Editor(SharedPreferences preferences) { _preferences = preferences; }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes.Add(values =>
                {
                    if (value == null)
                        values.Remove(key);
                    else
                        values[key] = value;
                });
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(values => values.Remove(key));
                return this;
            }

            /// <summary>
            /// A failed save throws here, so this returns true or throws, where Android's commit
            /// returns false on a failed write.
            /// </summary>
            public bool Commit()
            {
                var values = _preferences._values;
                lock (values)
                {
                    _changes.ForEach(change => change(values));
                    _changes.Clear();
                    new XDocument(new XElement("map", values.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value))))
                        .Save(_preferences._file);
                }
                return true;
            }
        }
    }
}
