/*
 * Describes a loss event with its type, date and claims deadline, plus an optional list of
 * affected zip codes that must match four-digit codes or ranges separated by commas.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class LossEvent
{
    public Guid LossEventId { get; set; }
    public string Title { get; set; } = null!;
    public LossEventType LossEventType { get; set; }
    public DateTime EventDate { get; set; }
    public DateTimeOffset ClaimsFilingDeadline { get; set; }
    [RegularExpression(@"^(\d{4}|\d{4}-\d{4})(,\s*(\d{4}|\d{4}-\d{4}))*$")]
    /// <summary>
    /// A string of comma-separated zip-codes or zip-code ranges.
    /// <example>2630, 2640-2655, 2662</example> 
    /// </summary>
    public string? AffectedZipCodes { get; set; }

    /// <summary>
    /// A null list means no restriction, so every zip code counts as affected. Otherwise the check
    /// is delegated to DanishZipCodes.
    /// </summary>
    public bool IsZipCodeWithinAffectedZipCodes(string zipCode)
    {
        return AffectedZipCodes == null || DanishZipCodes.IsZipWithinZipCodeList(zipCode, AffectedZipCodes);
    }
}
