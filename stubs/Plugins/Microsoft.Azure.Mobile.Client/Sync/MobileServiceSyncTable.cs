// Stand-in of the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, package not served here): the sync table
// and its queries. Reads and writes hit the local store only; queries run as LINQ to objects over the stored rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static Microsoft.WindowsAzure.MobileServices.MobileServiceSerializer;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncTable<T>
    {
        string TableName { get; }

        /// <summary>Stores a new row (an empty id gets a new Guid, written back to the item) and queues an Insert.</summary>
        Task InsertAsync(T item);

        /// <summary>Replaces a stored row (throws when its id is not stored) and queues an Update.</summary>
        Task UpdateAsync(T item);

        Task DeleteAsync(T item);

        Task<T> LookupAsync(string id);

        Task<IEnumerable<T>> ToEnumerableAsync();

        Task<List<T>> ToListAsync();

        IMobileServiceTableQuery<T> CreateQuery();

        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector);

        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> Skip(int count);

        IMobileServiceTableQuery<T> Take(int count);
    }

    /// <summary>
    /// Filters apply before ordering, ordering before Skip/Take, the projection last, whatever the call order
    /// (as in an OData query); ThenBy adds a key to the ordering; Skip and Take compose as in LINQ.
    /// </summary>
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector);

        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> ThenByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> Skip(int count);

        IMobileServiceTableQuery<T> Take(int count);

        Task<IEnumerable<T>> ToEnumerableAsync();

        Task<List<T>> ToListAsync();
    }

    public class PullOptions
    {
        public int MaxPageSize { get; set; } = 50;
    }

    public static class MobileServiceSyncTableExtensions
    {
        /// <summary>
        /// Fetches the rows of the query's table changed on the server since the last pull with this query id. The
        /// query only names the table: its filters, ordering and paging are not sent.
        /// </summary>
        public static Task PullAsync<T, U>(this IMobileServiceSyncTable<T> table, string queryId, IMobileServiceTableQuery<U> query,
            bool pushOtherTables, CancellationToken cancellationToken, PullOptions pullOptions)
        {
            var source = query as IMobileServiceTableQuerySource ?? throw new ArgumentException("The query was not made by a sync table.", nameof(query));
            // Only the table name and the page size reach the context. The Azure Mobile Apps
            // client instead sends the query's filter to the server, so there a pull fetches only
            // the rows that match it.
            return source.Context.PullAsync(source.TableName, queryId, pushOtherTables, (pullOptions ?? new PullOptions()).MaxPageSize, cancellationToken);
        }
    }

    internal interface IMobileServiceTableQuerySource
    {
        MobileServiceSyncContext Context { get; }

        string TableName { get; }
    }

    internal sealed class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        readonly MobileServiceSyncContext _context;

        internal MobileServiceSyncTable(MobileServiceSyncContext context) => _context = context;

        public string TableName { get; } = MobileServiceSerializer.TableName(typeof(T));

        public async Task InsertAsync(T item)
        {
            var json = ToJson(item);
            if (!json.ContainsKey("id")) throw new InvalidOperationException($"{typeof(T).Name} has no Id member.");
            if (string.IsNullOrEmpty(GetId(json))) json["id"] = Guid.NewGuid().ToString();
            await _context.InsertAsync(TableName, json).ConfigureAwait(false);
            Populate(json, item);
        }

        public Task UpdateAsync(T item) => _context.UpdateAsync(TableName, ToJsonWithId(item));

        public Task DeleteAsync(T item) => _context.DeleteAsync(TableName, GetId(ToJsonWithId(item)));

        static JObject ToJsonWithId(T item)
        {
            var json = ToJson(item);
            return string.IsNullOrEmpty(GetId(json)) ? throw new ArgumentException("The item has no id.", nameof(item)) : json;
        }

        public async Task<T> LookupAsync(string id)
        {
            var row = await _context.LookupAsync(TableName, id).ConfigureAwait(false);
            return row == null ? default : FromJson<T>(row);
        }

        public IMobileServiceTableQuery<T> CreateQuery() => new MobileServiceTableQuery<T, T>(_context, TableName, x => x);

        public Task<IEnumerable<T>> ToEnumerableAsync() => CreateQuery().ToEnumerableAsync();

        public Task<List<T>> ToListAsync() => CreateQuery().ToListAsync();

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);

        public IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector) => CreateQuery().Select(selector);

        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderBy(keySelector);

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderByDescending(keySelector);

        public IMobileServiceTableQuery<T> Skip(int count) => CreateQuery().Skip(count);

        public IMobileServiceTableQuery<T> Take(int count) => CreateQuery().Take(count);
    }

    /// <summary>A query over the rows of type TItem whose results are T (TItem itself unless Select was used).</summary>
    internal sealed class MobileServiceTableQuery<TItem, T> : IMobileServiceTableQuery<T>, IMobileServiceTableQuerySource
    {
        readonly Func<TItem, T> _projection;
        readonly Func<TItem, bool>[] _filters;
        readonly (Func<TItem, object> Key, bool Descending)[] _ordering;
        readonly int _skip;
        readonly int? _take;

        internal MobileServiceTableQuery(MobileServiceSyncContext context, string tableName, Func<TItem, T> projection,
            Func<TItem, bool>[] filters = null, (Func<TItem, object>, bool)[] ordering = null, int skip = 0, int? take = null)
        {
            Context = context;
            TableName = tableName;
            _projection = projection;
            _filters = filters ?? new Func<TItem, bool>[0];
            _ordering = ordering ?? new (Func<TItem, object>, bool)[0];
            _skip = skip;
            _take = take;
        }

        public MobileServiceSyncContext Context { get; }

        public string TableName { get; }

        MobileServiceTableQuery<TItem, T> With(Func<TItem, bool>[] filters = null, (Func<TItem, object>, bool)[] ordering = null, int? skip = null, int? take = null) =>
            new MobileServiceTableQuery<TItem, T>(Context, TableName, _projection, filters ?? _filters, ordering ?? _ordering, skip ?? _skip, take ?? _take);

        Func<TItem, object> Key<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var key = keySelector.Compile();
            var projection = _projection;
            return x => key(projection(x));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            // Unlike the Azure Mobile Apps client, this stub compiles the predicate and runs it as
            // .NET code over the stored rows, so it accepts any method call or computation. The
            // real client turns the expression into an OData query and throws
            // NotSupportedException for parts it cannot translate. The same holds for the Select
            // and ordering expressions here.
            var test = predicate.Compile();
            var projection = _projection;
            return With(filters: _filters.Concat(new Func<TItem, bool>[] { x => test(projection(x)) }).ToArray());
        }

        public IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector)
        {
            var select = selector.Compile();
            var projection = _projection;
            return new MobileServiceTableQuery<TItem, U>(Context, TableName, x => select(projection(x)), _filters, _ordering, _skip, _take);
        }

        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) => With(ordering: new[] { (Key(keySelector), false) });

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => With(ordering: new[] { (Key(keySelector), true) });

        public IMobileServiceTableQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> keySelector) => With(ordering: _ordering.Append((Key(keySelector), false)).ToArray());

        public IMobileServiceTableQuery<T> ThenByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => With(ordering: _ordering.Append((Key(keySelector), true)).ToArray());

        public IMobileServiceTableQuery<T> Skip(int count) =>
            With(skip: _skip + Math.Max(count, 0), take: _take.HasValue ? Math.Max(_take.Value - Math.Max(count, 0), 0) : (int?)null);

        public IMobileServiceTableQuery<T> Take(int count) => With(take: Math.Max(Math.Min(count, _take ?? int.MaxValue), 0));

        public async Task<IEnumerable<T>> ToEnumerableAsync() => await ToListAsync().ConfigureAwait(false);

        public async Task<List<T>> ToListAsync()
        {
            var rows = await Context.ReadAsync(TableName).ConfigureAwait(false);
            var items = rows.Select(FromJson<TItem>).Where(x => _filters.All(f => f(x)));
            if (_ordering.Length > 0)
            {
                var ordered = _ordering[0].Descending ? items.OrderByDescending(_ordering[0].Key) : items.OrderBy(_ordering[0].Key);
                foreach (var (key, descending) in _ordering.Skip(1))
                    ordered = descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key);
                items = ordered;
            }
            items = items.Skip(_skip);
            if (_take.HasValue) items = items.Take(_take.Value);
            return items.Select(_projection).ToList();
        }
    }
}
