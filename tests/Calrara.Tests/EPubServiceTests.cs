/*
 * Pages through the seed book that the server's book library writes into a fresh store in a temp
 * folder. It checks for null at both ends, checks the page count, and checks that closing deletes
 * the unpacked assets.
 */
using System;
using System.IO;
using Calrara.App.Services;
using Calrara.Server;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The reader's paging over the seed's book, as the server's book library packs it.
    /// </summary>
    public class EPubServiceTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("calrara-epub-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void PagesStopAtTheEndsOfTheBookAndClosingRemovesItsAssets()
        {
            var store = Store.Open(_dir);
            // Kept only for what its constructor writes into the store; the instance itself is
            // unused.
            new BookLibrary(store);
            var path = store.ObjectPath("books/lighthouse-cat.epub");
            var book = new EPubService(path);

            Assert.Contains("The Old Tower", book.LoadBook());
            Assert.True(File.Exists(Path.Combine(book.GetAssetPath(), "cover.jpg")));
            Assert.Null(book.ReadPreviousPage());
            Assert.Contains("The Storm", book.ReadNextPage());
            Assert.Contains("Home Safe", book.ReadNextPage());
            // Past the last page the reader returns null and stays on page 3.
            Assert.Null(book.ReadNextPage());
            Assert.Equal(3, book.PageNumber);
            Assert.Contains("Home Safe", book.ReadCurrentPage());

            book.CloseBook();
            Assert.False(Directory.Exists(book.GetAssetPath()));
        }
    }
}
