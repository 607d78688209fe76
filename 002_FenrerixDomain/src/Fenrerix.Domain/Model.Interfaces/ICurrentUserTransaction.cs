/*
 * Returns the current user transaction, creating it first when none exists yet.
 */
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface ICurrentUserTransaction
{
    Task<UserTransaction> CreateOrGetCurrentUserTransactionAsync();
}
