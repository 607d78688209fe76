using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// "Eksportér søgeresultat": the found case files as a CSV download, for the roles the case-file list offers its search
/// and filters to.
/// </summary>
[ApiController]
[Authorize]
[Route("api/casefiles")]
public class CaseFileExportController(ICaseFileService caseFileService, ICaseFileRepository caseFileRepository, CurrentUser currentUser)
    : ControllerBase
{
    public static readonly BaseRole[] SearchAndFilterRoles =
        [BaseRole.CaseWorker, BaseRole.CaseFileParticipant, BaseRole.CompanyAdministrator, BaseRole.LocalAssessor];

    /// <summary>
    /// The case files with the overall accounting; with <paramref name="includeDamageTypeStatus"/> also the accounting of
    /// each damage type.
    /// </summary>
    [HttpGet("export")]
    public Task<IActionResult> Export([FromQuery] CaseFileSearchQuery query, bool? includeDamageTypeStatus, string? orderBy, bool? orderDesc)
        => Csv(query, orderBy, orderDesc, "sager", found => CaseFileCsv.CaseFiles(found, includeDamageTypeStatus == true));

    /// <summary>The damage types of the found case files, a line per case file and damage type.</summary>
    [HttpGet("damagetypes/export")]
    public Task<IActionResult> ExportDamageTypes([FromQuery] CaseFileSearchQuery query, string? orderBy, bool? orderDesc)
        => Csv(query, orderBy, orderDesc, "sager-skadetyper", CaseFileCsv.DamageTypes);

    private async Task<IActionResult> Csv(CaseFileSearchQuery query, string? orderBy, bool? orderDesc, string fileName,
        Func<IEnumerable<CaseFile>, byte[]> write)
    {
        if (!SearchAndFilterRoles.Any(x => User.IsInRole(x.GetValueName())))
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til at eksportere sager.");
        var search = CaseFileSearch.Parse(query, out var error);
        var order = CaseFileListing.ParseOrderBy(orderBy, out var orderError);
        if (search == null || order == null)
            return BadRequest(error ?? orderError);
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return Unauthorized("Du skal være logget ind.");

        var found = CaseFileListing.Order(CaseFileListing.Find(caseFileService, user, search), order.Value, orderDesc).ToList();
        foreach (var caseFile in found)
            await caseFileRepository.LoadUserTransactionsAsync(caseFile);
        return File(write(found), "text/csv; charset=utf-8", $"{fileName}-{DateTime.Now:yyyy-MM-dd}.csv");
    }
}
