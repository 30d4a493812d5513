// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The server's data: accounts, bearer tokens, device tokens, subscriptions, password-reset requests.
// Partial so that later areas keep their own data here under the same gate.
using System.Security.Cryptography;

namespace MivoVan.Server;

public sealed record Account(Guid Id, string Email, string UserName, string Password, DateTime CreatedUtc);

public sealed record BearerToken(string Token, Guid UserId, DateTime IssuedUtc, DateTime ExpiresUtc);

public sealed record DeviceToken(string Token, Guid UserId, string? DeviceType, int ProjectName, DateTime RegisteredUtc);

public sealed record Subscription(Guid Id, Guid UserId, string ProductId, string? PurchaseToken, DateTime StartUtc, DateTime EndUtc, bool Active, DateTime CreatedUtc);

public sealed record PasswordReset(Guid UserId, string Email, string Code, DateTime RequestedUtc);

public sealed partial class Store
{
    public static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(365);

    private readonly Lock gate = new();
    private readonly Dictionary<Guid, Account> accounts = [];
    private readonly Dictionary<string, BearerToken> tokens = new(StringComparer.Ordinal);
    private readonly Dictionary<string, DeviceToken> deviceTokens = new(StringComparer.Ordinal);
    private readonly List<Subscription> subscriptions = [];
    private readonly List<PasswordReset> passwordResets = [];

    /// <summary>Raised (outside the gate) after an account is created / deleted, for other areas to set up / drop what they keep for it.</summary>
    public event Action<Account>? AccountRegistered;
    public event Action<Account>? AccountDeleted;

    public IReadOnlyList<Account> Accounts { get { lock (gate) return [.. accounts.Values]; } }
    public IReadOnlyList<BearerToken> Tokens { get { lock (gate) return [.. tokens.Values]; } }
    public IReadOnlyList<DeviceToken> DeviceTokens { get { lock (gate) return [.. deviceTokens.Values]; } }
    public IReadOnlyList<Subscription> Subscriptions { get { lock (gate) return [.. subscriptions]; } }
    public IReadOnlyList<PasswordReset> PasswordResets { get { lock (gate) return [.. passwordResets]; } }

    public Account? GetAccount(Guid id) { lock (gate) return accounts.GetValueOrDefault(id); }

