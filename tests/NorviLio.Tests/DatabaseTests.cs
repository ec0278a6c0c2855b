using System;
using System.Collections.Generic;
using System.IO;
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
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "norvilio-db-" + Guid.NewGuid().ToString("N")));
            return LetsDatabase.LoadDataAsync();
        }

        [Fact]
        public async Task MessagesAreKeptAndTheirReadStateIsReadBack()
        {
            await OpenFreshAsync();
            await LetsDatabase.Database.UpdateMessagesAsync(new List<MessageNode>
            {
                new MessageNode { Notice_id = "a", Title = "A", IsRead = true },
                new MessageNode { Notice_id = "b", Title = "B" },
            });

            var refreshed = new List<MessageNode> { new MessageNode { Notice_id = "a", Title = "A2" }, new MessageNode { Notice_id = "c" } };
            await LetsDatabase.Database.UpdateMessagesAsync(refreshed);

            Assert.True(refreshed[0].IsRead);
            Assert.False(refreshed[1].IsRead);
            Assert.NotNull(refreshed[1].ID);
        }

        [Fact]
        public async Task FreezeRedirectCacheIsUpsertedOverItself()
        {
            await OpenFreshAsync();
            Assert.Null(await LetsDatabase.Database.GetFreezeRedirectCacheAsync());

            var at = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            await LetsDatabase.Database.UpsertFreezeRedirectCacheAsync(new FreezeRedirectCache { GID = "g", RID = "r", RedirectUrl = "https://one.example", CachedAtUtc = at });
            await LetsDatabase.Database.UpsertFreezeRedirectCacheAsync(new FreezeRedirectCache { GID = "g", RID = "r", RedirectUrl = "https://two.example", CachedAtUtc = at.AddMinutes(5) });

            var cache = await LetsDatabase.Database.GetFreezeRedirectCacheAsync();
            Assert.Equal(("g", "r", "https://two.example", at.AddMinutes(5)), (cache.GID, cache.RID, cache.RedirectUrl, cache.CachedAtUtc));
        }

        [Fact]
        public async Task ImageCacheRowIsReplacedOnDownloadAndUpdated()
        {
            await OpenFreshAsync();
            await LetsDatabase.Database.InsertImageCacheAsync(new ImageCache { FileName = "en-banner.png", ImageFilePath = "/tmp/a", Etag = "1" });
            await LetsDatabase.Database.InsertImageCacheAsync(new ImageCache { FileName = "en-banner.png", ImageFilePath = "/tmp/a", Etag = "2" });

            var row = Assert.Single(await LetsDatabase.Database.GetImageCacheAsync());
            Assert.Equal("2", row.Etag);
            row.Expired = new DateTime(2030, 1, 1);
            await LetsDatabase.Database.UpdateImageCacheAsync(row);
            Assert.Equal(new DateTime(2030, 1, 1), Assert.Single(await LetsDatabase.Database.GetImageCacheAsync()).Expired);
        }
    }
}
