using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Represents a temporal case card for a case card that has been changed and then deleted.
/// </summary>
public class TemporalCaseCard
{
    public TemporalCaseCard()
    {
    }

    /// <summary>
    /// Holds card data valid between PeriodStart and PeriodEnd. UserTransaction records which user
    /// made the change and when.
    /// </summary>
    public CaseCardDescriptor CaseCardDescriptor { get; set; }

    /// <summary>
    /// Start of the period during which the case card information.
    /// </summary>
    public DateTime PeriodStart { get; set; }

    /// <summary>
    /// End of the period during which the case card information.
    /// </summary>
    public DateTime PeriodEnd { get; set; }

    public UserTransaction UserTransaction { get; set; }

    public TimelineEntryType TimelineEntryType { get; set; }

    public string Description { get; set; }
}
