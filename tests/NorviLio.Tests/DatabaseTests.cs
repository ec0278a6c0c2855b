/*
 * Tests LetsDatabase's message, freeze-redirect and image-cache tables, each against a new
 * database in an empty temporary directory. OpenFreshAsync has to run first in each test, because
 * LoadDataAsync opens the store that the static LetsDatabase.Database then uses. The directory
 * comes from a process-wide environment variable, which these tests rely on not changing while a
 * test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorviLio.DB;
using NorviLio.Model;
using Xunit;

namespace NorviLio.Tests
{
    public class DatabaseTests
    {
        // Each test opens a fresh database: Mono puts local application data under XDG_DATA_HOME.
        static Task OpenFreshAsync()
        {
            // A new Guid in "N" form (32 hex digits, no dashes) names a directory that doesn't
            // exist yet, so every table starts empty.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "norvilio-db-" + Guid.NewGuid().ToString("N")));
            // This call comes after the variable is set so that the store is opened under the new
            // directory.
            return LetsDatabase.LoadDataAsync();
        }

        [Fact]
        public async Task AMessageMarkedReadStaysReadAfterTheNextRefresh()
        {
            await OpenFreshAsync();
            var messages = new List<MessageNode> { new MessageNode { Notice_id = "a", Title = "A" }, new MessageNode { Notice_id = "b", Title = "B" } };
            await LetsDatabase.Database.UpdateMessagesAsync(messages);
            // Only message "a" is marked read.
            await LetsDatabase.Database.MarkMessageReadAsync(messages[0]);

            var refreshed = new List<MessageNode> { new MessageNode { Notice_id = "a", Title = "A2" }, new MessageNode { Notice_id = "b" }, new MessageNode { Notice_id = "c" } };
            // The refresh passes new objects. UpdateMessagesAsync fills their IsRead from the
            // stored marks, so "a" stays read even though its title changed, and the new "c" comes
            // in unread.
            await LetsDatabase.Database.UpdateMessagesAsync(refreshed);

            // The unread count (MainViewModel.UnreadMessageCounter) counts these marks.
            Assert.Equal(new[] { true, false, false }, refreshed.Select(message => message.IsRead));
            // An ID is written back onto the new row "c", so the update inserts it and hands back
            // its key.
            Assert.NotNull(refreshed[2].ID);
        }

        [Fact]
        public async Task FreezeRedirectCacheIsUpsertedOverItself()
        {
            await OpenFreshAsync();
            // On an empty database the getter returns null, not an empty row.
            Assert.Null(await LetsDatabase.Database.GetFreezeRedirectCacheAsync());

            var at = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            await LetsDatabase.Database.UpsertFreezeRedirectCacheAsync(new FreezeRedirectCache { GID = "g", RID = "r", RedirectUrl = "https://one.example", CachedAtUtc = at });
            // Same GID and RID as before. Reading back the later URL and the time five minutes on
            // shows that the second write replaced the first rather than being ignored.
            await LetsDatabase.Database.UpsertFreezeRedirectCacheAsync(new FreezeRedirectCache { GID = "g", RID = "r", RedirectUrl = "https://two.example", CachedAtUtc = at.AddMinutes(5) });

            var cache = await LetsDatabase.Database.GetFreezeRedirectCacheAsync();
            Assert.Equal(("g", "r", "https://two.example", at.AddMinutes(5)), (cache.GID, cache.RID, cache.RedirectUrl, cache.CachedAtUtc));
        }

        [Fact]
        public async Task ImageCacheRowIsReplacedOnDownloadAndUpdated()
        {
            await OpenFreshAsync();
            await LetsDatabase.Database.InsertImageCacheAsync(new ImageCache { FileName = "en-banner.png", ImageFilePath = "/tmp/a", Etag = "1" });
            // A second insert with the same FileName replaces the row: Assert.Single below fails
            // if both rows were kept, and Etag "2" shows that the later row won.
            await LetsDatabase.Database.InsertImageCacheAsync(new ImageCache { FileName = "en-banner.png", ImageFilePath = "/tmp/a", Etag = "2" });

            var row = Assert.Single(await LetsDatabase.Database.GetImageCacheAsync());
            Assert.Equal("2", row.Etag);
            row.Expired = new DateTime(2030, 1, 1);
            // The update changes the existing row in place; the read that follows still finds
            // exactly one row, carrying the new Expired value.
            await LetsDatabase.Database.UpdateImageCacheAsync(row);
            Assert.Equal(new DateTime(2030, 1, 1), Assert.Single(await LetsDatabase.Database.GetImageCacheAsync()).Expired);
        }
    }
}
