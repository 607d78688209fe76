/*
 * Declares role lookups: all roles, those the current user can grant, those grantable in an
 * invitation, and company-scoped roles, which may be null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Fenrerix.Domain;
using Fenrerix.Models;

namespace Fenrerix.Client.Services;

public interface IRoleService
{
    Task<IList<RoleModel>> GetRolesAsync();
    Task<IList<RoleModel>> GetRolesGrantableByCurrentUser();
    Task<IList<RoleModel>> GetRolesGrantableInInvitation();
    Task<IList<CompanyScopedRole>?> GetCompanyScopedRoles();
}
