/*
 * Queries user company roles, either all of them or only the active ones.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface IUserCompanyRoleRepository
{
    IQueryable<UserCompanyRole> GetUserCompanyRoles();
    IQueryable<UserCompanyRole> GetActiveUserCompanyRoles(); 
}
