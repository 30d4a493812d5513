using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json.Linq;

namespace MivoVan.Services
{
    /// <summary>
    /// The offline store with every read and write taken one at a time under the given lock, so
    /// syncs and UI reads that overlap never use the SQLite connection at once.
    /// </summary>
    public class MobileServiceSQLiteStoreExt : MobileServiceSQLiteStore
    {
        readonly AsyncLock _lock;

        public MobileServiceSQLiteStoreExt(string fileName, AsyncLock asyncLock) : base(fileName)
        {
            _lock = asyncLock;
        }

        public override async Task InitializeAsync()
        {
            using (await _lock.LockAsync())
                await base.InitializeAsync();
        }

        public override async Task<JObject> LookupAsync(string tableName, string id)
        {
            using (await _lock.LockAsync())
                return await base.LookupAsync(tableName, id);
        }

        public override async Task<IList<JObject>> ReadAsync(string tableName)
        {
            using (await _lock.LockAsync())
                return await base.ReadAsync(tableName);
        }

        public override async Task UpsertAsync(string tableName, IEnumerable<JObject> items)
        {
            using (await _lock.LockAsync())
                await base.UpsertAsync(tableName, items);
        }

        public override async Task DeleteAsync(string tableName, IEnumerable<string> ids)
        {
            using (await _lock.LockAsync())
                await base.DeleteAsync(tableName, ids);
        }
    }
}
