/*
 * Checks the app's SQLite data context against a real database file. Each test instance creates a
 * uniquely named file in the temp folder, applies every migration and seeds one account owning two
 * stories, and Dispose deletes the file. One story was created offline and carries a share, a
 * video and a watermark; the other is unchanged, so the tests can tell which queries treat a story
 * as downloaded. The blob-to-text test builds its own file, stops at an earlier named migration to
 * insert rows in the older form, then finishes migrating.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App;
using Calrara.App.Data;
using Calrara.App.Models;
using Calrara.Sdk;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Calrara.Tests
{
    public class CalraraContextTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
        private readonly Guid _accountId = Guid.NewGuid();
        private readonly Guid _storyId = Guid.NewGuid();
        private readonly Guid _downloadedId = Guid.NewGuid();

        public CalraraContextTests()
        {
            // Sets up the native SQLite provider before the first connection is opened.
            SQLitePCL.Batteries_V2.Init();
            // The seeding context is disposed at the end of the constructor, so each test reads
            // the stored rows through a new context rather than through tracked entities.
            using var db = NewContext();
            // Throws if the migrations leave model changes pending.
            db.Database.Migrate();

            // One account instance is shared by the contact, both stories and the video, so it is
            // inserted once.
            var account = new Account { id = _accountId };
            var contact = new Contact { id = Guid.NewGuid(), account = account, email = "a@example.org" };
            db.Stories.Add(new Story
            {
                id = _storyId,
                account = account,
                client_status = ClientStatus.CreatedOffline,
                is_spotlight = true,
                frame_watermark = "frame",
                video_image = new Video { id = Guid.NewGuid(), account = account, book_path = "books/a.epub" },
            });
            db.Shares.Add(new Share { id = Guid.NewGuid(), story_id = _storyId, contact = contact });
            db.Stories.Add(new Story { id = _downloadedId, account = account, client_status = ClientStatus.Unchanged });
            // Stored with capitals; the query test finds it by lower-casing the path.
            db.BookDetails.Add(new BookDetail { id = Guid.NewGuid(), ResourcePath = "Books/A.epub", Title = "A" });
            db.VideoFrames.Add(new VideoFrame { id = Guid.NewGuid(), name = "Stars", frame_watermark = "stars.png" });
            db.SaveChanges();
        }

        private CalraraContext NewContext()
        {
            var options = new DbContextOptionsBuilder<CalraraContext>().UseSqlite($"Data Source={_path}").Options;
            return new CalraraContext(options);
        }

        public void Dispose()
        {
            // Pooled connections keep the file open, so they are released before the delete.
            SqliteConnection.ClearAllPools();
            File.Delete(_path);
        }

        [Fact]
        public async Task MigratedDatabaseRunsTheContextQueries()
        {
            using var db = NewContext();
            Assert.True(db.AllMigrationsApplied());

            // Only the unchanged story counts, so the offline-created one is left out of the list.
            Assert.Equal(_downloadedId, Assert.Single(await db.Stories.ReadAllDetailsAsync()).id);
            var story = await db.Stories.ReadDetailsAsync(_storyId);
            Assert.Single(story.shares);
            Assert.Equal("books/a.epub", story.video_image.book_path);
            Assert.Equal("frame", story.frame_watermark);

            var book = db.BookDetails.Single(x => x.ResourcePath.ToLower() == "books/a.epub");
            Assert.Equal("A", book.Title);
            Assert.Equal("stars.png", db.VideoFrames.Single(x => x.name == "Stars").frame_watermark);
        }

        [Fact]
        public async Task StoriesSavedUnchangedCountAsDownloads()
        {
            using var db = NewContext();
            Assert.NotNull(await db.Stories.ReadDetailsAsync(_downloadedId, downloadedOnly: true));
            Assert.Null(await db.Stories.ReadDetailsAsync(_storyId, downloadedOnly: true));

            // Once saved, this removes only the unchanged story; the offline-created one remains.
            db.Stories.ClearDownloadedStories();
            db.SaveChanges();

            Assert.Equal(new[] { _storyId }, db.Stories.Select(s => s.id).ToArray());
        }

        [Fact]
        public void MigratingBlobIdsToTextKeepsAVideosSources()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            var options = new DbContextOptionsBuilder<CalraraContext>().UseSqlite($"Data Source={path}").Options;
            var (accountId, videoId, sourceId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            try
            {
                using (var db = new CalraraContext(options))
                {
                    db.GetService<IMigrator>().Migrate("20190129195437_add_parent_account_id");
                    // Ids are bound as byte arrays so they are stored as blobs, the form these
                    // tables hold at that migration.
                    db.Database.ExecuteSqlRaw("INSERT INTO account (id, is_guest, ready_to_upload, client_status, created, updated) VALUES ({0}, 0, 0, 0, '2020-08-01', '2020-08-01')", accountId.ToByteArray());
                    db.Database.ExecuteSqlRaw("INSERT INTO video (id, account_id, client_status, ready_to_upload, created, updated) VALUES ({0}, {1}, 0, 0, '2020-08-01', '2020-08-01')", videoId.ToByteArray(), accountId.ToByteArray());
                    // Both video_id and Videoid point at the video; after migrating, the test
                    // checks that the source is still found through the video's sources.
                    db.Database.ExecuteSqlRaw("INSERT INTO VideoSourceModel (id, video_id, Videoid, created, updated) VALUES ({0}, {1}, {1}, '2020-08-01', '2020-08-01')", sourceId.ToByteArray(), videoId.ToByteArray());
                    db.Database.Migrate();
                }
                using (var db = new CalraraContext(options))
                {
                    var video = db.Videos.Include(v => v.sources).Single();
                    Assert.Equal(videoId, video.id);
                    Assert.Equal(sourceId, Assert.Single(video.sources).id);
                }
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(path);
            }
        }
    }
}
