using Fenrerix.Domain;
using Fenrerix.Server.Authentication;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The companies (tenants and insurance companies) that roles are held in.
/// </summary>
[ApiController]
[Authorize(Roles = RoleGrants.Administrators)]
[Route("api/Companies")]
public class CompaniesController(
    ICompanyRepository companyRepository,
    IUserCompanyRoleRepository userCompanyRoleRepository,
    CurrentUser currentUser) : ControllerBase
{
    /// <summary>The companies the current user may grant roles in and invite people to.</summary>
    [HttpGet("GrantableInfos")]
    public async Task<IEnumerable<CompanyInfo>> GetGrantableInfos()
        => (await RoleGrants.GrantableCompanies(await currentUser.GetUserAsync(), companyRepository, userCompanyRoleRepository)
                .OrderBy(x => x.Name).ToListAsync())
            .Select(x => x.ToCompanyInfo());
}
