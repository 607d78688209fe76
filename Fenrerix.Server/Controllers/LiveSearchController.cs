/*
 * Answers the case-file list's live search for caseworkers or local assessors. Search first checks
 * the search roles, then reads the cases the user may read and derives two sets from them: pairs
 * of lead company and loss event type, and the ids of users appointed on those cases. Candidates
 * with the base role for any loss event type are loaded and then kept only if they are appointed
 * or hold the role in one of those pairs. The rest are ranked by UserRanking, ordered and cut off.
 */
using System.Globalization;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The live search bar of the case-file list: the caseworkers and local assessors the user may search for, ranked by how
/// well their name matches. Those are the users with the role in the lead insurance company for the event type of a case
/// the user can read, and those appointed on such a case.
/// </summary>
[ApiController]
[Authorize]
[Route("api/livesearch")]
public class LiveSearchController(ICaseFileService caseFileService, CurrentUser currentUser, IUserRepository userRepository)
    : ControllerBase
{
    /// <summary>
    /// At most ten names are returned.
    /// </summary>
    private const int MaxResults = 10;

    private static readonly StringComparer Danish = StringComparer.Create(CultureInfo.GetCultureInfo("da-DK"), ignoreCase: true);

    /// <summary>
    /// The catch-all route lets the search term contain slashes.
    /// </summary>
    [HttpGet("caseworkers/{**searchTerm}")]
    public Task<ActionResult<IList<RankedUserCompanyInfo>>> Caseworkers(string searchTerm)
        => Search(searchTerm, BaseRole.CaseWorker, x => x.CaseworkerCaseCard == null ? [] : [x.CaseworkerCaseCard.UserId]);

    [HttpGet("localassessors/{**searchTerm}")]
    public Task<ActionResult<IList<RankedUserCompanyInfo>>> LocalAssessors(string searchTerm)
        => Search(searchTerm, BaseRole.LocalAssessor, x => x.LocalAssessorCaseCards.Select(card => card.UserId));

    private async Task<ActionResult<IList<RankedUserCompanyInfo>>> Search(string searchTerm, BaseRole baseRole,
        Func<CaseFile, IEnumerable<Guid>> appointed)
    {
        if (!CaseFileExportController.SearchAndFilterRoles.Any(x => User.IsInRole(x.GetValueName())))
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til at søge efter sagsbehandlere og taksatorer.");
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return Unauthorized("Du skal være logget ind.");
        // A blank term returns an empty list before any case or user query runs.
        if (string.IsNullOrWhiteSpace(searchTerm))
            return new List<RankedUserCompanyInfo>();

        var readable = caseFileService.GetCaseFilesReadableByUser(user).ToList();
        // Only cases with both a lead company and a loss event card add a pair.
        var scopes = readable.Where(x => x.LeadInsuranceCompanyId != null && x.LossEventCaseCard != null)
            .Select(x => (CompanyId: x.LeadInsuranceCompanyId!.Value, x.LossEventType)).ToHashSet();
        var appointedIds = readable.SelectMany(appointed).ToHashSet();
        // The role names for every loss event type narrow the database query; the exact pair match
        // happens in memory below.
        var roleNames = Enum.GetValues<LossEventType>().Select(x => new LossEventTypeScopeRole(baseRole, x).RoleName).ToList();

        var candidates = await userRepository.GetUsersIncludingActiveRolesAsNoTracking()
            .Where(x => appointedIds.Contains(x.UserId) || x.UserCompanyRoles.Any(r => roleNames.Contains(r.RoleName)))
            .ToListAsync();
        // A rank of 0 means no name match, and such users are dropped; equal ranks are ordered by
        // name in Danish order, ignoring case.
        return candidates
            .Select(x => (User: x, Roles: x.UserCompanyRoles.Where(r => r.Role is LossEventTypeScopeRole scoped && scoped.BaseRole == baseRole).ToList()))
            .Where(x => appointedIds.Contains(x.User.UserId)
                        || x.Roles.Any(r => scopes.Contains((r.CompanyId, ((LossEventTypeScopeRole)r.Role).LossEventType))))
            .Select(x => new RankedUserCompanyInfo
            {
                UserId = x.User.UserId,
                Name = x.User.Name,
                CompanyName = string.Join(", ", x.Roles.Select(r => r.Company?.Name).Where(name => name != null).Distinct()),
                Rank = UserRanking.Rank(x.User.Name, searchTerm)
            })
            .Where(x => x.Rank > 0)
            .OrderByDescending(x => x.Rank).ThenBy(x => x.Name, Danish)
            .Take(MaxResults)
            .ToList();
    }
}
