using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class UserCompanyRoleRepository(FenrerixDbContext db) : IUserCompanyRoleRepository
{
    public IQueryable<UserCompanyRole> GetUserCompanyRoles()
        => db.UserCompanyRoles.Include(x => x.Role).Include(x => x.Company);

    /// <summary>The roles held in a tenant or in an active insurance company.</summary>
    public IQueryable<UserCompanyRole> GetActiveUserCompanyRoles()
        => GetUserCompanyRoles().Where(x => !(x.Company is InsuranceCompany) || ((InsuranceCompany)x.Company).IsActive);
}
