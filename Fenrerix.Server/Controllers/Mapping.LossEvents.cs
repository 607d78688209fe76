using Fenrerix.Domain;
using Fenrerix.Models;

namespace Fenrerix.Server.Controllers;

public static partial class Mapping
{
    public static LossEventModel ToModel(this LossEvent lossEvent) => new()
    {
        LossEventId = lossEvent.LossEventId,
        Title = lossEvent.Title,
        LossEventType = lossEvent.LossEventType,
        EventDate = lossEvent.EventDate,
        ClaimsFilingDeadline = lossEvent.ClaimsFilingDeadline,
        AffectedZipCodes = lossEvent.AffectedZipCodes
    };

    /// <summary>
    /// What a manager of the event type may change on a loss event (all but its id). No postcodes means all postcodes.
    /// </summary>
    public static void ApplyTo(this LossEventModel model, LossEvent lossEvent)
    {
        lossEvent.Title = model.Title!.Trim();
        lossEvent.LossEventType = model.LossEventType;
        lossEvent.EventDate = model.EventDate;
        lossEvent.ClaimsFilingDeadline = model.ClaimsFilingDeadline;
        lossEvent.AffectedZipCodes = string.IsNullOrWhiteSpace(model.AffectedZipCodes) ? null : model.AffectedZipCodes.Trim();
    }
}
