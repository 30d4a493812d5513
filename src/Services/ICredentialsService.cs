/*
 * Stores and exposes a user's name, password, access token, user GUID and subscription product id.
 * Saving also takes a subscription end date, which the interface does not read back.
 */
using System;

namespace MivoVan.Services
{
   public interface ICredentialsService
    {
        string UserName { get; }

        string Password { get; }

        string AccessToken { get; }

        Guid UserGuid { get; }

        string SubscriptionProductId { get; }

        void SaveCredentials(string userName, string password, string accessToken, Guid userGuid, DateTime subscriptionEnds, string subscriptionProductId);

        void DeleteCredentials();

        bool DoCredentialsExist();

        void DeleteSubscriptionInfo();
    }
}
