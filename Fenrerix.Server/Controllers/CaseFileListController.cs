using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The case-file list ("Sager"): the case files the user may read that match the search, a page at a time, and the
/// number of them per loss event and loss-event type for the filter tree.
/// </summary>
[ApiController]
[Authorize]
[Route("api/CaseFiles")]
public class CaseFileListController(ICaseFileService caseFileService, CurrentUser currentUser) : ControllerBase
{
    [HttpGet("")]
    public async Task<ActionResult<PagingResponse<CaseFileListItemInfo>>> Get([FromQuery] CaseFileSearchQuery query,
        int? pageNumber, string? orderBy, bool? orderDesc)
    {
        var search = CaseFileSearch.Parse(query, out var error);
        var order = CaseFileListing.ParseOrderBy(orderBy, out var orderError);
        if (search == null || order == null)
            return BadRequest(error ?? orderError);
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return Unauthorized("Du skal være logget ind.");

        var found = CaseFileListing.Order(CaseFileListing.Find(caseFileService, user, search), order.Value, orderDesc).ToList();
        var page = Math.Max(1, pageNumber ?? 1);
        return new PagingResponse<CaseFileListItemInfo>
        {
            Items = found.Skip((page - 1) * CaseFileListing.PageSize).Take(CaseFileListing.PageSize).Select(x => x.ToListItem()).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = CaseFileListing.PageSize, TotalCount = found.Count }
        };
    }

    /// <summary>
    /// How many of the found case files belong to each loss event (by id, "D" format; undeclared ones by the pseudo-id of
    /// their type) and to each loss-event type (by name).
    /// </summary>
    [HttpGet("filterCounts")]
    public async Task<ActionResult<Dictionary<string, int>>> FilterCounts([FromQuery] CaseFileSearchQuery query)
    {
        var search = CaseFileSearch.Parse(query, out var error);
        if (search == null)
            return BadRequest(error);
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return Unauthorized("Du skal være logget ind.");

        var counts = new Dictionary<string, int>();
        foreach (var caseFile in CaseFileListing.Find(caseFileService, user, search).Where(x => x.LossEventCaseCard != null))
        {
            foreach (var key in new[] { caseFile.LossEventType.GetValueName(), CaseFileSearch.LossEventKey(caseFile).ToString("D") })
                counts[key] = counts.GetValueOrDefault(key) + 1;
        }
        return counts;
    }
}
