using NorviLio.Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NorviLio.DB
{
    /// <summary>
    /// The app's local SQLite database: the message center, the image cache rows and the
    /// frozen-membership redirect cache. LoadDataAsync opens it at start-up; Database is the open
    /// database from then on.
    /// </summary>
    public class LetsDatabase
    {
        public static LetsDatabase Database { get; private set; }

        private readonly SQLiteAsyncConnection _connection;

        private LetsDatabase(string path)
        {
            _connection = new SQLiteAsyncConnection(path);
        }

        /// <summary>
        /// Opens (or creates) the database under the user's local application data and creates
        /// the tables that are missing.
        /// </summary>
        public static async Task LoadDataAsync()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorviLio");
            Directory.CreateDirectory(folder);

            LetsDatabase database = new LetsDatabase(Path.Combine(folder, "Lets.db"));
            await database._connection.CreateTableAsync<MessageNode>();
            await database._connection.CreateTableAsync<ImageCache>();
            await database._connection.CreateTableAsync<FreezeRedirectCache>();
            Database = database;
        }

        /// <summary>
        /// Replaces the stored messages with the server's list. A message already stored keeps its
        /// read state, which is handed on to the new object.
        /// </summary>
        public async Task UpdateMessagesAsync(List<MessageNode> messages)
        {
            List<MessageNode> stored = await _connection.Table<MessageNode>().ToListAsync();
            await _connection.RunInTransactionAsync(connection =>
            {
                connection.DeleteAll<MessageNode>();
                foreach (MessageNode message in messages ?? new List<MessageNode>())
                {
                    MessageNode old = stored.FirstOrDefault(m => m.Notice_id == message.Notice_id);
                    if (old != null)
                    {
                        message.IsRead = old.IsRead;
                    }
                    connection.Insert(message);
                }
            });
        }

        /// <summary>
        /// Marks a message read and stores the mark, so the next UpdateMessagesAsync hands it on.
        /// </summary>
        public Task<int> MarkMessageReadAsync(MessageNode message)
        {
            message.IsRead = true;
            return _connection.ExecuteAsync("UPDATE MessageCenter SET is_read = ? WHERE notice_id = ?", message.IsRead, message.Notice_id);
        }

        public Task<List<ImageCache>> GetImageCacheAsync()
        {
            return _connection.Table<ImageCache>().ToListAsync();
        }

        /// <summary>
        /// A file downloaded again replaces its old row.
        /// </summary>
        public Task<int> InsertImageCacheAsync(ImageCache imageCache)
        {
            return _connection.InsertOrReplaceAsync(imageCache);
        }

        public Task<int> UpdateImageCacheAsync(ImageCache imageCache)
        {
            return _connection.UpdateAsync(imageCache);
        }

        /// <summary>
        /// The cached redirect, or null when none was stored.
        /// </summary>
        public Task<FreezeRedirectCache> GetFreezeRedirectCacheAsync()
        {
            return _connection.Table<FreezeRedirectCache>().FirstOrDefaultAsync();
        }

        public Task<int> UpsertFreezeRedirectCacheAsync(FreezeRedirectCache cache)
        {
            return _connection.InsertOrReplaceAsync(cache);
        }
    }
}
