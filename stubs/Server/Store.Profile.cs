// Stand-in of the app's backend server (which cannot be had here), in-memory.
// What saving a profile changes of the account: the user name.
namespace MivoVan.Server;

public sealed partial class Store
{
    /// <summary>Gives the account the user name; returns the error when another account has it as name or e-mail, else null.</summary>
    public string? RenameAccount(Guid userId, string userName)
    {
        userName = userName.Trim();
        lock (gate)
        {
            if (IsTaken(userName, userId))
                return $"The user name '{userName}' is already taken.";
            if (accounts.TryGetValue(userId, out var account))
                accounts[userId] = account with { UserName = userName };
            return null;
        }
    }
}
