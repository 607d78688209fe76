/*
 * Holds an injured party's identity and contact details. Attributes require a name, a full
 * address, a phone number and an email, each with a length or format check, and they limit Cpr and
 * Cvr to digit patterns. Unlike the creditor card, Validate always requires exactly one of Cpr or
 * Cvr, because there is no foreign flag that skips it.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class InjuredPartyCaseCardModel : CaseCardModel, IValidatableObject
{
    [Required(ErrorMessage = "Navn skal angives.")]
    [StringLength(256, ErrorMessage = "Navnet må højst være 256 tegn langt.")]
    public string? Name { get; set; }

    [Required(ErrorMessage = "Adresse skal angives.")]
    [StringLength(50, ErrorMessage = "Adressen må højst være 50 tegn lang.")]
    public string? Address { get; set; }

    [Required(ErrorMessage = "By skal angives.")]
    [StringLength(25, ErrorMessage = "Bynavnet må højst være 25 tegn langt.")]
    public string? City { get; set; }

    [Required(ErrorMessage = "Postnummer skal angives.")]
    [RegularExpression(@"\d{4}", ErrorMessage = "Postnummeret skal være 4 cifre uden tegn.")]
    public string? PostalCode { get; set; }

    [Required(ErrorMessage = "Land skal angives.")]
    [StringLength(60, ErrorMessage = "Landet må højst være 60 tegn langt.")]
    public string? Country { get; set; }

    [Required(ErrorMessage = "Telefonnummer skal angives.")]
    [StringLength(15, ErrorMessage = "Telefonnummeret må højst være 15 tegn langt.")]
    [Phone(ErrorMessage = "Det indtastede telefonnummer er ikke validt.")]
    public string? PhoneNumber { get; set; }

    [Required(ErrorMessage = "E-mail skal angives.")]
    [StringLength(254, ErrorMessage = "E-mailadressen må højst være 254 tegn lang.")]
    [EmailAddress(ErrorMessage = "Den indtastede e-mailadresse er ikke valid.")]
    public string? Email { get; set; }

    /// <summary>
    /// The whole string must match, so only exactly ten digits pass. Null or empty also passes
    /// here, and Validate then decides whether one identifier is missing.
    /// </summary>
    [RegularExpression(@"\d{10}", ErrorMessage = "CPR-nummer skal være 10 cifre uden tegn.")]
    public string? Cpr { get; set; }

    [RegularExpression(@"\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string? Cvr { get; set; }

    public Guid? EmployeeUserId { get; set; }

    /// <summary>
    /// Reads Cpr and Cvr by reflection on the context's object and yields at most one error, since
    /// the two conditions cannot both be true.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext? validationContext)
    {
        string? cpr = (string?)validationContext?.ObjectType?.GetProperty("Cpr")?.GetValue(validationContext.ObjectInstance);
        string? cvr = (string?)validationContext?.ObjectType?.GetProperty("Cvr")?.GetValue(validationContext.ObjectInstance);

        // Null and empty both count as missing. The error names both fields so that it is shown
        // against each of them.
        if (string.IsNullOrEmpty(cpr) && string.IsNullOrEmpty(cvr))
        {
            yield return new ValidationResult("CPR-nummer eller CVR-nummer skal angives", new List<string> { "Cpr", "Cvr" });
        }

        // For example, Cpr "1234567890" together with Cvr "12345678" is rejected, because only one
        // identifier may be given.
        if (!string.IsNullOrEmpty(cpr) && !string.IsNullOrEmpty(cvr))
        {
            yield return new ValidationResult("Der må ikke angives både CPR- og CVR-nummer.", new List<string> { "Cpr", "Cvr" });
        }

        // Always yielded last. ValidationResult.Success is null, the framework's marker for a
        // passed check.
        yield return ValidationResult.Success!;
    }
}
