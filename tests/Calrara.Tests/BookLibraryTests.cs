/*
 * Tests that drive the app's e-book library on a simulated phone by tapping views by id, then
 * check the local BookDetails rows and the files in the book folder. Helpers build on each other:
 * StartElectronicStory reaches the library, OpenLibrary asserts it is showing, and OpenPaperBoat
 * opens the first row and checks it is the expected book. Each test signs in before it touches the
 * library. The guest test first starts the server with an IdMe:Group override, in the same form
 * ServerApp.Build accepts on its command line.
 */
using System;
using System.IO;
using System.Linq;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Data;
using Calrara.App.Droid.Activities.Books;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Services;
using Xunit;

namespace Calrara.Tests
{
    /// <summary>
    /// The e-book library, from the upload tab's action button: browse, view, download, remove
    /// and record a reading of a book.
    /// </summary>
    public class BookLibraryTests : PhoneWithServer
    {
        private const string PaperBoat = "books/paper-boat.epub";

        /// <summary>
        /// Recomputed on each read from the current container's storage path and
        /// BookService.BookDirectory, so it follows whichever container the test is using.
        /// </summary>
        private static string BookFolder => Path.Combine(App.App.Container.GetService<IFileHelper>().GetStoragePath(), BookService.BookDirectory);

        /// <summary>
        /// A new scope for each lookup, so each call reads through its own context. SingleOrDefault
        /// gives null when no row has the path and throws if two rows share it.
        /// </summary>
        private static BookDetail StoredBook(string resourcePath)
        {
            using var scope = App.App.Container.CreateScope();
            return scope.ServiceProvider.GetRequiredService<CalraraContext>().BookDetails.SingleOrDefault(b => b.ResourcePath == resourcePath);
        }

        /// <summary>
        /// The upload tab's action button, then an e-book from the library.
        /// </summary>
        private void StartElectronicStory()
        {
            // Tab index 2 is the upload tab, and pick 0 is the e-book option; RunUntilIdle lets
            // the resulting activity start before callers assert on it.
            Phone.Tap("tabs", 2);
            Phone.Tap("fab");
            Phone.Pick(0);
            Phone.RunUntilIdle();
        }

        private void OpenLibrary()
        {
            StartElectronicStory();
            Assert.IsType<BookListActivity>(Phone.CurrentActivity);
        }

        /// <summary>
        /// Row 0 is the first title: Pip and the Paper Boat.
        /// </summary>
        private void OpenPaperBoat()
        {
            OpenLibrary();
            TapAndWait("recycler_view", 0);
            // Checking the author shows that row 0 opened the expected book and not just any
            // detail page.
            Assert.Equal("Tomas Reyes", ((TextView)Phone.Find("author")).Text);
        }

        [Fact]
        public void DownloadStoresTheBookFileAndItsRow()
        {
            SignIn();
            OpenPaperBoat();

            TapAndWait("download_button");

            var book = StoredBook(PaperBoat);
            // The downloaded file must sit directly in the book folder and must not be empty.
            // After that, the page swaps the download button for the record button.
            Assert.Equal(BookFolder, Path.GetDirectoryName(book.client_path));
            Assert.True(new FileInfo(book.client_path).Length > 0);
            Assert.Null(Phone.Find("download_button"));
            Assert.NotNull(Phone.Find("record_button"));
        }

        [Fact]
        public void DeleteRemovesTheFileAndDownloadWorksAgain()
        {
            SignIn();
            OpenPaperBoat();
            TapAndWait("download_button");
            // The path is captured before deleting, because the delete clears client_path on the
            // row, as checked below.
            var file = StoredBook(PaperBoat).client_path;

            TapAndWait("delete_button");

            Assert.False(File.Exists(file));
            Assert.Null(StoredBook(PaperBoat).client_path);
            TapAndWait("download_button");
            Assert.True(File.Exists(StoredBook(PaperBoat).client_path));
        }

