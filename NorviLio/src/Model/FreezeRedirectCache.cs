/*
 * Defines the SQLite row that caches a freeze-redirection result together with the time it was
 * stored.
 */
using Newtonsoft.Json;
using SQLite;

namespace NorviLio.Model
{
    [Table("FreezeRedirectCache")]
    public class FreezeRedirectCache
    {
        /// <summary>
        /// Defaults to 1, so every new instance targets the same key.
        /// </summary>
        [PrimaryKey]
        [Column("id")]
        public int Id { get; set; } = 1;

        [Column("gid")]
        public string GID { get; set; }

        [Column("rid")]
        public string RID { get; set; }

        [Column("redirect_url")]
        public string RedirectUrl { get; set; }

        [Column("cached_at_utc_ticks")]
        public long CachedAtUtcTicks { get; set; }

        /// <summary>
        /// Not a column: the getter reads the stored ticks back as UTC, and the setter keeps the
        /// raw ticks without converting, so pass a UTC time.
        /// </summary>
        [Ignore]
        public System.DateTime CachedAtUtc
        {
            get => new System.DateTime(CachedAtUtcTicks, System.DateTimeKind.Utc);
            set => CachedAtUtcTicks = value.Ticks;
        }
    }
}
