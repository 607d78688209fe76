using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The damage types of each loss event type with their deductible settings ("Satser"); the system administrator edits the
/// settings, the case cards and the wizard read them.
/// </summary>
[ApiController]
[Authorize]
[Route("api/LossEventTypeDamageTypes")]
public class LossEventTypeDamageTypesController(
    ILossEventTypeDamageTypeRepository repository, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    [HttpGet]
    public async Task<IEnumerable<LossEventTypeDamageTypeModel>> GetAll(LossEventType? lossEventType)
        => (await repository.GetAll()
                .Where(x => lossEventType == null || x.LossEventType == lossEventType)
                .ToListAsync())
            .OrderBy(x => x.LossEventType).ThenBy(x => x.DamageType)
            .Select(x => x.ToModel());

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut]
    public async Task<IActionResult> Modify(LossEventTypeDamageTypeModel model)
    {
        if (await repository.GetAll().SingleOrDefaultAsync(x => x.LossEventType == model.LossEventType && x.DamageType == model.DamageType)
            is not { } settings)
            return NotFound("Skadetypen findes ikke for denne hændelsestype.");
        if (Invalid(model) is { } message)
            return BadRequest(message);

        settings.MinDeductibleAmount = model.MinDeductibleAmount;
        settings.MaxDeductibleAmount = model.MaxDeductibleAmount;
        settings.StandardDeductiblePercent = model.StandardDeductiblePercent;
        settings.InitialExpectedDamageAssessment = model.InitialExpectedDamageAssessment;
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The damage types that can be claimed under a loss event type: those it has settings for. The domain knows no
    /// narrower set for an injured party filing a claim, so <paramref name="isInjuredParty"/> gives the same list.
    /// </summary>
    [HttpGet("relevantDamageTypes/{lossEventType}")]
    public async Task<ActionResult<IList<DamageType>>> GetRelevantDamageTypes(LossEventType lossEventType, bool isInjuredParty = false)
    {
        var damageTypes = await DamageTypesOfAsync([lossEventType]);
        return damageTypes.Count > 0 ? damageTypes : NotFound("Der findes ingen skadetyper for denne hændelsestype.");
    }

    /// <summary>
    /// The damage types of the loss event types the current user has roles for; a user without event-type roles
    /// (system administrator, citizen) gets those of every loss event type.
    /// </summary>
    [HttpGet("userRelevantDamageTypes")]
    public async Task<IList<DamageType>> GetUserRelevantDamageTypes()
    {
        var lossEventTypes = (await currentUser.GetUserAsync())?.LossEventTypes() ?? [];
        if (lossEventTypes.Count == 0)
            lossEventTypes = Enum.GetValues<LossEventType>();
        return await DamageTypesOfAsync(lossEventTypes);
    }

    private async Task<List<DamageType>> DamageTypesOfAsync(IReadOnlyCollection<LossEventType> lossEventTypes)
        => (await repository.GetAll().Where(x => lossEventTypes.Contains(x.LossEventType)).Select(x => x.DamageType).ToListAsync())
            .Distinct().Order().ToList();

    private static string? Invalid(LossEventTypeDamageTypeModel model)
    {
        if (model.MinDeductibleAmount < 0 || model.MaxDeductibleAmount < 0 || model.InitialExpectedDamageAssessment < 0)
            return "Beløb må ikke være negative.";
        if (model.MinDeductibleAmount > model.MaxDeductibleAmount)
            return "Min. selvrisiko må ikke være større end max. selvrisiko.";
        if (model.StandardDeductiblePercent is < 0 or > 1)
            return "Standardselvrisikoen skal være mellem 0 og 100 %.";
        return null;
    }
}
