using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Calrara.App.Services;
using Calrara.Server;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The reader's paging over the seed's book, packed from the server's files as it packs them.
    /// </summary>
    public class EPubServiceTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("calrara-epub-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void PagesStopAtTheEndsOfTheBookAndClosingRemovesItsAssets()
        {
            var path = Path.Combine(_dir, "lighthouse-cat.epub");
            var server = typeof(ServerApp).Assembly;
            const string seed = "Data/books/lighthouse-cat/";
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var name in server.GetManifestResourceNames().Where(n => n.StartsWith(seed, StringComparison.Ordinal)))
                {
                    using (var target = zip.CreateEntry(name.Substring(seed.Length)).Open())
                    using (var source = server.GetManifestResourceStream(name))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            var book = new EPubService(path);

            Assert.Contains("The Old Tower", book.LoadBook());
            Assert.True(File.Exists(Path.Combine(book.GetAssetPath(), "cover.jpg")));
            Assert.Null(book.ReadPreviousPage());
            Assert.Contains("The Storm", book.ReadNextPage());
            Assert.Contains("Home Safe", book.ReadNextPage());
            Assert.Null(book.ReadNextPage());
            Assert.Equal(3, book.PageNumber);
            Assert.Contains("Home Safe", book.ReadCurrentPage());

            book.CloseBook();
            Assert.False(Directory.Exists(book.GetAssetPath()));
        }
    }
}