        [Fact]
        public void RecordOpensANewStoryOnTheDownloadedBookForTheGuest()
        {
            // Restarted with the facilitator group before sign-in, so the guest mode switch is on
            // when the library is reached, and the guest form comes first.
            StartServer("--IdMe:Group", "facilitator");
            SignIn();
            Phone.Check("guest_mode_switch");
            OpenLibraryAsGuest();
            TapAndWait("recycler_view", 0);
            TapAndWait("download_button");

            TapAndWait("record_button");

            var storyEdit = Assert.IsType<StoryEditActivity>(Phone.CurrentActivity);
            // The story editor gets the book's resource path, its local file and the guest's
            // account id as intent extras.
            Assert.Equal(PaperBoat, storyEdit.Intent.GetStringExtra("resource_path"));
            Assert.Equal(StoredBook(PaperBoat).client_path, storyEdit.Intent.GetStringExtra("file_path"));
            using var scope = App.App.Container.CreateScope();
            var guest = scope.ServiceProvider.GetRequiredService<CalraraContext>().Accounts.Single(a => a.first_name == "Sam");
            Assert.Equal(guest.id.ToString(), storyEdit.Intent.GetStringExtra(StoryEditActivity.ARG_ACCOUNT_ID));
            Assert.Contains("bitmap", Phone.Describe(Phone.Find("cover_image")));
        }

        private void OpenLibraryAsGuest()
        {
            StartElectronicStory();
            Phone.Type("first_name_input", "Sam");
            Phone.Type("last_name_input", "Guest");
            Phone.Type("email_input", "sam@example.com");
            Phone.Type("email_confirm_input", "sam@example.com");
            // Adds one recipient contact, so the guest form has an address to share with before it
            // is saved.
            Phone.Tap("add_recipient_button");
            Phone.Type("email_contact_input", "pat@example.com");
            Phone.Type("email_contact_confirm_input", "pat@example.com");
            Phone.Tap("contact_save_button");
            TapAndWait("save_button");
            Assert.IsType<BookListActivity>(Phone.CurrentActivity);
        }

        [Fact]
        public void TheListMergesStoredBooksWithTheServersByTitleAndPrunesDroppedOnes()
        {
            SignIn();
            Directory.CreateDirectory(BookFolder);
            var droppedFile = Path.Combine(BookFolder, "dropped.epub");
            var catFile = Path.Combine(BookFolder, "cat.epub");
            File.WriteAllText(droppedFile, "epub");
            File.WriteAllText(catFile, "epub");
            using (var scope = App.App.Container.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<CalraraContext>();
                // Seeds three rows: Paper Boat with a stale title and no file, one the server does
                // not list, and Lighthouse Cat under a mixed-case path that the server lists in
                // lower case.
                db.BookDetails.Add(new BookDetail { id = Guid.NewGuid(), ResourcePath = PaperBoat, Title = "An old title" });
                db.BookDetails.Add(new BookDetail { id = Guid.NewGuid(), ResourcePath = "books/dropped.epub", Title = "A dropped book", client_path = droppedFile });
                // Listed by the server in lower case.
                db.BookDetails.Add(new BookDetail { id = Guid.NewGuid(), ResourcePath = "Books/Lighthouse-Cat.epub", Title = "The Lighthouse Cat", client_path = catFile });
                db.SaveChanges();
            }

            OpenLibrary();

            // Exactly two rows are expected. Paper Boat now shows its current title, and the
            // Lighthouse Cat row is kept.
            Assert.Equal(new[] { "Pip and the Paper Boat", "The Lighthouse Cat" },
                Enumerable.Range(0, 2).Select(i => ((TextView)Phone.Row("recycler_view", i)).Text));
            // Asking for a third row throws, which proves that the dropped book is not listed.
            Assert.Throws<ArgumentOutOfRangeException>(() => Phone.Row("recycler_view", 2));
            // The dropped book loses both its row and its file. The mixed-case row keeps its
            // original path and its file.
            Assert.Null(StoredBook("books/dropped.epub"));
            Assert.False(File.Exists(droppedFile));
            Assert.NotNull(StoredBook(PaperBoat));
            Assert.NotNull(StoredBook("Books/Lighthouse-Cat.epub"));
            Assert.True(File.Exists(catFile));
        }

        [Fact]
        public void DownloadOfflineIsRefusedAndStoresNoFile()
        {
            SignIn();
            OpenPaperBoat();
            // The connection is cut only after the page has loaded, so only the download runs
            // offline.
            Phone.Wifi = false;

            TapAndWait("download_button");

            Assert.Equal("An internet connection is required", Phone.Snackbar);
            Assert.Null(StoredBook(PaperBoat).client_path);
            // Passes whether the folder was never created or exists but is empty.
            Assert.False(Directory.Exists(BookFolder) && Directory.EnumerateFiles(BookFolder).Any());
            Assert.NotNull(Phone.Find("download_button"));
        }
    }
}
