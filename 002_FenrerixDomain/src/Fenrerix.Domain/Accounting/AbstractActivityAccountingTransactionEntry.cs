using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

/// <summary>
/// Base for entries tied to a case card, with an optional activity type and description.
/// </summary>
public abstract class AbstractActivityAccountingTransactionEntry : AccountingTransactionEntry
{
    /// <summary>
    /// The activity type of the payment entry.
    /// </summary>
    public ActivityType? ActivityType { get; set; }

    /// <summary>
    /// Reference to the case card associated with the entry.
    /// </summary>
    public Guid CaseCardId { get; set; }

    /// <summary>
    /// Optional description of the entry.
    /// </summary>
    public string? Description { get; set; }
}
