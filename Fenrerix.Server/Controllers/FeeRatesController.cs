using System.Globalization;
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The fee rates (godtgørelsessatser): the secretariat (Supervisor) keeps them, every signed-in user reads the rate in
/// force on a date.
/// </summary>
[ApiController]
[Authorize]
[Route("api/FeeRates")]
public class FeeRatesController(IFeeRateRepository repository, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    private const string Supervisor = nameof(BaseRole.Supervisor);
    private const string Duplicate = "Der findes allerede en sats for denne dato.";

    [Authorize(Roles = Supervisor)]
    [HttpGet]
    public async Task<IEnumerable<FeeRateModel>> GetAll()
        => (await repository.All.ToListAsync())
            .OrderBy(x => x.LossEventType).ThenBy(x => x.FeeRateType).ThenByDescending(x => x.StartDate)
            .Select(x => x.ToModel());

    [Authorize(Roles = Supervisor)]
    [HttpPost]
    public async Task<IActionResult> Add(FeeRateModel model)
    {
        if (await RefusalAsync(model.LossEventType) is { } refusal)
            return refusal;
        var rates = await RatesOfAsync(model.LossEventType, model.FeeRateType);
        if (FeeRateRules.IsDuplicate(rates, model.StartDate!.Value.Date))
            return Conflict(Duplicate);

        repository.Add(new FeeRate
        {
            FeeRateId = Guid.NewGuid(),
            LossEventType = model.LossEventType,
            FeeRateType = model.FeeRateType,
            FeeRateAmount = model.FeeRateAmount!.Value,
            StartDate = model.StartDate.Value
        });
        await db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize(Roles = Supervisor)]
    [HttpPut("{feeRateId:guid}")]
    public async Task<IActionResult> Modify(Guid feeRateId, FeeRateModel model)
    {
        if (await repository.All.SingleOrDefaultAsync(x => x.FeeRateId == feeRateId) is not { } feeRate)
            return NotFound("Satsen findes ikke.");
        if ((await RefusalAsync(feeRate.LossEventType) ?? await RefusalAsync(model.LossEventType)) is { } refusal)
            return refusal;
        var others = (await RatesOfAsync(model.LossEventType, model.FeeRateType)).Where(x => x.FeeRateId != feeRateId);
        if (FeeRateRules.IsDuplicate(others, model.StartDate!.Value.Date))
            return Conflict(Duplicate);

        feeRate.LossEventType = model.LossEventType;
        feeRate.FeeRateType = model.FeeRateType;
        feeRate.FeeRateAmount = model.FeeRateAmount!.Value;
        feeRate.StartDate = model.StartDate.Value;
        await db.SaveChangesAsync();
        return NoContent();
    }

    [Authorize(Roles = Supervisor)]
    [HttpDelete("{feeRateId:guid}")]
    public async Task<IActionResult> Delete(Guid feeRateId)
    {
        if (await repository.All.SingleOrDefaultAsync(x => x.FeeRateId == feeRateId) is not { } feeRate)
            return NotFound("Satsen findes ikke.");
        if (await RefusalAsync(feeRate.LossEventType) is { } refusal)
            return refusal;
        repository.Remove(feeRate);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>Whether a rate of this loss event type and rate type starts on the date (date = the start date).</summary>
    [Authorize(Roles = Supervisor)]
    [HttpGet("isDuplicate")]
    public async Task<ActionResult<bool>> IsDuplicate(LossEventType? lossEventType, FeeRateType? feeRateType, string? date)
    {
        if (BadQuery(lossEventType, feeRateType, date, out var day) is { } bad)
            return bad;
        return FeeRateRules.IsDuplicate(await RatesOfAsync(lossEventType!.Value, feeRateType!.Value), day);
    }

    /// <summary>Whether a rate of this loss event type and rate type is in force on the date.</summary>
    [HttpGet("exists")]
    public async Task<ActionResult<bool>> Exists(LossEventType? lossEventType, FeeRateType? feeRateType, string? date)
    {
        if (BadQuery(lossEventType, feeRateType, date, out var day) is { } bad)
            return bad;
        return FeeRateRules.InForce(await RatesOfAsync(lossEventType!.Value, feeRateType!.Value), day) != null;
    }

    /// <summary>The amount of the rate in force on the date; 404 when there is none.</summary>
    [HttpGet("FeeRate")]
    public async Task<ActionResult<decimal>> GetFeeRate(LossEventType? lossEventType, FeeRateType? feeRateType, string? date)
    {
        if (BadQuery(lossEventType, feeRateType, date, out var day) is { } bad)
            return bad;
        return FeeRateRules.InForce(await RatesOfAsync(lossEventType!.Value, feeRateType!.Value), day) is { } rate
            ? rate.FeeRateAmount
            : NotFound($"Der findes ingen sats for {feeRateType.Value.GetDisplayName().ToLowerInvariant()} ved {lossEventType.Value.GetDisplayName().ToLowerInvariant()} den {day:dd-MM-yyyy}.");
    }

    private async Task<List<FeeRate>> RatesOfAsync(LossEventType lossEventType, FeeRateType feeRateType)
        => await repository.All.Where(x => x.LossEventType == lossEventType && x.FeeRateType == feeRateType).ToListAsync();

    /// <summary>A supervisor keeps the rates of the loss event types they are supervisor for.</summary>
    private async Task<IActionResult?> RefusalAsync(LossEventType lossEventType)
        => (await currentUser.GetUserAsync())?.SupervisorLossEventTypes().Contains(lossEventType) == true
            ? null
            : StatusCode(StatusCodes.Status403Forbidden,
                $"Du er ikke tilsyn for {lossEventType.GetDisplayName().ToLowerInvariant()} og kan ikke ændre dens satser.");

    private ActionResult? BadQuery(LossEventType? lossEventType, FeeRateType? feeRateType, string? date, out DateTime day)
    {
        day = default;
        if (lossEventType is null or LossEventType.Unknown || !Enum.IsDefined(lossEventType.Value))
            return BadRequest("Hændelsestype skal angives.");
        if (feeRateType is null || !Enum.IsDefined(feeRateType.Value))
            return BadRequest("Sats skal angives.");
        if (!DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
            return BadRequest("Datoen skal angives som ååååmmdd.");
        return null;
    }
}

/// <summary>
/// When a fee rate applies: a rate is in force from its start date until the next rate of the same loss event type and
/// rate type starts. Dates are calendar days as the user entered them (the start date's own clock date).
/// </summary>
public static class FeeRateRules
{
    /// <summary>The rate of the latest start date on or before the day, among the rates of one event type and rate type.</summary>
    public static FeeRate? InForce(IEnumerable<FeeRate> rates, DateTime day)
        => rates.Where(x => x.StartDate.Date <= day.Date).MaxBy(x => x.StartDate.Date);

    /// <summary>A rate of the same event type and rate type already starts on the day.</summary>
    public static bool IsDuplicate(IEnumerable<FeeRate> rates, DateTime day)
        => rates.Any(x => x.StartDate.Date == day.Date);
}
