using System.Globalization;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The insurance companies: kept by the system administrator, read by everyone signed in
/// (case lists, case cards, the claims wizard).
/// </summary>
[ApiController]
[Authorize]
[Route("api/InsuranceCompanies")]
public class InsuranceCompaniesController(
    IInsuranceCompanyRepository repository,
    ICompanyRepository companyRepository,
    IUserRepository userRepository,
    CurrentUser currentUser,
    FenrerixDbContext db) : ControllerBase
{
    public const string Active = "Aktiv";
    public const string Deactivated = "Deaktiveret";
    private const int PageSize = 30;

    private static readonly CompareInfo Danish = CultureInfo.GetCultureInfo("da-DK").CompareInfo;
    private static readonly StringComparer DanishOrder = StringComparer.Create(CultureInfo.GetCultureInfo("da-DK"), ignoreCase: true);

    /// <summary>
    /// One page of the companies, searched by name or CVR number, filtered on status ("Aktiv", "Deaktiveret") and
    /// ordered by name or CVR number. The list is short, so searching and ordering are done here, the Danish way.
    /// </summary>
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpGet]
    public async Task<ActionResult<PagingResponse<InsuranceCompanyModel>>> Get(int? pageNumber, string? searchTerm,
        [FromQuery] string[]? status, string? orderBy, bool? orderDesc)
    {
        var order = InsuranceCompanyOrderByEnum.Name;
        if (!string.IsNullOrEmpty(orderBy) && !Enum.TryParse(orderBy, ignoreCase: true, out order))
            return BadRequest($"Der kan ikke sorteres efter \"{orderBy}\".");
        var statuses = (status ?? []).Where(x => !string.IsNullOrEmpty(x)).ToList();
        if (statuses.FirstOrDefault(x => x is not (Active or Deactivated)) is { } unknown)
            return BadRequest($"Ukendt selskabsstatus \"{unknown}\".");

        var query = repository.GetAllIncludingInactive();
        if (statuses.Contains(Active) != statuses.Contains(Deactivated))
            query = query.Where(x => x.IsActive == statuses.Contains(Active));
        IEnumerable<InsuranceCompany> companies = await query.ToListAsync();

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var term = searchTerm.Trim();
            companies = companies.Where(x => Danish.IndexOf(x.Name, term, CompareOptions.IgnoreCase) >= 0 || x.CvrNumber.Contains(term));
        }
        Func<InsuranceCompany, string> key = order == InsuranceCompanyOrderByEnum.CvrNumber ? x => x.CvrNumber : x => x.Name;
        companies = orderDesc == true ? companies.OrderByDescending(key, DanishOrder) : companies.OrderBy(key, DanishOrder);

        return Page(companies.Select(x => x.ToModel()).ToList(), pageNumber ?? 1, PageSize);
    }

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPost]
    public async Task<IActionResult> Add(InsuranceCompanyModel model)
    {
        if (await CvrTakenMessage(model.CvrNumber!, null) is { } taken)
            return Conflict(taken);

        var company = repository.Add(model.Name!, model.CvrNumber!, model.IsActive, model.Address!, model.City!,
            model.PostalCode!, model.PhoneNumber!, model.EmailAddress!, model.Website!);
        model.ApplyTo(company);
        await db.SaveChangesAsync();
        return Created($"api/InsuranceCompanies/Infos/{company.CompanyId}", company.ToModel());
    }

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut("{insuranceCompanyId:guid}")]
    public async Task<IActionResult> Modify(Guid insuranceCompanyId, InsuranceCompanyModel model)
    {
        if (await repository.GetAllIncludingInactive().SingleOrDefaultAsync(x => x.CompanyId == insuranceCompanyId) is not { } company)
            return NotFound(NotFoundMessage);
        if (await CvrTakenMessage(model.CvrNumber!, insuranceCompanyId) is { } taken)
            return Conflict(taken);

        model.ApplyTo(company);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The companies that hold a CVR number: the edit form's uniqueness check. A CVR number belongs to one company only,
    /// so the platform's own organisations (tenants) are among them.
    /// </summary>
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpGet("InfosByCvr/{cvr}")]
    public async Task<IEnumerable<InsuranceCompanyInfo>> GetInfosByCvr(string cvr)
        => (await companyRepository.GetAll().Where(x => x.CvrNumber == cvr.Trim()).ToListAsync()).Select(x => x.ToInsuranceCompanyInfo());

    [HttpGet("InfoByCvr/{cvr}")]
    public async Task<ActionResult<InsuranceCompanyInfo>> GetInfoByCvr(string cvr)
        => await repository.GetAllIncludingInactive().FirstOrDefaultAsync(x => x.CvrNumber == cvr.Trim()) is { } company
            ? company.ToInsuranceCompanyInfo()
            : NotFound($"Der findes intet forsikringsselskab med CVR-nummer {cvr}.");

    [HttpGet("Infos")]
    public async Task<List<InsuranceCompanyInfo>> GetInfos() => Infos(await repository.GetAllIncludingInactive().ToListAsync());

    [HttpGet("Infos/Active")]
    public async Task<List<InsuranceCompanyInfo>> GetActiveInfos() => Infos(await repository.GetAllActive().ToListAsync());

    /// <summary>
    /// The active companies the current user is a caseworker for, and so may file claims for.
    /// </summary>
    [HttpGet("Infos/caseworker")]
    public async Task<List<InsuranceCompanyInfo>> GetCaseWorkerInfos()
        => Infos((await currentUser.GetUserAsync()).CaseWorkerForCompanies().OfType<InsuranceCompany>().Where(x => x.IsActive));

    [HttpGet("Infos/{insuranceCompanyId:guid}")]
    public async Task<ActionResult<InsuranceCompanyInfo>> GetInfo(Guid insuranceCompanyId)
        => await repository.GetAllIncludingInactive().SingleOrDefaultAsync(x => x.CompanyId == insuranceCompanyId) is { } company
            ? company.ToInsuranceCompanyInfo()
            : NotFound(NotFoundMessage);

    /// <summary>
    /// The insurance companies the current user holds a role in.
    /// </summary>
    [HttpGet("UserHasRolesInAsInfos")]
    public async Task<List<InsuranceCompanyInfo>> GetUserHasRolesInInfos()
        => Infos((await currentUser.GetUserAsync()).UserCompanyRoles.Select(x => x.Company).OfType<InsuranceCompany>().DistinctBy(x => x.CompanyId));

    /// <summary>
    /// The insurance companies the current user may grant roles in: all active ones for a system administrator,
    /// those they are local administrator of for a local administrator.
    /// </summary>
    [Authorize(Roles = $"{nameof(BaseRole.SystemAdministrator)},{nameof(BaseRole.LocalAdministrator)}")]
    [HttpGet("GrantableInfos")]
    public async Task<IEnumerable<InsuranceCompanyInfo>> GetGrantableInfos()
    {
        var user = await currentUser.GetUserAsync();
        return user.IsSystemAdministrator
            ? Infos(await repository.GetAllActive().ToListAsync())
            : Infos(user.LocalAdministratorForCompanies().OfType<InsuranceCompany>().Where(x => x.IsActive));
    }

    /// <summary>
    /// The company's local assessors for a loss event type: the users who hold that role in the company.
    /// </summary>
    [HttpGet("{insuranceCompanyId:guid}/{lossEventType}/localassessors")]
    public Task<ActionResult<IList<UserInfo>>> GetLocalAssessors(Guid insuranceCompanyId, LossEventType lossEventType)
        => UsersWithRole(insuranceCompanyId, RoleNames.LocalAssessor(lossEventType));

    /// <summary>
    /// The company's caseworkers for a loss event type: the users who hold that role in the company.
    /// </summary>
    [HttpGet("{insuranceCompanyId:guid}/{lossEventType}/caseworkers")]
    public Task<ActionResult<IList<UserInfo>>> GetCaseWorkers(Guid insuranceCompanyId, LossEventType lossEventType)
        => UsersWithRole(insuranceCompanyId, RoleNames.CaseWorker(lossEventType));

    private const string NotFoundMessage = "Forsikringsselskabet findes ikke.";

    private async Task<ActionResult<IList<UserInfo>>> UsersWithRole(Guid insuranceCompanyId, string roleName)
    {
        if (await repository.GetAllIncludingInactive().SingleOrDefaultAsync(x => x.CompanyId == insuranceCompanyId) is not { } company)
            return NotFound(NotFoundMessage);
        var users = await userRepository.GetUsersByCvrAndRoleNameAsync(company.CvrNumber, roleName).ToListAsync();
        return users.OrderBy(x => x.Name, DanishOrder).Select(x => x.ToInfo()).ToList();
    }

    private async Task<string?> CvrTakenMessage(string cvr, Guid? companyId)
        => await companyRepository.GetAll().FirstOrDefaultAsync(x => x.CvrNumber == cvr.Trim() && x.CompanyId != (companyId ?? Guid.Empty)) is { } holder
            ? $"CVR-nummeret {cvr.Trim()} er allerede registreret for {holder.Name}."
            : null;

    private static List<InsuranceCompanyInfo> Infos(IEnumerable<Company> companies)
        => companies.OrderBy(x => x.Name, DanishOrder).Select(x => x.ToInsuranceCompanyInfo()).ToList();

    private static PagingResponse<T> Page<T>(IList<T> items, int pageNumber, int pageSize)
    {
        var page = Math.Max(pageNumber, 1);
        return new PagingResponse<T>
        {
            Items = items.Skip((page - 1) * pageSize).Take(pageSize).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = pageSize, TotalCount = items.Count }
        };
    }
}
