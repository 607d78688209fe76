/*
 * Serves user management and profiles. Administrators list users a page at a time, with search,
 * role filter and ordering, and set a user's roles company by company; the grant rules come from
 * RoleGrants. Every signed-in user reads and edits their own profile. A caller with a role on a
 * case may read the profiles of users named on its cards. ReadableCaseFile resolves the case and
 * the caller's role first for both case-bound lookups.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Authorize]
[Route("api/Users")]
public class UsersController(IUserRepository userRepository, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// The page size is fixed: page 3 skips (3 − 1) × 20 = 40 users and takes the next 20.
    /// </summary>
    private const int PageSize = 20;

    /// <summary>
    /// The users an administrator manages (a local administrator those with roles in their companies), a page at a time.
    /// </summary>
    [HttpGet]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<PagingResponse<UserModel>> GetUsers(int? pageNumber, string? searchTerm,
        [FromQuery(Name = "Roles")] string[]? roles, string? orderBy, bool? orderDesc)
    {
        // The query starts from the repository's set for the current user, and the search and role
        // filter below only narrow it further.
        var users = userRepository.GetUsersIncludingAllRolesFilteredByCurrentUserRole(await currentUser.GetUserAsync());
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // The trimmed term is wrapped in % on both sides, so "ann" matches anywhere in a name,
            // e-mail, CPR, CVR or any of the user's company names.
            var pattern = $"%{searchTerm.Trim()}%";
            users = users.Where(x => EF.Functions.Like(x.Name, pattern) || EF.Functions.Like(x.Email, pattern)
                                     || EF.Functions.Like(x.Cpr, pattern) || EF.Functions.Like(x.Cvr, pattern)
                                     || x.UserCompanyRoles.Any(r => EF.Functions.Like(r.Company.Name, pattern)));
        }
        // Blank role names are dropped. If none remain, no role filter applies, so ?Roles= with
        // only empty values lists everyone.
        var roleNames = roles?.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        if (roleNames is { Count: > 0 })
            users = users.Where(Domain.User.HasOneOfRolesInACompanyExpression(roleNames));

        var descending = orderDesc ?? false;
        // Only a parsed LastLogin sorts by last login; a null, unknown or other value sorts by
        // name.
        var ordered = Enum.TryParse<UserOrderByEnum>(orderBy, out var order) && order == UserOrderByEnum.LastLogin
            ? descending ? users.OrderByDescending(x => x.LastLogin) : users.OrderBy(x => x.LastLogin)
            : descending ? users.OrderByDescending(x => x.Name) : users.OrderBy(x => x.Name);

        // A missing, zero or negative page number becomes page 1.
        var page = Math.Max(pageNumber ?? 1, 1);
        // The count runs on the filtered query before paging, so TotalCount is every match, not
        // just this page.
        var totalCount = await users.CountAsync();
        // Name and UserId as tie-breakers make the order total, so users with equal LastLogin
        // neither repeat nor vanish across pages. The split query loads the included roles in
        // separate queries.
        var items = await ordered.ThenBy(x => x.Name).ThenBy(x => x.UserId)
            .Skip((page - 1) * PageSize).Take(PageSize).AsSplitQuery().ToListAsync();
        return new PagingResponse<UserModel>
        {
            Items = items.Select(x => x.ToModel()).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = PageSize, TotalCount = totalCount }
        };
    }

    /// <summary>
    /// Grants and revokes a user's roles: the body's UserCompanyRoles are the roles the user is to hold. Only the roles the
    /// current user may grant, in the companies they may grant in, can come or go.
    /// </summary>
    [HttpPut("{userId:guid}")]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<IActionResult> PutRoles(Guid userId, UserModel model,
        [FromServices] IRoleRepository roleRepository,
        [FromServices] ICompanyRepository companyRepository,
        [FromServices] IUserCompanyRoleRepository userCompanyRoleRepository)
    {
        var current = await currentUser.GetUserAsync();
        // The user is looked up in the caller's own filtered set, so a user outside it gets 404,
        // not 403.
        var user = await userRepository.GetUsersIncludingAllRolesFilteredByCurrentUserRole(current)
            .SingleOrDefaultAsync(x => x.UserId == userId);
        if (user == null)
            return NotFound("Brugeren findes ikke.");

        // A role may come as a name or as a nested role. Distinct collapses duplicate (company,
        // role) pairs.
        var requested = (model.UserCompanyRoles ?? [])
            .Select(x => (x.CompanyId, RoleName: x.RoleName ?? x.Role?.RoleName))
            .Distinct()
            .ToList();
        if (requested.Any(x => string.IsNullOrEmpty(x.RoleName)))
            return BadRequest("Hver rolle skal have et navn.");

        var allRoles = await roleRepository.GetRoles().ToListAsync();
        // Only the first unknown role name is reported.
        if (requested.FirstOrDefault(x => allRoles.All(r => r.RoleName != x.RoleName)) is { RoleName: { } unknownRole })
            return BadRequest($"Rollen {unknownRole} findes ikke.");

        var grantableRoles = (await RoleGrants.GrantableRoles(current, roleRepository).Select(x => x.RoleName).ToListAsync()).ToHashSet();
        var grantableCompanies = await RoleGrants.GrantableCompanies(current, companyRepository, userCompanyRoleRepository)
            .Select(x => x.CompanyId).ToListAsync();

        // Companies the user holds roles in but the body omits are included, so leaving a company
        // out revokes all of the user's roles there. Example: held A:{caseworker} with an empty
        // body gives wanted A:{} and a removal.
        foreach (var companyId in requested.Select(x => x.CompanyId).Union(user.UserCompanyRoles.Select(x => x.CompanyId)).ToList())
        {
            var held = user.UserCompanyRoles.Where(x => x.CompanyId == companyId).Select(x => x.RoleName).ToHashSet();
            var wanted = requested.Where(x => x.CompanyId == companyId).Select(x => x.RoleName!).ToHashSet();
            // Unchanged companies are skipped before any grant check, so a body may echo back
            // roles in companies the caller cannot manage.
            if (held.SetEquals(wanted))
                continue;

            // A company the caller may not grant in gives 403 if it exists, and 400 if it does
            // not.
            if (!grantableCompanies.Contains(companyId))
                return await companyRepository.GetAll().AnyAsync(x => x.CompanyId == companyId)
                    ? StatusCode(StatusCodes.Status403Forbidden, "Du kan ikke tildele eller fjerne roller i dette selskab.")
                    : BadRequest("Selskabet findes ikke.");

            // Only the symmetric difference must be grantable. Example: held {X, Y} and wanted {Y,
            // Z} give changed {X, Z}, so Y is kept even if the caller could not grant it.
            var changed = held.Except(wanted).Union(wanted.Except(held));
            if (changed.FirstOrDefault(x => !grantableRoles.Contains(x)) is { } notGrantable)
                return StatusCode(StatusCodes.Status403Forbidden,
                    $"Du kan ikke tildele eller fjerne rollen {allRoles.Single(x => x.RoleName == notGrantable).DisplayName}.");

            // The caller cannot drop their own system administrator role.
            if (user.UserId == current.UserId && held.Contains(RoleNames.SystemAdministrator()) && !wanted.Contains(RoleNames.SystemAdministrator()))
                return BadRequest("Du kan ikke fjerne din egen rolle som systemadministrator.");

            // Any refusal in a later company returns before SaveChangesAsync, so this action saves
            // no role change from that request.
            user.UpdateRolesForCompany(companyId, allRoles.Where(x => wanted.Contains(x.RoleName)).ToList());
        }

        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet("Profile")]
    public async Task<UserModel> GetProfile() => (await currentUser.GetUserAsync()).ToModel();

    /// <summary>
    /// A user changes the contact details of their own profile.
    /// </summary>
    [HttpPut("Profile/{userId:guid}")]
    public async Task<IActionResult> PutProfile(Guid userId, UserModel model)
    {
        // Only the signed-in user's own profile can be changed; another id gets 403.
        var user = await currentUser.GetUserAsync();
        if (user.UserId != userId)
            return Forbid();

        user.Email = model.Email;
        user.PhoneNumber = model.PhoneNumber;
        user.Address = model.Address;
        user.PostalCode = model.PostalCode;
        user.City = model.City;
        user.Country = model.Country;
        user.DisableEmailNotifications = model.DisableEmailNotifications;
        userRepository.UpdateUser(user);
        // The profile is saved before the sign-in is renewed, so the renewed session reflects the
        // new details.
        await db.SaveChangesAsync();
        // The sign-in is renewed, so that the client reads whether the profile is complete again.
        await Session.SignInAsync(HttpContext, User);
        return NoContent();
    }

    /// <summary>
    /// The profile of a user a card of the case file names (caseworker, local assessor, representative, the employee
    /// who filed for the injured party), for a caller who may read the case and that card.
    /// </summary>
    [HttpGet("ProfileInfoFromId/{caseFileId:guid}/{userId:guid}")]
    public async Task<ActionResult<UserProfileInfo>> GetProfileInfoFromId(Guid caseFileId, Guid userId, [FromServices] ICaseFileService caseFileService)
    {
        // A non-null refusal covers both cases: 404 for a missing case, 403 for a caller with no
        // role on it.
        var (caseFile, role, refusal) = await ReadableCaseFile(caseFileId, caseFileService);
        if (refusal != null)
            return refusal;
        // The caseworker and injured-party cards may be null and are filtered out. A card counts
        // only if the caller's role may read it and it names the requested user.
        var named = new CaseCard?[] { caseFile!.CaseworkerCaseCard, caseFile.InjuredPartyCaseCard }
            .Concat(caseFile.LocalAssessorCaseCards).Concat(caseFile.RepresentativeCaseCards)
            .Where(x => x != null && x.IsAuthorizedToRead(role) && UserIdOf(x) == userId);
        // The user must both be named on a readable card and still exist; otherwise 404.
        if (!named.Any() || await userRepository.GetUserByIdAsync(userId) is not { } user)
            return NotFound("Brugeren findes ikke på sagen.");
        return user.ToProfileInfo();
    }

    /// <summary>
    /// The profile of the injured party by the CPR number on the case's injured-party card; not found while they have
    /// never signed in.
    /// </summary>
    [HttpGet("ProfileInfoFromCpr/{caseFileId:guid}/{cpr}")]
    public async Task<ActionResult<UserProfileInfo>> GetProfileInfoFromCpr(Guid caseFileId, string cpr, [FromServices] ICaseFileService caseFileService)
    {
        var (caseFile, role, refusal) = await ReadableCaseFile(caseFileId, caseFileService);
        if (refusal != null)
            return refusal;
        var injuredParty = caseFile!.InjuredPartyCaseCard;
        // The CPR must equal the one on the readable injured-party card, so this cannot look up
        // arbitrary CPR numbers.
        if (injuredParty == null || !injuredParty.IsAuthorizedToRead(role) || string.IsNullOrEmpty(cpr) || injuredParty.Cpr != cpr)
            return NotFound("Brugeren findes ikke på sagen.");
        // A CPR with no user row means the injured party has not signed in yet, which gives its
        // own 404 message.
        if (await userRepository.GetUsersIncludingAllRoles().FirstOrDefaultAsync(x => x.Cpr == cpr) is not { } user)
            return NotFound("Brugeren har endnu ikke været logget ind.");
        return user.ToProfileInfo();
    }

    /// <summary>
    /// The case file is non-null exactly when Refusal is null, which callers rely on with the !
    /// operator.
    /// </summary>
    private async Task<(CaseFile? CaseFile, CaseFileRole Role, ObjectResult? Refusal)> ReadableCaseFile(Guid caseFileId, ICaseFileService caseFileService)
    {
        var user = await currentUser.GetUserAsync();
        if (await caseFileService.GetCaseFileByIdAsync(caseFileId) is not { } caseFile)
            return (null, CaseFileRole.None, NotFound("Sagen findes ikke."));
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        return role == CaseFileRole.None
            ? (null, role, StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen."))
            : (caseFile, role, null);
    }

    /// <summary>
    /// For the injured-party card the named user is the employee who filed it. Other card types
    /// yield null and never match a user id.
    /// </summary>
    private static Guid? UserIdOf(CaseCard card) => card switch
    {
        Domain.CaseCards.CaseworkerCaseCard x => x.UserId,
        LocalAssessorCaseCard x => x.UserId,
        RepresentativeCaseCard x => x.UserId,
        InjuredPartyCaseCard x => x.EmployeeUserId,
        _ => null
    };

    /// <summary>
    /// Looks a user up by id alone, with no case check, and answers 404 if there is none.
    /// </summary>
    [HttpGet("Info/{userId:guid}")]
    public async Task<ActionResult<UserInfo>> GetInfo(Guid userId)
        => await userRepository.GetUserByIdAsync(userId) is { } user ? user.ToInfo() : NotFound("Brugeren findes ikke.");
}
