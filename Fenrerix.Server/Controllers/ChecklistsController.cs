/*
 * Lists, adds and deletes checklist template items, each tied to a case-card type; every action
 * needs the SystemAdministrator role. Each change is saved through the context right after the
 * repository call.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The checklist templates: the points each case-card type's checklist starts with, kept by the system administrator.
/// </summary>
[ApiController]
[Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
[Route("api/checklists")]
public class ChecklistsController(IChecklistItemRepository repository, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// Sorted in memory after loading: by card type, then by SortPriority, then by text. A missing
    /// priority counts as int.MaxValue and so goes last: priorities 2, none and 1 come out as 1, 2,
    /// none.
    /// </summary>
    [HttpGet]
    public async Task<IEnumerable<ChecklistItemModel>> GetAll()
        => (await repository.All.ToListAsync())
            .OrderBy(x => x.CaseCardType).ThenBy(x => x.SortPriority ?? int.MaxValue).ThenBy(x => x.Text)
            .Select(x => x.ToModel());

    [HttpPost]
    public async Task<IActionResult> Add(ChecklistItemModel model)
    {
        // Enum.IsDefined refuses a number outside CaseCardType that model binding let through.
        if (!Enum.IsDefined(model.CaseCardType))
            return BadRequest("Sagskorttype skal vælges.");
        var text = model.Text!.Trim();
        // A text of only spaces trims to empty and is refused.
        if (text.Length == 0)
            return BadRequest("Tekst skal angives.");

        repository.Add(new ChecklistItem
        {
            ItemId = Guid.NewGuid(),
            CaseCardType = model.CaseCardType,
            Text = text,
            SortPriority = model.SortPriority
        });
        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{itemId:guid}")]
    public async Task<IActionResult> Delete(Guid itemId)
    {
        // 404 when no item has the id.
        if (await repository.All.SingleOrDefaultAsync(x => x.ItemId == itemId) is not { } item)
            return NotFound("Tjeklistepunktet findes ikke.");
        repository.Delete(item);
        await db.SaveChangesAsync();
        return NoContent();
    }
}
