using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Who may grant which roles where. A system administrator grants any role in any company, and in an invitation the
/// roles the company can be invited to (its company-scoped roles, else case worker, local assessor and local administrator).
/// A local administrator grants case worker and local assessor roles, and only in the active companies where they are
/// local administrator; in an invitation to a company with company-scoped roles only those among them.
/// </summary>
public static class RoleGrants
{
    public const string Administrators = nameof(BaseRole.SystemAdministrator) + "," + nameof(BaseRole.LocalAdministrator);

    public static IQueryable<Role> GrantableRoles(User current, IRoleRepository roles)
        => current.IsSystemAdministrator
            ? roles.GetRoles()
            : current.HasBaseRole(BaseRole.LocalAdministrator)
                ? roles.GetRolesGrantableInInvitation()
                : roles.GetRoles().Where(x => false);

    public static IQueryable<Role> GrantableInInvitation(User current, IRoleRepository roles)
        => current.IsSystemAdministrator
            ? roles.GetRolesGrantableInInvitation(includeLocalAdministrator: true)
            : GrantableRoles(current, roles);

    /// <summary>The roles the current user may invite people to in a company.</summary>
    public static async Task<List<Role>> GrantableInInvitationAsync(User current, Guid companyId, IRoleRepository roles)
    {
        if (current.IsSystemAdministrator)
            return await roles.GetRolesGrantableForCompanyInSystemAdministratorInvitation(companyId).ToListAsync();

        var grantable = GrantableRoles(current, roles);
        var scoped = roles.GetCompanyScopedRoles().Where(x => x.CompanyId == companyId).Select(x => x.RoleName);
        if (await scoped.AnyAsync())
            grantable = grantable.Where(x => scoped.Contains(x.RoleName));
        return await grantable.ToListAsync();
    }

    /// <summary>The companies the current user may grant roles in: every company with a system administrator
    /// (insurance companies only while active), else the active companies where the user is local administrator.</summary>
    public static IQueryable<Company> GrantableCompanies(User current, ICompanyRepository companies,
        IUserCompanyRoleRepository userCompanyRoles)
    {
        var active = companies.GetAll().Where(x => !(x is InsuranceCompany) || ((InsuranceCompany)x).IsActive);
        if (current.IsSystemAdministrator)
            return active;

        var localAdministrator = RoleNames.LocalAdministrator();
        var companyIds = userCompanyRoles.GetActiveUserCompanyRoles()
            .Where(x => x.UserId == current.UserId && x.RoleName == localAdministrator)
            .Select(x => x.CompanyId);
        return active.Where(x => companyIds.Contains(x.CompanyId));
    }

    /// <summary>The roles in the order they are listed: by kind, then by loss event type.</summary>
    public static IEnumerable<Role> InListOrder(this IEnumerable<Role> roles)
        => roles.OrderBy(x => x.BaseRole).ThenBy(x => (x as LossEventTypeScopeRole)?.LossEventType);
}
