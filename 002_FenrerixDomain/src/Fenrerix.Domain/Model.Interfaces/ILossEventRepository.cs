/*
 * Queries, adds and removes loss events. The event date and the claims filing deadline are
 * required, while the affected zip codes default to null.
 */
using System;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ILossEventRepository
{
    IQueryable<LossEvent> GetAll();
    LossEvent Add(string title, LossEventType lossEventType, DateTime eventDate,
        DateTimeOffset claimsFilingDeadline, string affectedZipCodes = null);

    void Remove(LossEvent lossEvent);
}
