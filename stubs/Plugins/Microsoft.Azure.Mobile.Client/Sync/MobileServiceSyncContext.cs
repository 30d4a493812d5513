// Stand-in of the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, package not served here): the sync context,
// i.e. the queue of pending operations, push and pull.
//
// Wire format (every request goes through the client's handler chain, so it also carries the app's Authorization header):
//   all requests   header "ZUMO-API-VERSION: 2.0.0", "Accept: application/json"; JSON bodies are UTF-8 "application/json".
//   item JSON      the item's members with their C# names, except the id member, written "id", and the [Version] member,
//                  written "version". Request bodies never carry "version", "updatedAt", "createdAt" or "deleted".
//                  Server rows must carry "id", "updatedAt" (ISO 8601; strictly increasing is best), "version" and
//                  "deleted"; member names are read case-insensitively.
//   Insert         POST   {uri}tables/{Table}        body = item (with its id). 2xx = the server's copy of the row (or empty).
//                  409 with the server's row as body = conflict (the id exists).
//   Update         PATCH  {uri}tables/{Table}/{id}   body = item; header If-Match: "<version>" when the item has a version.
//                  2xx = the server's copy (or empty); 412 with the server's row as body = version mismatch.
//   Delete         DELETE {uri}tables/{Table}/{id}   header If-Match as for Update. 2xx, 404 and 410 all count as done.
//   Pull           GET    {uri}tables/{Table}?$filter=<escaped (updatedAt ge datetimeoffset'yyyy-MM-ddTHH:mm:ss.fffZ')>
//                         &$orderby=updatedAt&$skip=<n>&$top=<MaxPageSize>&__includeDeleted=true
//                  200 = JSON array of rows ordered by updatedAt ascending (deleted rows included with "deleted": true).
//                  The client pages ($skip += rows received) until a page holds fewer than $top rows; the token starts at
//                  1970-01-01T00:00:00.000Z and is then the largest updatedAt received for that query id.
//   Errors         401 or a network failure stops the push: MobileServicePushFailedException with PushResult == null, and
//                  every operation stays queued. Any other non-2xx becomes a MobileServiceTableOperationError whose Result
//                  is the response body when that is a JSON object with an "id" (the server's copy), otherwise null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static Microsoft.WindowsAzure.MobileServices.MobileServiceSerializer;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncContext
    {
        IMobileServiceLocalStore Store { get; }

        Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler);

        /// <summary>Sends the pending operations of every table, oldest first.</summary>
        Task PushAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Rows are JSON objects keyed by their "id". The sync context keeps its own data in two more tables of the store:
    /// "__operations" (the queue) and "__config" (the pull tokens).
    /// </summary>
    public interface IMobileServiceLocalStore : IDisposable
    {
        Task InitializeAsync();

        Task<JObject> LookupAsync(string tableName, string id);

        Task<IList<JObject>> ReadAsync(string tableName);

        Task UpsertAsync(string tableName, IEnumerable<JObject> items);

        Task DeleteAsync(string tableName, IEnumerable<string> ids);
    }

    public interface IMobileServiceSyncHandler
    {
        /// <summary>Called after every push that reached the server, before a failed push throws.</summary>
        Task OnPushCompleteAsync(MobileServicePushCompletionResult result);
    }

    public class MobileServiceSyncHandler : IMobileServiceSyncHandler
    {
        public virtual Task OnPushCompleteAsync(MobileServicePushCompletionResult result) => Task.CompletedTask;
    }

    public enum MobileServiceTableOperationKind
    {
        Insert,
        Update,
        Delete,
    }

    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(IReadOnlyList<MobileServiceTableOperationError> errors) => Errors = errors;

        public IReadOnlyList<MobileServiceTableOperationError> Errors { get; }
    }

    public class MobileServicePushFailedException : Exception
    {
        public MobileServicePushFailedException(MobileServicePushCompletionResult pushResult, Exception innerException)
            : base(pushResult == null ? "Push failed: the server could not be reached." : "Push failed: see PushResult.Errors.", innerException)
            => PushResult = pushResult;

        /// <summary>Null when the push did not get through (network failure, 401): every operation is still queued.</summary>
        public MobileServicePushCompletionResult PushResult { get; }
    }

    /// <summary>An operation the server refused. It stays queued until one of the Cancel methods is called.</summary>
    public class MobileServiceTableOperationError
    {
        readonly MobileServiceSyncContext _context;
        readonly string _operationId;
        readonly long _operationVersion;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, JObject operation, JObject item,
            HttpStatusCode status, JObject result, string rawResult)
        {
            _context = context;
            _operationId = (string)operation["id"];
            _operationVersion = (long)operation["ver"];
            OperationKind = (MobileServiceTableOperationKind)Enum.Parse(typeof(MobileServiceTableOperationKind), (string)operation["kind"]);
            TableName = (string)operation["table"];
            Item = item;
            Status = status;
            Result = result;
            RawResult = rawResult;
        }

        public MobileServiceTableOperationKind OperationKind { get; }

        public string TableName { get; }

        /// <summary>The local item that was sent.</summary>
        public JObject Item { get; }

        public HttpStatusCode Status { get; }

        /// <summary>The server's copy of the row, when the response body was one (409 and 412 conflicts).</summary>
        public JObject Result { get; }

        public string RawResult { get; }

        internal string ItemId => (string)Item["id"];

        /// <summary>Drops the operation and stores the given item (normally Result) as the local row.</summary>
        public Task CancelAndUpdateItemAsync(JObject item) =>
            _context.CancelAsync(this, _operationId, _operationVersion, item ?? throw new ArgumentNullException(nameof(item)));

        /// <summary>Drops the operation and removes the local row.</summary>
        public Task CancelAndDiscardItemAsync() => _context.CancelAsync(this, _operationId, _operationVersion, null);
    }

    internal sealed class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        internal const string OperationsTable = "__operations";
        internal const string ConfigTable = "__config";
        static readonly DateTimeOffset FirstToken = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
        static readonly HttpMethod Patch = new HttpMethod("PATCH");

        readonly MobileServiceClient _client;
        readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

        internal MobileServiceSyncContext(MobileServiceClient client) => _client = client;

        public IMobileServiceLocalStore Store { get; private set; }

        public IMobileServiceSyncHandler Handler { get; private set; }

        public bool IsInitialized { get; private set; }

        public async Task InitializeAsync(IMobileServiceLocalStore store, IMobileServiceSyncHandler handler)
        {
            if (IsInitialized) throw new InvalidOperationException("The sync context is already initialized.");
            Store = store ?? throw new ArgumentNullException(nameof(store));
            Handler = handler ?? new MobileServiceSyncHandler();
            await store.InitializeAsync().ConfigureAwait(false);
            IsInitialized = true;
        }

        IMobileServiceLocalStore CheckedStore =>
            IsInitialized ? Store : throw new InvalidOperationException("The sync context is not initialized (call InitializeAsync first).");

        internal Task<IList<JObject>> ReadAsync(string table) => CheckedStore.ReadAsync(table);

        internal Task<JObject> LookupAsync(string table, string id) => CheckedStore.LookupAsync(table, id);

        static string OperationId(string table, string itemId) => table + ":" + itemId;

        async Task<List<JObject>> ReadOperationsAsync(string table)
        {
            var operations = await Store.ReadAsync(OperationsTable).ConfigureAwait(false);
            return operations.Where(o => table == null || (string)o["table"] == table).OrderBy(o => (long)o["seq"]).ToList();
        }

        async Task QueueAsync(string table, string itemId, MobileServiceTableOperationKind kind, JObject deletedItem)
        {
            var id = OperationId(table, itemId);
            var existing = await Store.LookupAsync(OperationsTable, id).ConfigureAwait(false);
            var operation = existing ?? new JObject
            {
                ["id"] = id,
                ["table"] = table,
                ["itemId"] = itemId,
                ["seq"] = (await ReadOperationsAsync(null).ConfigureAwait(false)).Select(o => (long)o["seq"]).DefaultIfEmpty(0).Max() + 1,
                ["ver"] = 0L,
            };
            operation["kind"] = kind.ToString();
            operation["ver"] = (long)operation["ver"] + 1;
            operation["item"] = deletedItem;
            await Store.UpsertAsync(OperationsTable, new[] { operation }).ConfigureAwait(false);
        }

        async Task<T> LockedAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken = default)
        {
            _ = CheckedStore;
            await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await action().ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }

        internal Task InsertAsync(string table, JObject item) => LockedAsync(async () =>
        {
            var id = GetId(item);
            if (await Store.LookupAsync(table, id).ConfigureAwait(false) != null)
                throw new InvalidOperationException($"An item with id '{id}' already exists in table '{table}'.");
            if (await Store.LookupAsync(OperationsTable, OperationId(table, id)).ConfigureAwait(false) != null)
                throw new InvalidOperationException($"A delete of the item '{id}' of table '{table}' is still waiting to be pushed.");
            await Store.UpsertAsync(table, new[] { item }).ConfigureAwait(false);
            await QueueAsync(table, id, MobileServiceTableOperationKind.Insert, null).ConfigureAwait(false);
            return true;
        });

        internal Task UpdateAsync(string table, JObject item) => LockedAsync(async () =>
        {
            var id = GetId(item);
            var row = await Store.LookupAsync(table, id).ConfigureAwait(false)
                ?? throw new InvalidOperationException($"Table '{table}' has no item with id '{id}' to update.");
            await Store.UpsertAsync(table, new[] { Overlay(row, item) }).ConfigureAwait(false);
            var pending = await Store.LookupAsync(OperationsTable, OperationId(table, id)).ConfigureAwait(false);
            var kind = (string)pending?["kind"] == nameof(MobileServiceTableOperationKind.Insert)
                ? MobileServiceTableOperationKind.Insert : MobileServiceTableOperationKind.Update;
            await QueueAsync(table, id, kind, null).ConfigureAwait(false);
            return true;
        });

        internal Task DeleteAsync(string table, string id) => LockedAsync(async () =>
        {
            var row = await Store.LookupAsync(table, id).ConfigureAwait(false)
                ?? throw new InvalidOperationException($"Table '{table}' has no item with id '{id}' to delete.");
            await Store.DeleteAsync(table, new[] { id }).ConfigureAwait(false);
            var pending = await Store.LookupAsync(OperationsTable, OperationId(table, id)).ConfigureAwait(false);
            if ((string)pending?["kind"] == nameof(MobileServiceTableOperationKind.Insert))
                await Store.DeleteAsync(OperationsTable, new[] { (string)pending["id"] }).ConfigureAwait(false);
            else
                await QueueAsync(table, id, MobileServiceTableOperationKind.Delete, row).ConfigureAwait(false);
            return true;
        });

        internal Task CancelAsync(MobileServiceTableOperationError error, string operationId, long operationVersion, JObject item) => LockedAsync(async () =>
        {
            var operation = await Store.LookupAsync(OperationsTable, operationId).ConfigureAwait(false);
            if (operation == null || (long)operation["ver"] != operationVersion)
                throw new InvalidOperationException("The operation has been changed or removed since the push failed.");
            await Store.DeleteAsync(OperationsTable, new[] { operationId }).ConfigureAwait(false);
            if (item != null) await Store.UpsertAsync(error.TableName, new[] { Normalize((JObject)item.DeepClone()) }).ConfigureAwait(false);
            else await Store.DeleteAsync(error.TableName, new[] { error.ItemId }).ConfigureAwait(false);
            return true;
        });

        public Task PushAsync(CancellationToken cancellationToken) => PushAsync(null, cancellationToken);

        /// <summary>Pushes the operations of one table (or all when table is null); the handler runs outside the lock.</summary>
        async Task PushAsync(string table, CancellationToken cancellationToken)
        {
            var result = await LockedAsync(() => PushCoreAsync(table, cancellationToken), cancellationToken).ConfigureAwait(false);
            await Handler.OnPushCompleteAsync(result).ConfigureAwait(false);
            if (result.Errors.Count > 0) throw new MobileServicePushFailedException(result, null);
        }

        async Task<MobileServicePushCompletionResult> PushCoreAsync(string table, CancellationToken cancellationToken)
        {
            var errors = new List<MobileServiceTableOperationError>();
            foreach (var operation in await ReadOperationsAsync(table).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var tableName = (string)operation["table"];
                var itemId = (string)operation["itemId"];
                var kind = (string)operation["kind"];
                var item = kind == nameof(MobileServiceTableOperationKind.Delete)
                    ? (JObject)operation["item"]
                    : await Store.LookupAsync(tableName, itemId).ConfigureAwait(false);
                if (item == null)
                {
                    await Store.DeleteAsync(OperationsTable, new[] { (string)operation["id"] }).ConfigureAwait(false);
                    continue;
                }

                var path = "tables/" + Uri.EscapeDataString(tableName);
                var itemPath = path + "/" + Uri.EscapeDataString(itemId);
                var version = (string)item["version"];
                var body = (JObject)item.DeepClone();
                foreach (var name in SystemProperties.Skip(1)) body.Remove(name);
                var request =
                    kind == nameof(MobileServiceTableOperationKind.Insert) ? CreateRequest(HttpMethod.Post, path, body, null) :
                    kind == nameof(MobileServiceTableOperationKind.Update) ? CreateRequest(Patch, itemPath, body, version) :
                    CreateRequest(HttpMethod.Delete, itemPath, null, version);

                HttpResponseMessage response;
                try
                {
                    response = await _client.HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested && (e is HttpRequestException || e is OperationCanceledException))
                {
                    throw new MobileServicePushFailedException(null, e);
                }

                using (request)
                using (response)
                {
                    var text = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        throw new MobileServicePushFailedException(null,
                            new MobileServiceInvalidOperationException($"{request.Method} {path}: 401 Unauthorized.", response));

                    var copy = ParseRow(text);
                    var done = response.IsSuccessStatusCode || (kind == nameof(MobileServiceTableOperationKind.Delete)
                        && (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Gone));
                    if (!done)
                    {
                        errors.Add(new MobileServiceTableOperationError(this, operation, item, response.StatusCode, copy, text));
                        continue;
                    }

                    await Store.DeleteAsync(OperationsTable, new[] { (string)operation["id"] }).ConfigureAwait(false);
                    if (copy != null && kind != nameof(MobileServiceTableOperationKind.Delete))
                    {
                        if (GetId(copy) != itemId) await Store.DeleteAsync(tableName, new[] { itemId }).ConfigureAwait(false);
                        await Store.UpsertAsync(tableName, new[] { copy }).ConfigureAwait(false);
                    }
                }
            }
            return new MobileServicePushCompletionResult(errors);
        }

        HttpRequestMessage CreateRequest(HttpMethod method, string path, JObject body, string version)
        {
            var request = new HttpRequestMessage(method, new Uri(_client.MobileAppUri, path));
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            request.Headers.Accept.ParseAdd("application/json");
            if (!string.IsNullOrEmpty(version)) request.Headers.TryAddWithoutValidation("If-Match", "\"" + version.Replace("\"", "\\\"") + "\"");
            if (body != null) request.Content = new StringContent(Text(body), Encoding.UTF8, "application/json");
            return request;
        }

        static JObject ParseRow(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                return Parse(text) is JObject row && GetId(Normalize(row)) != null ? row : null;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Pushes first (all tables, or only this one when it has pending operations), then fetches the rows changed
        /// since the query id's token. Rows that have a pending local operation are not overwritten.
        /// </summary>
        internal async Task PullAsync(string table, string queryId, bool pushOtherTables, int pageSize, CancellationToken cancellationToken)
        {
            if (pageSize <= 0) throw new ArgumentOutOfRangeException(nameof(pageSize));
            if (pushOtherTables) await PushAsync(null, cancellationToken).ConfigureAwait(false);
            else if ((await LockedAsync(() => ReadOperationsAsync(table), cancellationToken).ConfigureAwait(false)).Count > 0)
                await PushAsync(table, cancellationToken).ConfigureAwait(false);

            await LockedAsync(async () =>
            {
                var tokenId = string.IsNullOrEmpty(queryId) ? null : "deltaToken|" + table + "|" + queryId;
                var token = tokenId == null ? null : ToDate((await Store.LookupAsync(ConfigTable, tokenId).ConfigureAwait(false))?["value"]);
                var filter = Uri.EscapeDataString($"(updatedAt ge datetimeoffset'{FormatDate(token ?? FirstToken)}')");
                for (var skip = 0; ; )
                {
                    var uri = new Uri(_client.MobileAppUri, "tables/" + Uri.EscapeDataString(table)
                        + $"?$filter={filter}&$orderby=updatedAt&$skip={skip}&$top={pageSize}&__includeDeleted=true");
                    var rows = await GetRowsAsync(uri, cancellationToken).ConfigureAwait(false);
                    var pending = new HashSet<string>((await ReadOperationsAsync(table).ConfigureAwait(false)).Select(o => (string)o["itemId"]));
                    var upserts = new List<JObject>();
                    var deletes = new List<string>();
                    var newToken = token;
                    foreach (var row in rows)
                    {
                        var id = GetId(row);
                        var updatedAt = ToDate(row["updatedAt"]);
                        if (updatedAt > newToken || newToken == null) newToken = updatedAt ?? newToken;
                        if (id == null || pending.Contains(id)) continue;
                        if (IsDeleted(row)) deletes.Add(id);
                        else upserts.Add(row);
                    }
                    await Store.UpsertAsync(table, upserts).ConfigureAwait(false);
                    await Store.DeleteAsync(table, deletes).ConfigureAwait(false);
                    if (tokenId != null && newToken != null && newToken != token)
                    {
                        await Store.UpsertAsync(ConfigTable, new[] { new JObject { ["id"] = tokenId, ["value"] = FormatDate(newToken.Value) } }).ConfigureAwait(false);
                        token = newToken;
                    }
                    if (rows.Count < pageSize) break;
                    skip += rows.Count;
                }
                return true;
            }, cancellationToken).ConfigureAwait(false);
        }

        async Task<List<JObject>> GetRowsAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
                request.Headers.Accept.ParseAdd("application/json");
                var response = await _client.HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var text = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new MobileServiceInvalidOperationException($"GET {uri.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}. {text}", response);
                response.Dispose();
                return Parse(text) is JArray rows
                    ? rows.OfType<JObject>().Select(Normalize).ToList()
                    : throw new InvalidOperationException($"GET {uri.AbsolutePath} did not answer with a JSON array.");
            }
        }
    }
}
