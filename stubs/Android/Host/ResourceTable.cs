// A stand-in of the Android host: the app's resources, read from its Resource class and the
// Resources/layout and Resources/values files copied next to its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Host
{
    sealed class ResourceTable
    {
        // kind ("id", "string", "layout", ...) -> name -> value, from the app's Resource class
        readonly Dictionary<string, Dictionary<string, int>> _ids = new();
        readonly Dictionary<(string Kind, string Name), XElement> _values = new();
        readonly Dictionary<string, XDocument> _layouts = new();
        Dictionary<string, Type> _viewTypes;

        public ResourceTable(Assembly app)
        {
            App = app;
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null)
                ?? throw new InvalidOperationException($"{app.GetName().Name} has no Resource class.");
            foreach (var kind in resource.GetNestedTypes())
                _ids[kind.Name.ToLowerInvariant()] = kind.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(int))
                    .ToDictionary(f => f.Name, f => (int)f.GetValue(null));

            Folder = Path.Combine(Path.GetDirectoryName(app.Location) ?? AppContext.BaseDirectory, "Resources");
            var values = Path.Combine(Folder, "values");
            if (Directory.Exists(values))
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var element in XDocument.Load(file).Root.Elements())
                        _values[(element.Name.LocalName, (string)element.Attribute("name"))] = element;
        }

        public Assembly App { get; }
        public string Folder { get; }

        /// <summary>The view classes of this stand-in and of the app, by full name, and by short name for Android's own.</summary>
        public Dictionary<string, Type> ViewTypes => _viewTypes ??= typeof(Android.Views.View).Assembly.GetTypes()
            .Concat(App.GetTypes())
            .Where(t => typeof(Android.Views.View).IsAssignableFrom(t) && !t.IsAbstract && (t.IsPublic || t.IsNestedPublic))
            .SelectMany(t => t.Namespace is "Android.Widget" or "Android.Views" or "Android.Webkit"
                ? new[] { (Key: t.FullName, Type: t), (Key: t.Name, Type: t) } : new[] { (Key: t.FullName, Type: t) })
            .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Type, StringComparer.OrdinalIgnoreCase);

        public int Id(string kind, string name) =>
            _ids.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id) ? id : 0;

        public string Name(string kind, int id) =>
            _ids.TryGetValue(kind, out var names) ? names.FirstOrDefault(p => p.Value == id).Key : null;

        /// <summary>"@string/x", "@id/x", "@+id/x" or "@drawable/x" to the id of Resource.Kind.x.</summary>
        public int Reference(string reference)
        {
            var m = Regex.Match(reference ?? "", @"^@\+?(\w+)/(\w+)$");
            return m.Success ? Id(m.Groups[1].Value, m.Groups[2].Value) : 0;
        }

        public string GetString(int id) => Text(Value("string", Name("string", id), id));

        public string GetString(string name) => Text(Value("string", name, 0));

        public string[] GetStringArray(int id) =>
            Value("string-array", Name("array", id), id).Elements("item").Select(Text).ToArray();

        /// <summary>A literal text, or the string an "@string/x" reference names.</summary>
        public string Resolve(string text) =>
            text != null && text.StartsWith("@string/") ? GetString(text["@string/".Length..]) : text;

        public XDocument Layout(int id)
        {
            var name = Name("layout", id) ?? throw new KeyNotFoundException($"No layout resource 0x{id:x}.");
            if (!_layouts.TryGetValue(name, out var layout))
            {
                var file = Path.Combine(Folder, "layout", name + ".xml");
                if (!File.Exists(file))
                    throw new FileNotFoundException($"Layout {name} is not in {Path.GetDirectoryName(file)}.", file);
                _layouts[name] = layout = XDocument.Load(file);
            }
            return layout;
        }

        XElement Value(string element, string name, int id)
        {
            if (name != null && _values.TryGetValue((element, name), out var value))
                return value;
            // A missing value throws KeyNotFoundException here, where Android's Resources throws
            // Resources.NotFoundException.
            throw new KeyNotFoundException($"No {element} resource {name ?? "0x" + id.ToString("x")} in {Folder}/values.");
        }

        string Text(XElement element)
        {
            var text = element.Value.Trim();
            if (text.StartsWith("@string/"))
                return Resolve(text);
            if (text.Length > 1 && text[0] == '"' && text[^1] == '"')
                text = text[1..^1];
            // Only backslash-n, backslash-apostrophe and backslash-quote escapes, plus quotes
            // around the whole text, are handled here; Android also unescapes others such as
            // backslash-t and backslash-u, and collapses runs of whitespace outside quotes.
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }
    }
}
