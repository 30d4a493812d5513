/*
 * Builds a mobile service client whose offline SQLite store holds MessageChat and GroupChat tables
 * and whose every HTTP request carries a bearer token through a nested delegating handler.
 * CreateAsync is the only way to construct it, wiring the handler, token and sync context in
 * dependency order; PurgeData tears the client down and deletes the local database file.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Net.Http.Headers;
using System.IO;
using MivoVan.Models.Tables;
using SQLitePCL;

namespace MivoVan.Services
{
    public class MivoVanMobileServiceClient : MobileServiceClient
	{
        /// <summary>
        /// Private, so instances come only from CreateAsync, which also assigns DelegatingHandler.
        /// </summary>
        MivoVanMobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers) : base(mobileAppUri, handlers) { }

		public MyHandler DelegatingHandler { get; private set; }

		/// <summary>
		/// Forwards to the handler, so DelegatingHandler must be assigned before this property is
		/// read or written.
		/// </summary>
		public string BearerAuthToken
		{
			get
			{
				return DelegatingHandler.BearerAuthToken;
			}
			set
			{
				DelegatingHandler.BearerAuthToken = value;
			}
		}

        public static async Task<MivoVanMobileServiceClient> CreateAsync(string mobileAppUri, string token)
        {
            App.NLogLogger.Debug("Entering: MivoVanMobileServiceClient => CreateAsync");
            // The SQLite provider is set before the store is created and initialised.
            SQLitePCL.Batteries.Init();
            // The file name matches the one PurgeData deletes. Tables are defined before the sync
            // context is initialised with the store.
            var store = new MobileServiceSQLiteStoreExt("mivovan.db",new AsyncLock());
            store.DefineTable<MessageChat>();
            store.DefineTable<GroupChat>();
            var handler = new MyHandler();
            var cli = new MivoVanMobileServiceClient(mobileAppUri, handler);
            cli.DelegatingHandler = handler;
            // The prefix is stored with the token because the handler writes this value directly
            // as the Authorization header.
            cli.BearerAuthToken = "Bearer " + token;
            await cli.SyncContext.InitializeAsync(store, new MobileServiceSyncHandler()).ConfigureAwait(false);

            App.NLogLogger.Debug("Exiting: MivoVanMobileServiceClient => CreateAsync");
            return cli;
		}
        public void PurgeData()
        {
            App.NLogLogger.Debug("Entering: MivoVanMobileServiceClient => PurgeData");
            // The store is disposed before its file is deleted; after this call the client cannot
            // be used again.
            SyncContext?.Store?.Dispose();
            this.Dispose();
            File.Delete(DefaultDatabasePath + "/mivovan.db");
            App.NLogLogger.Debug("Exiting: MivoVanMobileServiceClient => PurgeData");
        }

        public class MyHandler : DelegatingHandler
		{
			public string BearerAuthToken { get; set; }

			protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
				CancellationToken cancellationToken)
			{
                App.NLogLogger.Debug("Entering: MivoVanMobileServiceClient => SendAsync");

				// Added to every request using whatever token is current at send time.
				request.Headers.Add("Authorization", BearerAuthToken);

                try
                {
                    HttpResponseMessage result = await base.SendAsync(request, cancellationToken);
                    App.NLogLogger.Debug("Exiting: MivoVanMobileServiceClient => SendAsync");

                    return result;
				}
                catch (Exception e)
                {
                    // Logged and then rethrown unchanged, so callers still receive the original
                    // exception.
                    App.NLogLogger.Error(String.Format("Error: {0} - {1} => Exception caught: {2}","MivoVanMobileServiceClient", "SendAsync", e));
                    throw;
                }
            }
        }
    }
}
