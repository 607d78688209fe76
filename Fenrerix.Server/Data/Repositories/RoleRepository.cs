using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

public class RoleRepository(FenrerixDbContext db) : IRoleRepository
{
    public IQueryable<Role> GetRoles() => db.Roles;

    /// <summary>
    /// The roles an insurance company's people can be invited to: case worker and local assessor for each loss event type,
    /// and local administrator when asked for. The supervisory and system roles are given through company-scoped roles.
    /// </summary>
    public IQueryable<Role> GetRolesGrantableInInvitation(bool includeLocalAdministrator = false)
        => db.Roles.Where(x => x.BaseRole == BaseRole.CaseWorker
                               || x.BaseRole == BaseRole.LocalAssessor
                               || (includeLocalAdministrator && x.BaseRole == BaseRole.LocalAdministrator));

    /// <summary>
    /// A company with company-scoped roles can be granted exactly those; any other company the roles grantable in an invitation.
    /// </summary>
    public IQueryable<Role> GetRolesGrantableForCompanyInSystemAdministratorInvitation(Guid companyId)
        => db.CompanyScopedRoles.Any(x => x.CompanyId == companyId)
            ? db.Roles.Where(x => x.CompanyScopedRoles.Any(c => c.CompanyId == companyId))
            : GetRolesGrantableInInvitation(includeLocalAdministrator: true);

    public IQueryable<CompanyScopedRole> GetCompanyScopedRoles() => db.CompanyScopedRoles;
}
