/*
 * Exposes the current user synchronously, as an AbstractUser.
 */
namespace Fenrerix.Domain;

public interface ICurrentUserContext
{
    AbstractUser User { get; }
}
