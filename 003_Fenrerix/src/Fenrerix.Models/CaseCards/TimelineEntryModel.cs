/*
 * One entry in a case file's change history. It records which card changed, its card type, the
 * kind of change, who made it and when. The time is also kept as a long in UtcPointInTime.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class TimelineEntryModel
{
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public string? ChangedByUser { get; set; }
    public DateTimeOffset ChangedDate { get; set; }
    public long UtcPointInTime { get; set; }
    public CaseCardType CaseCardType { get; set; }
    public TimelineEntryType TimelineEntryType { get; set; }
    public string? Description { get; set; }
}
