/*
 * Resolves the user of the current context asynchronously.
 */
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface ICurrentUser
{
    Task<AbstractUser> GetCurrentUserAsync();
}
