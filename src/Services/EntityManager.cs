/*
 * Generic base for entity tables in the Azure Mobile Apps offline sync store, keyed by a string
 * Id. Reads and saves work on the local table. Push, pull and sync contact the server only when
 * CrossConnectivity reports a connection, and they report failure as false instead of throwing.
 * SyncAsync pushes first and then pulls. When a push fails it settles the failed operations and
 * still pulls.
 */
using MivoVan.Models;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace MivoVan.Services
{
    public class EntityManager<T> where T : class, IEntity
    {
        protected IMobileServiceClient _client;

        protected IMobileServiceSyncTable<T> Table;

        /// <summary>
        /// Protected, so only subclasses create managers; the local sync table for T is fetched
        /// once here.
        /// </summary>
        protected EntityManager(IMobileServiceClient client)
        {
            _client = client;
            Table = client.GetSyncTable<T>();
        }

        /// <summary>
        /// Subclasses can narrow this list by overriding WhereClause.
        /// </summary>
        public virtual async Task<IEnumerable<T>> GetItemsAsync()
        {
            return await WhereClause();
        }

        public virtual async Task<T> GetItemByIdAsync(string id)
        {
            // Returns null when no local row has the given id.
            return (await Table.Where(m => m.Id == id).ToEnumerableAsync()).FirstOrDefault();
        }

        protected virtual async Task<IEnumerable<T>> WhereClause()
        {
            return await Table.ToEnumerableAsync();
        }

        /// <summary>
        /// An empty or null Id means a new item to insert; any other Id is treated as an existing
        /// row to update.
        /// </summary>
        public async Task SaveAsync(T item)
        {
            if (string.IsNullOrEmpty(item.Id))
            {
                await Table.InsertAsync(item);
            }
            else
            {
                await Table.UpdateAsync(item);
            }
        }

        public async Task InsertAsync(T item)
        {
            await Table.InsertAsync(item);
        }

        /// <summary>
        /// SyncContext.PushAsync sends the pending operations of every table, not only T's. Offline
        /// or on any exception, returns false.
        /// </summary>
        public async Task<bool> PushAllAsync(CancellationToken cancellationToken)
        {
            if (CrossConnectivity.Current.IsConnected == false)
            {
                App.NLogLogger.Warn("Unable to push items, we are offline");
                return false;
            }

            try
            {
                await _client.SyncContext.PushAsync(cancellationToken);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> PullLatestAsync(CancellationToken cancellationToken)
        {
            if (CrossConnectivity.Current.IsConnected == false)
            {
                App.NLogLogger.Info("Unable to pull items, we are offline");
                return false;
            }

            try
            {
                var pullOptions = new PullOptions
                {
                    MaxPageSize = 500,
                };

                // The query id is "all" plus the type name, for example "allMessageChat", which
                // lets later pulls fetch only changes since the last one. The false argument means
                // no pushes are started for other tables, and pages hold up to 500 rows.
                await Table.PullAsync(
                    "all" + typeof(T).Name,
                    Table.CreateQuery(),
                    false,
                    cancellationToken,
                    pullOptions);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Offline returns false at once. A failed pull after a successful push also returns false.
        /// </summary>
        public async Task<bool> SyncAsync(CancellationToken cancellationToken)
        {
            if (CrossConnectivity.Current.IsConnected == false)
            {
                return false;
            }

            try
            {
                await _client.SyncContext.PushAsync(cancellationToken);

                var successPull = await PullLatestAsync(cancellationToken).ConfigureAwait(false);

                if (!successPull)
                {
                    return false;
                }
            }
            catch (MobileServicePushFailedException exc)
            {
                // A null PushResult means the server could not be reached, so nothing is settled
                // here.
                if (exc.PushResult == null)
                {
                    //Sync failed because could not reach host. try again later
                    return false;
                }

                foreach (var error in exc.PushResult.Errors)
                {
                    // An update that the server answered with its own copy is cancelled, and the
                    // local row is replaced with that copy. Every other failed operation is
                    // cancelled, and its local item is discarded.
                    if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                    {
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else
                    {
                        await error.CancelAndDiscardItemAsync();
                    }
                }

                // With the failed operations settled, the pull still runs, so success still means
                // the local data was refreshed from the server.
                return await PullLatestAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
