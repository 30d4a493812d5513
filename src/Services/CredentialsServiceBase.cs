/*
 * Stores the login and subscription details in a Xamarin.Auth AccountStore that each subclass
 * provides. Credentials sit under the App.AppName service, and subscription data sits under a
 * second service id. Each getter reads the first account for its service and yields null,
 * Guid.Empty or an empty string when there is none.
 */
using System;
using System.Linq;
using Xamarin.Auth;

namespace MivoVan.Services
{
    public abstract class CredentialsServiceBase : ICredentialsService
    {
        /// <summary>
        /// The service id used for the subscription account, kept apart from the App.AppName
        /// credentials.
        /// </summary>
        private const string SubscriptionAccount = "subscriptionAccount";
        /// <summary>
        /// Called again on every read and write; nothing is cached here.
        /// </summary>
        protected abstract AccountStore GetAccountStore();

        public string UserName
        {
            get
            {
                return GetAccountStore().FindAccountsForService(App.AppName).FirstOrDefault()?.Username;
            }
        }

        public string Password
        {
            get
            {
                // The dictionary indexer throws if an account exists but lacks the key. Only
                // SubscriptionProductId checks ContainsKey first.
                return GetAccountStore().FindAccountsForService(App.AppName).FirstOrDefault()?.Properties["Password"];
            }
        }

        public string AccessToken
        {
            get
            {
                var savedAccessToken = GetAccountStore().FindAccountsForService(App.AppName).FirstOrDefault()
                                           ?.Properties["AccessToken"];
                return savedAccessToken;
            }
        }

        public Guid UserGuid
        {
            get
            {
                // The stored value is parsed by new Guid, which throws if the string isn't a valid
                // GUID. No account gives Guid.Empty.
                string userGuid = GetAccountStore().FindAccountsForService(App.AppName).FirstOrDefault()?.Properties["UserGuid"];
                if (userGuid != null)
                {
                    return new Guid(userGuid);
                }
                return Guid.Empty;
            }
        }

        public string SubscriptionProductId
        {
            get
            {
                var subscriptionAccount = GetAccountStore().FindAccountsForService(SubscriptionAccount).FirstOrDefault();
                if (subscriptionAccount != null && subscriptionAccount.Properties.ContainsKey("SubscriptionProductId"))
                {
                    return subscriptionAccount.Properties["SubscriptionProductId"];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Nothing is saved unless the user name and password are not blank, the token is not empty
        /// and the guid is not Guid.Empty; other input is ignored silently. When saved, the end
        /// date is kept as an eight-digit yyyyMMdd string with no time, and a null product id is
        /// stored as an empty string.
        /// </summary>
        public void SaveCredentials(string userName, string password, string accessToken, Guid userGuid, DateTime subscriptionEnds, string subscriptionProductId)
        {
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password) && !string.IsNullOrEmpty(accessToken) && userGuid != Guid.Empty)
            {
                var account = new Account
                {
                    Username = userName
                };
                account.Properties.Add("Password", password);
                account.Properties.Add("AccessToken", accessToken);
                account.Properties.Add("UserGuid", userGuid.ToString());

                GetAccountStore().Save(account, App.AppName);

                var subscriptionAccount = new Account(SubscriptionAccount);
                subscriptionAccount.Properties.Add("SubscriptionEnds", subscriptionEnds.ToString("yyyyMMdd"));
                subscriptionAccount.Properties.Add("SubscriptionProductId", subscriptionProductId ?? string.Empty);

                GetAccountStore().Save(subscriptionAccount, SubscriptionAccount);
            }
        }

        /// <summary>
        /// Deletes only the first credentials account; the subscription account stays until
        /// DeleteSubscriptionInfo is called.
        /// </summary>
        public void DeleteCredentials()
        {
            var account = GetAccountStore().FindAccountsForService(App.AppName).FirstOrDefault();

            if (account != null)
                GetAccountStore().Delete(account, App.AppName);
        }

        /// <summary>
        /// True if any account exists under App.AppName, whether or not its properties are
        /// complete.
        /// </summary>
        public bool DoCredentialsExist()
        {
            return GetAccountStore().FindAccountsForService(App.AppName).Any();
        }

        public void DeleteSubscriptionInfo()
        {
            var account = GetAccountStore().FindAccountsForService(SubscriptionAccount).FirstOrDefault();
            if (account != null)
                GetAccountStore().Delete(account, SubscriptionAccount);
        }

    }
}
