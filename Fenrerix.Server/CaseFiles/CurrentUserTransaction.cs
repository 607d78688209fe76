using Fenrerix.Domain;
using Fenrerix.Server.Authentication;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The one user transaction that the changes of the current request are recorded under.
/// </summary>
public class CurrentUserTransaction(CurrentUser currentUser, IUserTransactionRepository repository) : ICurrentUserTransaction
{
    private UserTransaction? _transaction;

    public async Task<UserTransaction> CreateOrGetCurrentUserTransactionAsync()
        => _transaction ??= repository.Add(await currentUser.GetCurrentUserAsync());
}
