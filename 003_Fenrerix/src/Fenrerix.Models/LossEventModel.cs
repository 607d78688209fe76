/*
 * Loss event input. Attributes check the title, type and postal code list, and Validate adds a
 * rule across the two dates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Models;

public class LossEventModel : IValidatableObject
{
    public Guid LossEventId { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessage = "Navn skal angives")]
    public string? Title { get; set; }

    [RequiredEnum(ErrorMessage = "Hændelsestype skal vælges")]
    public LossEventType LossEventType { get; set; }
    public DateTime EventDate { get; set; }
    public DateTimeOffset ClaimsFilingDeadline { get; set; }

    /// <summary>
    /// Accepts comma-separated four-digit codes or four-digit ranges, with spaces allowed after
    /// commas, such as "2730, 4000-4999". Null or empty passes.
    /// </summary>
    [RegularExpression("^(\\d{4}|\\d{4}-\\d{4})(,\\s*(\\d{4}|\\d{4}-\\d{4}))*$", ErrorMessage = "Postnumre skal være en liste adskilt af , (komma). Brug 4 cifre (eksempel: 2730) eller et postnummer-interval som 4 cifre, bindestreg og 4 cifre (eksempel: 4000-4999)")]
    public string? AffectedZipCodes { get; set; }

    /// <summary>
    /// A null list means no restriction, so every postal code counts as affected; otherwise
    /// DanishZipCodes decides.
    /// </summary>
    public bool IsZipCodeWithinAffectedZipCodes(string zipCode)
    {
        if (AffectedZipCodes == null)
        {
            return true;
        }
        else
        {
            return DanishZipCodes.IsZipWithinZipCodeList(zipCode, AffectedZipCodes);
        }
    }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // EventDate is implicitly converted to DateTimeOffset for the comparison. The error is
        // tied to ClaimsFilingDeadline so it shows on that field.
        if (this.ClaimsFilingDeadline < this.EventDate)
        {
            yield return new ValidationResult(
                "Anmeldelsesfrist kan ikke være før hændelse dato",
                new[] { nameof(ClaimsFilingDeadline) });
        }
    }
}
