/*
 * Serves and updates the checklist items of one card on a case file. Both actions first run
 * CardRefusal, which loads the case, works out the user's role and answers with the first refusal
 * that applies, or null. Only after that is the item table queried, keyed by case file id and card
 * id.
 */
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
/// A case card's checklist (made from the checklist templates of its type when the card was added): read and
/// ticked off (checked, unchecked or "Ej relevant") by those who may change or delete the card.
/// </summary>
[ApiController]
[Authorize]
[Route("api/casecardcheckitems")]
public class CaseCardCheckItemsController(ICaseFileService caseFileService, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    [HttpGet("{caseFileId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult<IList<CaseCardCheckItemModel>>> Get(Guid caseFileId, Guid caseCardId)
    {
        if (await CardRefusal(caseFileId, caseCardId, changing: false) is { } refusal)
            return refusal;
        var items = await db.CaseCardCheckItems.Where(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId).ToListAsync();
        // Items are sorted in memory after loading. Items without a priority count as int.MaxValue
        // and go last, and ties are ordered by text, so priorities 2, none, 1 come out as 1, 2,
        // none.
        return items.OrderBy(x => x.SortPriority ?? int.MaxValue).ThenBy(x => x.Text)
            .Select(x => new CaseCardCheckItemModel
            {
                CaseFileId = x.CaseFileId, CaseCardId = x.CaseCardId, ItemId = x.ItemId, Text = x.Text, State = x.State,
                SortPriority = x.SortPriority
            }).ToList();
    }

    [HttpPut]
    public async Task<IActionResult> Update(CaseCardCheckItemModel model)
    {
        // This check runs before anything is loaded, so a number sent as State that has no named
        // value is refused without touching the case.
        if (!Enum.IsDefined(model.State))
            return BadRequest("Ukendt markering.");
        if (await CardRefusal(model.CaseFileId, model.CaseCardId, changing: true) is { } refusal)
            return refusal;
        var item = await db.CaseCardCheckItems.SingleOrDefaultAsync(x =>
            x.CaseFileId == model.CaseFileId && x.CaseCardId == model.CaseCardId && x.ItemId == model.ItemId);
        if (item == null)
            return NotFound("Tjeklistepunktet findes ikke.");
        // Only the state is taken from the model; its text and priority are ignored.
        item.State = model.State;
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The checks run in this order: the case exists, the user has a role on it, the card is on it,
    /// and then the card rights. A missing case therefore answers 404 before access is judged.
    /// </summary>
    private async Task<ObjectResult?> CardRefusal(Guid caseFileId, Guid caseCardId, bool changing)
    {
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return NotFound("Sagen findes ikke.");
        var role = CaseFileService.DetermineUserRole(caseFile, await currentUser.GetUserAsync());
        if (role == CaseFileRole.None)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");
        var card = caseFile.CaseCards.SingleOrDefault(x => x.CaseCardId == caseCardId);
        if (card == null)
            return NotFound("Kortet findes ikke på sagen.");
        // Reading the checklist needs the same rights as ticking it off: the card must be readable
        // and also changeable or deletable.
        if (!card.IsAuthorizedToRead(role) || !(card.IsAuthorizedToModify(role) || card.IsAuthorizedToDelete(role)))
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til kortets tjekliste.");
        // Only writes meet the closed-case rule, and only for card types that may not change once
        // the case is closed.
        if (changing && caseFile.CaseClosed && !CaseCardTypes.MayChangeWhenClosed(card.GetType()))
            return Conflict(CaseCardRules.CaseClosed);
        return null;
    }
}
