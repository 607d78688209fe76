/*
 * Lets the system administrator list, create, change and delete operation announcements, while
 * GetActive hands the ones in force to anyone, signed in or not. Add and Modify share Apply to
 * copy the model onto the entity, and every write ends with db.SaveChangesAsync.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Applies to every action here except GetActive, whose AllowAnonymous overrides it.
/// </summary>
[ApiController]
[Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
[Route("api/OperationAnnouncements")]
public class OperationAnnouncementsController(IOperationAnnouncementsRepository repository, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// GetAll is a property on the repository, not a call; the sort by ActiveFrom, newest first,
    /// runs in memory after loading.
    /// </summary>
    [HttpGet]
    public async Task<IEnumerable<OperationAnnouncementModel>> GetAll()
        => (await repository.GetAll.ToListAsync()).OrderByDescending(x => x.ActiveFrom).Select(x => x.ToModel());

    [AllowAnonymous]
    [HttpGet("active")]
    public async Task<IEnumerable<OperationAnnouncementModel>> GetActive()
    {
        var now = DateTimeOffset.Now;
        // Both ends are inclusive; an announcement with ActiveFrom after ActiveTo matches no
        // moment and is never active.
        return (await repository.GetAll.Where(x => x.ActiveFrom <= now && now <= x.ActiveTo).ToListAsync())
            .Select(x => x.ToModel());
    }

    [HttpPost]
    public async Task<IActionResult> Add(OperationAnnouncementModel model)
    {
        // The server picks the id; any id in the model is ignored, and the 204 answer does not
        // return it.
        var announcement = new OperationAnnouncement { Id = Guid.NewGuid() };
        Apply(model, announcement);
        repository.Add(announcement);
        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpPut("{id:guid}")]
    public async Task<IActionResult> Modify(Guid id, OperationAnnouncementModel model)
    {
        // An unknown id gives 404 before anything is changed.
        if (await repository.GetAll.SingleOrDefaultAsync(x => x.Id == id) is not { } announcement)
            return NotFound("Driftsmeddelelsen findes ikke.");
        Apply(model, announcement);
        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id)
    {
        if (await repository.GetAll.SingleOrDefaultAsync(x => x.Id == id) is not { } announcement)
            return NotFound("Driftsmeddelelsen findes ikke.");
        repository.Remove(announcement);
        await db.SaveChangesAsync();
        return NoContent();
    }

    private static void Apply(OperationAnnouncementModel model, OperationAnnouncement announcement)
    {
        announcement.Title = model.Title;
        announcement.Message = model.Message;
        // Both dates are required: a null ActiveFrom or ActiveTo throws InvalidOperationException
        // at .Value.
        announcement.ActiveFrom = model.ActiveFrom!.Value;
        announcement.ActiveTo = model.ActiveTo!.Value;
    }
}
