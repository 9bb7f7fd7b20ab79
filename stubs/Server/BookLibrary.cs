// A stand-in replacement of the maker's API: the e-book library. The shipped books (Data/books/<name>/, an
// unpacked EPUB each) are zipped into the objects folder at start, and their details read from their package.
using System.IO.Compression;
using System.Xml.Linq;
using Calrara.Sdk.Models.V1;

namespace Calrara.Server
{
    public class BookLibrary
    {
        private const string Seed = "Data/books/";

        private readonly Store _store;
        private readonly Dictionary<string, BookDetailResponse> _books = new Dictionary<string, BookDetailResponse>();

        public BookLibrary(Store store)
        {
            _store = store;
            foreach (var book in SeedFiles.Under(Seed).GroupBy(name => name.Substring(Seed.Length).Split('/')[0]))
            {
                var resourcePath = $"books/{book.Key}.epub";
                var path = store.ObjectPath(resourcePath);
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    Pack(Seed + book.Key + "/", book, path);
                }
                _books[resourcePath] = ReadDetail(path, resourcePath);
            }
        }

        public static void Map(IEndpointRouteBuilder api)
        {
            api.MapGet("/books", (BookLibrary books) =>
                Api.Json(books._books.Values.Select(b => new BookResponse { Title = b.Title, ResourcePath = b.ResourcePath }).ToList()));
            api.MapGet("/books/info", (string resourcePath, BookLibrary books) =>
                books.Find(resourcePath) is BookDetailResponse book ? Api.Json(book) : Api.Error(StatusCodes.Status404NotFound, "Book not found."));
            api.MapGet("/books/download", (string resourcePath, BookLibrary books) =>
                books.Find(resourcePath) == null
                    ? Api.Error(StatusCodes.Status404NotFound, "Book not found.")
                    : Results.File(books._store.ObjectPath(resourcePath), "application/epub+zip"));
        }

        public BookDetailResponse Find(string resourcePath)
        {
            return resourcePath != null && _books.TryGetValue(resourcePath, out var book) ? book : null;
        }

        /// <summary>
        /// The mimetype entry goes first and uncompressed, as EPUB readers expect.
        /// </summary>
        private static void Pack(string prefix, IEnumerable<string> names, string path)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var name in names.OrderBy(n => n == prefix + "mimetype" ? 0 : 1))
                {
                    var stored = name == prefix + "mimetype";
                    var entry = zip.CreateEntry(name.Substring(prefix.Length), stored ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    using (var target = entry.Open())
                    using (var source = SeedFiles.Open(name))
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }

        /// <summary>
        /// Title, creator, publisher and description from the package document that
        /// META-INF/container.xml points at.
        /// </summary>
        private static BookDetailResponse ReadDetail(string path, string resourcePath)
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                XDocument Load(string entry)
                {
                    using (var stream = zip.GetEntry(entry).Open())
                    {
                        return XDocument.Load(stream);
                    }
                }
                var rootFile = Load("META-INF/container.xml").Descendants().First(e => e.Name.LocalName == "rootfile");
                var package = Load(rootFile.Attribute("full-path").Value);
                string Metadata(string name) => package.Descendants(XName.Get(name, "http://purl.org/dc/elements/1.1/")).FirstOrDefault()?.Value;
                return new BookDetailResponse
                {
                    Title = Metadata("title"),
                    Author = Metadata("creator"),
                    Publisher = Metadata("publisher"),
                    Description = Metadata("description"),
                    ResourcePath = resourcePath
                };
            }
        }
    }
}
