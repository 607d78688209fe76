/*
 * Filter for loss events in which every criterion is optional; Title defaults to an empty string
 * instead of null.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models;

public class LossEventFilter
{
    public Guid? LossEventId { get; set; }
    public LossEventType? AlternativeValue { get; set; }
    public DateTime? EventDate { get; set; }
    public DateTimeOffset? ClaimsFilingDeadline { get; set; }
    public string Title { get; set; } = string.Empty;
}
