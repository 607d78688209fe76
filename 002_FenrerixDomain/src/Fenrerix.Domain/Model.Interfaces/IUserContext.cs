/*
 * Exposes the current user as a concrete User rather than an AbstractUser.
 */
namespace Fenrerix.Domain;

public interface IUserContext
{
    User User { get; }
}
