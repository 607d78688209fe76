using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The roles, for administrators granting them to users and in invitations.
/// </summary>
[ApiController]
[Authorize(Roles = RoleGrants.Administrators)]
[Route("api/Roles")]
public class RolesController(IRoleRepository roleRepository, CurrentUser currentUser) : ControllerBase
{
    [HttpGet]
    public async Task<IEnumerable<RoleModel>> GetAll() => ToModels(await roleRepository.GetRoles().ToListAsync());

    [HttpGet("GrantableByCurrentUser")]
    public async Task<IEnumerable<RoleModel>> GetGrantableByCurrentUser()
        => ToModels(await RoleGrants.GrantableRoles(await currentUser.GetUserAsync(), roleRepository).ToListAsync());

    [HttpGet("GrantableInInvitation")]
    public async Task<IEnumerable<RoleModel>> GetGrantableInInvitation()
        => ToModels(await RoleGrants.GrantableInInvitation(await currentUser.GetUserAsync(), roleRepository).ToListAsync());

    /// <summary>
    /// The companies that can only be given certain roles, and those roles (the client reads the company id and the role name).
    /// </summary>
    [HttpGet("CompanyScopedRoles")]
    public async Task<IEnumerable<CompanyScopedRoleInfo>> GetCompanyScopedRoles()
        => await roleRepository.GetCompanyScopedRoles().Select(x => new CompanyScopedRoleInfo(x.CompanyId, x.RoleName)).ToListAsync();

    private static IEnumerable<RoleModel> ToModels(IEnumerable<Role> roles) => roles.InListOrder().Select(x => x.ToModel()).ToList();

    public record CompanyScopedRoleInfo(Guid CompanyId, string RoleName);
}
