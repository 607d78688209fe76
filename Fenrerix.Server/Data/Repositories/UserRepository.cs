/*
 * Builds user queries with their company roles and those roles' companies loaded, plus staging of
 * new and changed users. GetUsersIncludingAllRoles is the base that the filtered and lookup
 * queries build on. Nothing here saves; additions and updates wait for the caller's save.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class UserRepository(FenrerixDbContext db) : IUserRepository
{
    /// <summary>
    /// Keeps only roles in a company that is not an insurance company, or in an active one; without
    /// tracking, changes to the returned users are not saved.
    /// </summary>
    public IQueryable<User> GetUsersIncludingActiveRolesAsNoTracking()
        => db.Users
            .Include(x => x.UserCompanyRoles.Where(r => !(r.Company is InsuranceCompany) || ((InsuranceCompany)r.Company).IsActive))
            .ThenInclude(x => x.Role)
            .Include(x => x.UserCompanyRoles).ThenInclude(x => x.Company)
            .AsNoTracking();

    public IQueryable<User> GetUsersIncludingAllRoles()
        => db.Users
            .Include(x => x.UserCompanyRoles).ThenInclude(x => x.Role)
            .Include(x => x.UserCompanyRoles).ThenInclude(x => x.Company);

    public IQueryable<User> GetUsersIncludingAllRolesFilteredByCurrentUserRole(User currentUser)
    {
        // A system administrator role in any company shows every user.
        if (currentUser.UserCompanyRoles.Any(x => x.RoleName == RoleNames.SystemAdministrator()))
            return GetUsersIncludingAllRoles();

        // Materialised to a list so the query can use it in Contains; with no local administrator
        // role it is empty and the query returns no users.
        var companyIds = currentUser.UserCompanyRoles
            .Where(x => x.RoleName == RoleNames.LocalAdministrator())
            .Select(x => x.CompanyId)
            .ToList();
        // Example: a local administrator of companies A and B sees each user holding any role in A
        // or B.
        return GetUsersIncludingAllRoles().Where(u => u.UserCompanyRoles.Any(r => companyIds.Contains(r.CompanyId)));
    }

    public void AddUser(User user) => db.Users.Add(user);

    public void UpdateUser(User user)
    {
        // A tracked user's changes are already staged; only a detached one is attached, with
        // Update marking all of its properties modified.
        if (db.Entry(user).State == EntityState.Detached)
            db.Users.Update(user);
    }

    public Task<User> GetUserByIdAsync(Guid userId)
        => GetUsersIncludingAllRoles().SingleOrDefaultAsync(x => x.UserId == userId);

    /// <summary>
    /// Unlike the lookup by id, duplicate CPR numbers return one of the matches instead of
    /// throwing.
    /// </summary>
    public Task<User> GetUserByCprAsync(string cpr)
        => GetUsersIncludingAllRoles().FirstOrDefaultAsync(x => x.Cpr == cpr);

    public IQueryable<User> GetUsersByCvrAndRoleNameAsync(string cvr, string roleName)
        => GetUsersIncludingAllRoles()
            .Where(u => u.UserCompanyRoles.Any(r => r.RoleName == roleName && r.Company.CvrNumber == cvr));

    /// <summary>
    /// SingleAsync throws if the system user row is absent.
    /// </summary>
    public Task<SystemUser> GetSystemUserAsync()
        => db.Set<SystemUser>().SingleAsync(x => x.UserId == AbstractUser.SystemUserId);
}
