/*
 * Serves the loss events over HTTP: listing and paging them for managers, short infos for any
 * signed-in user (and the current ones for anyone), and creating, changing and deleting them. Who
 * may manage which events rests on ManageableTypes, which Get applies as a query filter and
 * RefusedType applies to each write, so a supervisor only sees and touches the types of their
 * supervisor roles. Writes change the entity through the repository or ApplyTo and then commit
 * with db.SaveChangesAsync; Delete first asks IsUsed whether any loss event case card still refers
 * to the event.
 */
using System.Globalization;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The declared loss events: managed by the system administrator and the supervisors of each loss event type,
/// read by everyone signed in; the current ones are on the front page for all.
/// </summary>
[ApiController]
[Authorize]
[Route("api/LossEvents")]
public class LossEventsController(ILossEventRepository repository, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// ASP.NET Core reads a comma-separated Roles list as either-or, so a user in either role
    /// passes the attribute; the per-type check in RefusedType still applies after it.
    /// </summary>
    private const string Managers = $"{nameof(BaseRole.SystemAdministrator)},{nameof(BaseRole.Supervisor)}";
    private const string NotFoundMessage = "Hændelsen findes ikke.";

    /// <summary>
    /// Every type but Unknown; as the system administrator's manageable and readable set, it means
    /// an event of type Unknown is refused for writes and left out of Get even for the
    /// administrator.
    /// </summary>
    private static readonly IReadOnlyCollection<LossEventType> AllTypes =
        Enum.GetValues<LossEventType>().Where(x => x != LossEventType.Unknown).ToList().AsReadOnly();

    /// <summary>
    /// Used for the title search: a case-insensitive substring test under Danish comparison rules
    /// rather than ordinal ones.
    /// </summary>
    private static readonly CompareInfo Danish = CultureInfo.GetCultureInfo("da-DK").CompareInfo;
    /// <summary>
    /// Sorts titles by Danish collation ignoring case, so æ, ø and å come after z rather than by
    /// code point.
    /// </summary>
    private static readonly StringComparer DanishOrder = StringComparer.Create(CultureInfo.GetCultureInfo("da-DK"), ignoreCase: true);

    /// <summary>
    /// One page of the loss events of the types the user manages, searched by title, filtered on an affected postcode and
    /// on types (comma-separated names), ordered by <see cref="LossEventOrderByEnum"/>. The postcode test is the domain's,
    /// so filtering and ordering are done here.
    /// </summary>
    [Authorize(Roles = Managers)]
    [HttpGet]
    public async Task<ActionResult<PagingResponse<LossEventModel>>> Get(int pageNumber = 1, int pageSize = 30, string? searchTerm = null,
        string? zipCode = null, string? lossEventTypes = null, string? orderBy = null, bool orderDesc = false)
    {
        // Stays EventDate when orderBy is empty. Enum.TryParse also accepts numbers, so "9" parses
        // to an undefined value and falls into the switch's default arm below, ordering by event
        // date too.
        var order = LossEventOrderByEnum.EventDate;
        if (!string.IsNullOrEmpty(orderBy) && !Enum.TryParse(orderBy, ignoreCase: true, out order))
            return BadRequest($"Der kan ikke sorteres efter \"{orderBy}\".");
        var types = new List<LossEventType>();
        // Whitespace-only pieces are dropped and names trimmed, so "a, ,b" yields two names, and a
        // null or empty lossEventTypes adds no type filter.
        foreach (var name in (lossEventTypes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // IsDefined turns away numeric strings such as "99" that parse but name no member. One
            // bad name rejects the whole request before the database is touched.
            if (!Enum.TryParse<LossEventType>(name, ignoreCase: true, out var type) || !Enum.IsDefined(type))
                return BadRequest($"Ukendt hændelsestype \"{name}\".");
            types.Add(type);
        }
        // Checked before any query; a size of zero would otherwise give every page empty.
        if (pageSize < 1)
            return BadRequest("Sidestørrelsen skal være mindst 1.");

        // The user's manageable types bound the query, so a type filter can only narrow them:
        // asking for a type the user doesn't manage gives an empty page rather than 403.
        var manageable = ManageableTypes(await currentUser.GetUserAsync());
        // Both type filters stay in the IQueryable, so Entity Framework runs them in the database
        // and only these rows are loaded.
        var query = repository.GetAll().Where(x => manageable.Contains(x.LossEventType));
        if (types.Count > 0)
            query = query.Where(x => types.Contains(x.LossEventType));
        // Loads every matching row; search, postcode filter, ordering and paging below run over
        // this list.
        IEnumerable<LossEvent> lossEvents = await query.ToListAsync();

        // The term is trimmed and matched anywhere in the title, so " flood " finds titles
        // containing flood in any case.
        if (!string.IsNullOrWhiteSpace(searchTerm))
            lossEvents = lossEvents.Where(x => Danish.IndexOf(x.Title, searchTerm.Trim(), CompareOptions.IgnoreCase) >= 0);
        // IsZipCodeWithinAffectedZipCodes decides the match by the domain's own rules; the given
        // postcode is trimmed first.
        if (!string.IsNullOrWhiteSpace(zipCode))
            lossEvents = lossEvents.Where(x => x.IsZipCodeWithinAffectedZipCodes(zipCode.Trim()));
        // LINQ to Objects sorts stably, so events with equal keys keep the order the database
        // returned them in.
        lossEvents = order switch
        {
            LossEventOrderByEnum.Title => orderDesc ? lossEvents.OrderByDescending(x => x.Title, DanishOrder) : lossEvents.OrderBy(x => x.Title, DanishOrder),
            LossEventOrderByEnum.ClaimsFilingDeadline => orderDesc ? lossEvents.OrderByDescending(x => x.ClaimsFilingDeadline) : lossEvents.OrderBy(x => x.ClaimsFilingDeadline),
            _ => orderDesc ? lossEvents.OrderByDescending(x => x.EventDate) : lossEvents.OrderBy(x => x.EventDate)
        };

        // Materialised once so TotalCount and the page come from the same filtered, ordered list.
        var all = lossEvents.ToList();
        // A page number below 1 is read as 1. With 45 matches and pageSize 20, page 3 skips 40 and
        // returns 5 items; page 4 returns none but still reports TotalCount 45.
        var page = Math.Max(pageNumber, 1);
        return new PagingResponse<LossEventModel>
        {
            Items = all.Skip((page - 1) * pageSize).Take(pageSize).Select(x => x.ToModel()).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = pageSize, TotalCount = all.Count }
        };
    }

    /// <summary>
    /// Every loss event regardless of type, for any signed-in user, newest event date first; the
    /// ordering runs in the database.
    /// </summary>
    [HttpGet("Infos")]
    public async Task<IEnumerable<LossEventInfo>> GetInfos()
        => (await repository.GetAll().OrderByDescending(x => x.EventDate).ToListAsync()).Select(x => x.ToInfo());

    /// <summary>
    /// The loss events that claims can still be filed for.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("CurrentInfos")]
    public async Task<IEnumerable<LossEventInfo>> GetCurrentInfos()
    {
        // Captured once; the comparison is inclusive, so an event whose deadline is this very
        // moment still counts as current.
        var now = DateTimeOffset.Now;
        return (await repository.GetAll().Where(x => x.ClaimsFilingDeadline >= now).OrderByDescending(x => x.EventDate).ToListAsync())
            .Select(x => x.ToInfo());
    }

    /// <summary>
    /// Open to any signed-in user whatever the event's type; an unknown id gives 404.
    /// </summary>
    [HttpGet("Infos/{lossEventId:guid}")]
    public async Task<ActionResult<LossEventInfo>> GetInfo(Guid lossEventId)
        => await Find(lossEventId) is { } lossEvent ? lossEvent.ToInfo() : NotFound(NotFoundMessage);

    [Authorize(Roles = Managers)]
    [HttpPost]
    public async Task<IActionResult> Add(LossEventModel model)
    {
        // The new event's type must be one the user manages, checked before anything is staged.
        if (await RefusedType(model.LossEventType) is { } refused)
            return refused;

        // The title is assumed present and is trimmed; the core fields go to the repository, then
        // ApplyTo sets the rest, including the affected postcodes.
        var lossEvent = repository.Add(model.Title!.Trim(), model.LossEventType, model.EventDate, model.ClaimsFilingDeadline);
        model.ApplyTo(lossEvent);
        await db.SaveChangesAsync();
        // The location points at the Infos route that GetInfo serves; the body is the full model
        // with the new id.
        return Created($"api/LossEvents/Infos/{lossEvent.LossEventId}", lossEvent.ToModel());
    }

    [Authorize(Roles = Managers)]
    [HttpPut("{lossEventId:guid}")]
    public async Task<IActionResult> Modify(Guid lossEventId, LossEventModel model)
    {
        // Looked up first so an unknown id gives 404 before any 403.
        if (await Find(lossEventId) is not { } lossEvent)
            return NotFound(NotFoundMessage);
        // Both the stored type and the requested one must be manageable, so a supervisor can
        // neither move an event out of a type they manage nor into one they don't; ?? only runs
        // the second check when the first passes.
        if ((await RefusedType(lossEvent.LossEventType) ?? await RefusedType(model.LossEventType)) is { } refused)
            return refused;

        // The id comes from the route and ApplyTo leaves it untouched, so any id in the model is
        // ignored.
        model.ApplyTo(lossEvent);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// A supervisor deletes a loss event of a type they manage, if no case file refers to it.
    /// </summary>
    [Authorize(Roles = nameof(BaseRole.Supervisor))]
    [HttpDelete("{lossEventId:guid}")]
    public async Task<IActionResult> Delete(Guid lossEventId)
    {
        // Only users in the Supervisor role reach this; a system administrator without that role
        // is refused by the attribute.
        if (await Find(lossEventId) is not { } lossEvent)
            return NotFound(NotFoundMessage);
        if (await RefusedType(lossEvent.LossEventType) is { } refused)
            return refused;
        // A referenced event answers 409 and stays, so no loss event case card is left pointing at
        // a deleted event.
        if (await IsUsed(lossEventId))
            return Conflict("Hændelsen kan ikke slettes, da den er associeret en eller flere sager. Associér først de sager med en anden hændelse.");

        repository.Remove(lossEvent);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// Whether the loss event is unused: no case file's loss event case card refers to it.
    /// </summary>
    [Authorize(Roles = Managers)]
    [HttpGet("isDeletable/{lossEventId:guid}")]
    public async Task<ActionResult<bool>> IsDeletable(Guid lossEventId)
        => await Find(lossEventId) is null ? NotFound(NotFoundMessage) : !await IsUsed(lossEventId);

    /// <summary>
    /// The loss event types the current user is a caseworker for in the insurance company.
    /// </summary>
    [HttpGet("caseworkerLossEventTypes/{insuranceCompanyId:guid}")]
    public async Task<IList<LossEventType>> GetCaseWorkerLossEventTypes(Guid insuranceCompanyId)
        => (await currentUser.GetUserAsync()).CaseWorkerLossEventTypesForCompany(insuranceCompanyId).Order().ToList();

    /// <summary>
    /// Order() on an enum sorts by its underlying values, not by display name.
    /// </summary>
    [HttpGet("manageableLossEventTypes")]
    public async Task<IEnumerable<LossEventType>> GetManageableLossEventTypes()
        => ManageableTypes(await currentUser.GetUserAsync()).Order();

    [HttpGet("readableLossEventTypes")]
    public async Task<IEnumerable<LossEventType>> GetReadableLossEventTypes()
    {
        var user = await currentUser.GetUserAsync();
        // A system administrator reads every type but Unknown; any other user reads the types
        // LossEventTypes() gives them.
        return (user.IsSystemAdministrator ? AllTypes : user.LossEventTypes()).Order();
    }

    /// <summary>
    /// A system administrator manages every loss event type; a supervisor the types of their supervisor roles.
    /// </summary>
    private static IReadOnlyCollection<LossEventType> ManageableTypes(User user)
        => user.IsSystemAdministrator ? AllTypes : user.SupervisorLossEventTypes();

    /// <summary>
    /// Null means allowed, which lets callers chain checks with ?? and test with is { }; a refusal
    /// is a 403 naming the type.
    /// </summary>
    private async Task<IActionResult?> RefusedType(LossEventType lossEventType)
        => ManageableTypes(await currentUser.GetUserAsync()).Contains(lossEventType)
            ? null
            : StatusCode(StatusCodes.Status403Forbidden, $"Du kan ikke administrere hændelser af typen {lossEventType.GetDisplayName()}.");

    private Task<LossEvent?> Find(Guid lossEventId) => repository.GetAll().SingleOrDefaultAsync(x => x.LossEventId == lossEventId);

    /// <summary>
    /// Asks the LossEventCaseCard set directly for any reference, without loading a card.
    /// </summary>
    private Task<bool> IsUsed(Guid lossEventId) => db.Set<LossEventCaseCard>().AnyAsync(x => x.LossEventId == lossEventId);
}
