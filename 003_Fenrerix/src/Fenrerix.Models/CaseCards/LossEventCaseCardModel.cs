/*
 * Describes the event behind a loss in one of two ways: by pointing at a declared event through
 * its id, or by giving type, date and description directly. The IsDeclared flag picks which set
 * Validate requires, and the other set is ignored. LossEventInfo carries summary data about a
 * declared event, including its filing deadline and affected zip codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class LossEventCaseCardModel : CaseCardModel, IValidatableObject
{
    public bool IsDeclared { get; set; }
    public Guid? LossEventId { get; set; }
    public LossEventType? LossEventType { get; set; }
    public DateTime? LossEventDate { get; set; }

    [StringLength(512, ErrorMessage = "Beskrivelsen må højst være 512 tegn lang.")]
    public string? LossEventDescription { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // For a declared event, only the selected event id is required.
        if (IsDeclared)
        {
            if (LossEventId == null)
                yield return new ValidationResult("Hændelse skal vælges", new[] { nameof(LossEventId) });
        }
        else
        {
            // Validation has a side effect here: for an undeclared event it clears any event id,
            // so only the manually entered fields describe it.
            LossEventId = null;

            if (LossEventType == null)
                yield return new ValidationResult("Hændelsestypen skal angives", new[] { nameof(LossEventType) });

            if (LossEventDate == null)
                yield return new ValidationResult("Datoen for hændelsen skal angives", new[] { nameof(LossEventDate) });
            else if (LossEventDate > DateTime.Today.AddDays(1))
                yield return new ValidationResult("Datoen for hændelsen kan ikke være i fremtiden", new[] { nameof(LossEventDate) });

            // Whitespace-only text is not empty, so it passes this check.
            if (string.IsNullOrEmpty(LossEventDescription))
                yield return new ValidationResult("Hændelsen skal beskrives", new[] { nameof(LossEventDescription) });
        }
    }
}

/// <summary>
/// Read-only summary of a declared event: its title, type, date, filing deadline and affected zip
/// codes as a single string.
/// </summary>
public class LossEventInfo
{
    public string? Title { get; set; }
    public Guid DeclaredLossEventId { get; set; }
    public LossEventType LossEventType { get; set; }
    public DateTime EventDate { get; set; }
    public DateTimeOffset ClaimsFilingDeadline { get; set; }
    public string? AffectedZipCodes { get; set; }
}
