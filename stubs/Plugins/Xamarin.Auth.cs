// Stand-in of Xamarin.Auth (Account, AccountStore): package not served here.
// Accounts are kept per service in accounts.json in the phone's private files folder, read on every call,
// so a second start of the phone (or another AccountStore) finds what an earlier one saved.
using System;
using System.Collections.Generic;
using Plugins;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account()
        {
        }

        public Account(string username) => Username = username;

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        const string FileName = "accounts.json";
        static readonly object Lock = new object();

        AccountStore()
        {
        }

        public static AccountStore Create(Android.Content.Context context) => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Lock)
                return Read().TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
        }

        /// <summary>Replaces the account with the same user name for that service.</summary>
        public void Save(Account account, string serviceId) => Change(serviceId, accounts =>
        {
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
        });

        public void Delete(Account account, string serviceId) =>
            Change(serviceId, accounts => accounts.RemoveAll(a => a.Username == account.Username));

        static Dictionary<string, List<Account>> Read() => PhoneFiles.Read<Dictionary<string, List<Account>>>(FileName);

        static void Change(string serviceId, Action<List<Account>> change)
        {
            lock (Lock)
            {
                var all = Read();
                if (!all.TryGetValue(serviceId, out var accounts))
                    all[serviceId] = accounts = new List<Account>();
                change(accounts);
                if (accounts.Count == 0)
                    all.Remove(serviceId);
                PhoneFiles.Write(FileName, all);
            }
        }
    }
}
