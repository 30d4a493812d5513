// Stand-in of the Azure Mobile Apps client's SQLite store (Microsoft.Azure.Mobile.Client.SQLiteStore, package not served
// here). One SQLite table per defined type, named after the type: id TEXT PRIMARY KEY, json TEXT (the whole row),
// updatedAt TEXT, version TEXT, deleted INTEGER; plus the sync context's "__operations" and "__config" tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;
using SQLitePCL;
using static Microsoft.WindowsAzure.MobileServices.MobileServiceSerializer;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    /// <summary>
    /// The data-access methods (InitializeAsync, LookupAsync, ReadAsync, UpsertAsync, DeleteAsync) are virtual and never
    /// call one another, so a subclass can wrap each of them in its own (non-reentrant) lock.
    /// </summary>
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        static readonly Lazy<bool> SQLiteReady = new Lazy<bool>(() =>
        {
            Batteries_V2.Init();
            return true;
        });

        readonly object _sync = new object();
        readonly HashSet<string> _tables = new HashSet<string> { MobileServiceSyncContext.OperationsTable, MobileServiceSyncContext.ConfigTable };
        sqlite3 _db;
        bool _disposed;

        /// <summary>A file name that is not rooted is placed under MobileServiceClient.DefaultDatabasePath.</summary>
        public MobileServiceSQLiteStore(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            DatabasePath = Path.IsPathRooted(fileName) ? fileName : Path.Combine(MobileServiceClient.DefaultDatabasePath, fileName);
        }

        public string DatabasePath { get; }

        public void DefineTable<T>() => DefineTable(TableName(typeof(T)));

        /// <summary>
        /// Defining a table after InitializeAsync creates it at once in this stub, whereas the
        /// library's store throws an InvalidOperationException once initialized. The library's
        /// DefineTable also takes a sample item to derive the columns, which is absent here.
        /// </summary>
        public void DefineTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName)) throw new ArgumentNullException(nameof(tableName));
            lock (_sync)
            {
                _tables.Add(tableName);
                if (_db != null) CreateTable(tableName);
            }
        }

        public virtual Task InitializeAsync()
        {
            lock (_sync)
            {
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                if (_db != null) return Task.CompletedTask;
                _ = SQLiteReady.Value;
                var folder = Path.GetDirectoryName(Path.GetFullPath(DatabasePath));
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                var rc = raw.sqlite3_open_v2(DatabasePath, out var db,
                    raw.SQLITE_OPEN_READWRITE | raw.SQLITE_OPEN_CREATE | raw.SQLITE_OPEN_FULLMUTEX, null);
                if (rc != raw.SQLITE_OK)
                {
                    var message = db == null ? rc.ToString() : raw.sqlite3_errmsg(db).utf8_to_string();
                    db?.Dispose();
                    throw new InvalidOperationException($"Cannot open the SQLite file '{DatabasePath}': {message}");
                }
                _db = db;
                raw.sqlite3_busy_timeout(_db, 5000);
                foreach (var table in _tables) CreateTable(table);
            }
            return Task.CompletedTask;
        }

        public virtual Task<JObject> LookupAsync(string tableName, string id)
        {
            lock (_sync)
            {
                var json = Query($"SELECT json FROM {Quote(tableName)} WHERE id = ?", id).FirstOrDefault();
                return Task.FromResult(json == null ? null : (JObject)Parse(json));
            }
        }

        /// <summary>
        /// Returns every row of the table in insertion order. The library's ReadAsync takes a query
        /// description and applies its filter, ordering, skip and top.
        /// </summary>
        public virtual Task<IList<JObject>> ReadAsync(string tableName)
        {
            lock (_sync)
            {
                IList<JObject> rows = Query($"SELECT json FROM {Quote(tableName)} ORDER BY rowid").Select(json => (JObject)Parse(json)).ToList();
                return Task.FromResult(rows);
            }
        }

        public virtual Task UpsertAsync(string tableName, IEnumerable<JObject> items)
        {
            var rows = items.ToList();
            if (rows.Count == 0) return Task.CompletedTask;
            lock (_sync)
            {
                var sql = $"INSERT INTO {Quote(tableName)} (id, json, updatedAt, version, deleted) VALUES (?, ?, ?, ?, ?) " +
                          "ON CONFLICT(id) DO UPDATE SET json = excluded.json, updatedAt = excluded.updatedAt, version = excluded.version, deleted = excluded.deleted";
                InTransaction(() =>
                {
                    foreach (var row in rows)
                    {
                        var id = GetId(row);
                        if (string.IsNullOrEmpty(id)) throw new ArgumentException($"A row for table '{tableName}' has no id.", nameof(items));
                        var updatedAt = ToDate(row["updatedAt"]);
                        Execute(sql, id, Text(row), updatedAt == null ? null : FormatDate(updatedAt.Value), (string)row["version"], IsDeleted(row) ? 1L : 0L);
                    }
                });
            }
            return Task.CompletedTask;
        }

        public virtual Task DeleteAsync(string tableName, IEnumerable<string> ids)
        {
            var keys = ids.ToList();
            if (keys.Count == 0) return Task.CompletedTask;
            lock (_sync)
            {
                var sql = $"DELETE FROM {Quote(tableName)} WHERE id = ?";
                InTransaction(() => keys.ForEach(id => Execute(sql, id)));
            }
            return Task.CompletedTask;
        }

        /// <summary>Closes the SQLite file; the store cannot be used afterwards.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_sync)
            {
                if (_db != null)
                {
                    raw.sqlite3_close_v2(_db);
                    _db.Dispose();
                    _db = null;
                }
                _disposed = true;
            }
        }

        void CreateTable(string tableName) => Execute(
            $"CREATE TABLE IF NOT EXISTS {Quote(tableName)} (id TEXT PRIMARY KEY NOT NULL, json TEXT NOT NULL, updatedAt TEXT, version TEXT, deleted INTEGER NOT NULL DEFAULT 0)");

        string Quote(string tableName)
        {
            if (tableName == null || !_tables.Contains(tableName))
                throw new InvalidOperationException($"Table '{tableName}' is not defined in the local store (call DefineTable first).");
            return "\"" + tableName.Replace("\"", "\"\"") + "\"";
        }

        sqlite3 Db
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                return _db ?? throw new InvalidOperationException("The local store is not initialized.");
            }
        }

        void InTransaction(Action action)
        {
            Execute("BEGIN IMMEDIATE");
            try
            {
                action();
                Execute("COMMIT");
            }
            catch
            {
                Execute("ROLLBACK");
                throw;
            }
        }

        void Execute(string sql, params object[] args)
        {
            using (var statement = Prepare(sql, args))
            {
                int rc;
                while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                {
                }
                Check(rc, raw.SQLITE_DONE);
            }
        }

        List<string> Query(string sql, params object[] args)
        {
            var results = new List<string>();
            using (var statement = Prepare(sql, args))
            {
                int rc;
                while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW) results.Add(raw.sqlite3_column_text(statement, 0).utf8_to_string());
                Check(rc, raw.SQLITE_DONE);
            }
            return results;
        }

        sqlite3_stmt Prepare(string sql, object[] args)
        {
            Check(raw.sqlite3_prepare_v2(Db, sql, out var statement), raw.SQLITE_OK);
            for (var i = 0; i < args.Length; i++)
            {
                var rc = args[i] is null ? raw.sqlite3_bind_null(statement, i + 1)
                    : args[i] is long number ? raw.sqlite3_bind_int64(statement, i + 1, number)
                    : raw.sqlite3_bind_text(statement, i + 1, (string)args[i]);
                if (rc != raw.SQLITE_OK)
                {
                    statement.Dispose();
                    Check(rc, raw.SQLITE_OK);
                }
            }
            return statement;
        }

        void Check(int rc, int expected)
        {
            if (rc != expected) throw new InvalidOperationException($"SQLite error {rc}: {raw.sqlite3_errmsg(_db).utf8_to_string()}");
        }
    }
}