    /// <summary>By user name or e-mail, either case.</summary>
    public Account? FindAccount(string userNameOrEmail)
    {
        var key = userNameOrEmail.Trim();
        lock (gate)
            return accounts.Values.FirstOrDefault(a => string.Equals(a.UserName, key, StringComparison.OrdinalIgnoreCase))
                ?? accounts.Values.FirstOrDefault(a => string.Equals(a.Email, key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Creates the account, or gives the field errors (Email / Username) when the name or e-mail is taken.</summary>
    public (Account? Account, List<(string Field, string Message)> Errors) Register(string email, string userName, string password)
    {
        email = email.Trim();
        userName = userName.Trim();
        var errors = new List<(string, string)>();
        Account account;
        lock (gate)
        {
            if (IsTaken(email)) errors.Add(("Email", $"The e-mail address '{email}' is already taken."));
            if (IsTaken(userName)) errors.Add(("Username", $"The user name '{userName}' is already taken."));
            if (errors.Count > 0) return (null, errors);
            account = new Account(Guid.NewGuid(), email, userName, password, DateTime.UtcNow);
            accounts.Add(account.Id, account);
        }
        AccountRegistered?.Invoke(account);
        return (account, errors);
    }

    /// <summary>The account when the password matches, else null.</summary>
    public Account? CheckPassword(string userNameOrEmail, string password)
    {
        var account = FindAccount(userNameOrEmail);
        return account is not null && account.Password == password ? account : null;
    }

    public BearerToken IssueToken(Guid userId)
    {
        var now = DateTime.UtcNow;
        var token = new BearerToken(RandomToken(), userId, now, now + TokenLifetime);
        lock (gate) tokens[token.Token] = token;
        return token;
    }

    /// <summary>The account id of a live token of an existing account, else null.</summary>
    public Guid? UserOfToken(string token)
    {
        lock (gate)
            return tokens.TryGetValue(token, out var t) && t.ExpiresUtc > DateTime.UtcNow && accounts.ContainsKey(t.UserId) ? t.UserId : null;
    }

    public PasswordReset? RequestPasswordReset(string email)
    {
        var account = FindAccount(email);
        if (account is null || !string.Equals(account.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)) return null;
        var reset = new PasswordReset(account.Id, account.Email, RandomToken(), DateTime.UtcNow);
        lock (gate) passwordResets.Add(reset);
        return reset;
    }

    /// <summary>A device token belongs to the last user that registered it.</summary>
    public DeviceToken SetDeviceToken(Guid userId, string token, string? deviceType, int projectName)
    {
        var entry = new DeviceToken(token, userId, deviceType, projectName, DateTime.UtcNow);
        lock (gate) deviceTokens[token] = entry;
        return entry;
    }

    /// <summary>Removes the token if it is this user's; false when it is not.</summary>
    public bool RemoveDeviceToken(Guid userId, string token)
    {
        lock (gate)
            return deviceTokens.TryGetValue(token, out var t) && t.UserId == userId && deviceTokens.Remove(token);
    }

    public IReadOnlyList<DeviceToken> DeviceTokensOf(Guid userId) { lock (gate) return [.. deviceTokens.Values.Where(t => t.UserId == userId)]; }

    public Subscription AddSubscription(Guid userId, string productId, string? purchaseToken, DateTime startUtc, DateTime endUtc)
    {
        var s = new Subscription(Guid.NewGuid(), userId, productId, purchaseToken, startUtc, endUtc, true, DateTime.UtcNow);
        lock (gate) subscriptions.Add(s);
        return s;
    }

    /// <summary>The user's active (not deactivated) subscription ending last, expired or not; null when none.</summary>
    public Subscription? CurrentSubscription(Guid userId)
    {
        lock (gate)
            return subscriptions.Where(s => s.UserId == userId && s.Active).OrderBy(s => s.EndUtc).ThenBy(s => s.CreatedUtc).LastOrDefault();
    }

    public int DeactivateSubscriptions(Guid userId)
    {
        lock (gate)
        {
            var n = 0;
            for (var i = 0; i < subscriptions.Count; i++)
                if (subscriptions[i].UserId == userId && subscriptions[i].Active) { subscriptions[i] = subscriptions[i] with { Active = false }; n++; }
            return n;
        }
    }

    /// <summary>Deletes the account and all the store keeps for it; its tokens stop working and it can no longer log in.</summary>
    public bool DeleteAccount(Guid userId)
    {
        Account? account;
        lock (gate)
        {
            if (!accounts.Remove(userId, out account)) return false;
            foreach (var t in tokens.Values.Where(t => t.UserId == userId).ToList()) tokens.Remove(t.Token);
            foreach (var t in deviceTokens.Values.Where(t => t.UserId == userId).ToList()) deviceTokens.Remove(t.Token);
            subscriptions.RemoveAll(s => s.UserId == userId);
            passwordResets.RemoveAll(r => r.UserId == userId);
            DeleteProfileData(userId);
        }
        AccountDeleted?.Invoke(account);
        return true;
    }

    /// <summary>True when an account other than <paramref name="except"/> has the name as its user name or e-mail (call under the gate).</summary>
    private bool IsTaken(string name, Guid? except = null)
        => accounts.Values.Any(a => a.Id != except && (string.Equals(a.Email, name, StringComparison.OrdinalIgnoreCase)
                                                    || string.Equals(a.UserName, name, StringComparison.OrdinalIgnoreCase)));

    private static string RandomToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
