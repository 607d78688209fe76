/*
 * Lists loss events and stages new and removed ones on the shared context for the caller to save.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

public class LossEventRepository(FenrerixDbContext db) : ILossEventRepository
{
    public IQueryable<LossEvent> GetAll() => db.LossEvents;

    /// <summary>
    /// affectedZipCodes is optional and stays null when not given. The event is tracked as Added
    /// and returned, reaching the database on the caller's save.
    /// </summary>
    public LossEvent Add(string title, LossEventType lossEventType, DateTime eventDate,
        DateTimeOffset claimsFilingDeadline, string affectedZipCodes = null)
    {
        var lossEvent = new LossEvent
        {
            Title = title,
            LossEventType = lossEventType,
            EventDate = eventDate,
            ClaimsFilingDeadline = claimsFilingDeadline,
            AffectedZipCodes = affectedZipCodes
        };
        db.LossEvents.Add(lossEvent);
        return lossEvent;
    }

    public void Remove(LossEvent lossEvent) => db.LossEvents.Remove(lossEvent);
}
