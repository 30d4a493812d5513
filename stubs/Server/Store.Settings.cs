// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The account settings: a new password, a new e-mail address.
namespace MivoVan.Server;

public sealed partial class Store
{
    /// <summary>Sets the password when the current one matches; false otherwise.</summary>
    public bool ChangePassword(Guid userId, string currentPassword, string newPassword)
    {
        lock (gate)
        {
            if (!accounts.TryGetValue(userId, out var account) || account.Password != currentPassword) return false;
            accounts[userId] = account with { Password = newPassword };
            return true;
        }
    }

    /// <summary>Sets the e-mail address; false when another account uses it already.</summary>
    public bool ChangeEmail(Guid userId, string email)
    {
        email = email.Trim();
        lock (gate)
        {
            if (!accounts.TryGetValue(userId, out var account)) return false;
            if (IsTaken(email, userId))
                return false;
            accounts[userId] = account with { Email = email };
            return true;
        }
    }
}
