using System;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IUserRepository
{
    /// Get all active Users
    IQueryable<User> GetUsersIncludingActiveRolesAsNoTracking();

    /// Get all Users
    IQueryable<User> GetUsersIncludingAllRoles();

    /// Get all users filtered by access using the current user´s role. If current user is a localAdministrator, it only
    /// returns the users belonging to the same tenant, otherwise systemAdministrator
    IQueryable<User> GetUsersIncludingAllRolesFilteredByCurrentUserRole(User currentUser);

    void AddUser(User user);
    void UpdateUser(User user);

    Task<User> GetUserByIdAsync(Guid userId);
    Task<User> GetUserByCprAsync(string cpr);

    // query for getting user based on Role type and insurance company cvr
    IQueryable<User> GetUsersByCvrAndRoleNameAsync(string cvr, string roleName);
    Task<SystemUser> GetSystemUserAsync();
}
