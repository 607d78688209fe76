using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The outstanding items ("Udeståender") of a case file that the user's case-file role reads, worked out anew and stored.
/// </summary>
[ApiController]
[Authorize]
[Route("api/CaseFiles/{caseFileId:guid}/StatusMessages")]
public class CaseFileStatusMessagesController(ICaseFileService caseFileService, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    [HttpGet]
    public async Task<ActionResult<IEnumerable<StatusMessageModel>>> Get(Guid caseFileId)
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return Unauthorized("Du skal være logget ind.");
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return NotFound("Sagen findes ikke.");
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");

        var messages = new StatusMessageService(new StatusMessageRepository(db)).Refresh(caseFile);
        try
        {
            await db.SaveChangesAsync();
        }
        catch (DbUpdateException)
        {
            // Another request stored the case's messages at the same time; they are the same.
        }
        return messages.Where(x => x.ReadCaseFileRole.HasFlag(role)).OrderBy(x => x.Rank).Select(StatusMessageService.ToModel).ToList();
    }
}
