/*
 * Queries all roles and the company-scoped roles. It also returns the roles grantable in an
 * invitation, with local administrator included only on request, and those grantable for a company
 * in a system administrator invitation.
 */
using System;
using System.Linq;

namespace Fenrerix.Domain;

public interface IRoleRepository
{
    IQueryable<Role> GetRoles();
    IQueryable<Role> GetRolesGrantableInInvitation(bool includeLocalAdministrator = false);
    IQueryable<Role> GetRolesGrantableForCompanyInSystemAdministratorInvitation(Guid companyId);
    IQueryable<CompanyScopedRole> GetCompanyScopedRoles();
}
