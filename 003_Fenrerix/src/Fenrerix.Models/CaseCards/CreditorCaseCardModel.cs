/*
 * Holds the form data for a creditor case card and checks it in two stages. Attributes check each
 * field alone: length limits, a required name, and digit patterns for Cpr, Cvr and PostalCode.
 * Validate then adds rules that span several fields, and it runs them only when IsForeign is
 * false. A domestic creditor must give exactly one of Cpr or Cvr and a full address, while a
 * foreign one is checked by the attributes alone.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class CreditorCaseCardModel : CaseCardModel, IValidatableObject
{
    [Required(ErrorMessage = "Navn skal angives.")]
    [StringLength(256, ErrorMessage = "Navnet må højst være 256 tegn langt.")]
    public string? Name { get; set; }

    /// <summary>
    /// RegularExpressionAttribute accepts a value only when the match covers the whole string, and
    /// it lets null or empty pass, so "1234567890" is accepted and "123456-7890" is rejected.
    /// </summary>
    [RegularExpression(@"\d{10}", ErrorMessage = "CPR-nummer skal være 10 cifre uden tegn.")]
    public string? Cpr { get; set; }

    [RegularExpression(@"\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string? Cvr { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    [StringLength(50, ErrorMessage = "Adressen må højst være 50 tegn lang.")]
    public string? Address { get; set; }

    [StringLength(25, ErrorMessage = "Bynavnet må højst være 25 tegn langt.")]
    public string? City { get; set; }

    [RegularExpression(@"\d{4}", ErrorMessage = "Postnummeret skal være 4 cifre uden tegn.")]
    public string? PostalCode { get; set; }

    [StringLength(60, ErrorMessage = "Landet må højst være 60 tegn langt.")]
    public string? Country { get; set; }

    /// <summary>
    /// False marks a domestic creditor and switches on the address and Cpr/Cvr rules in Validate.
    /// </summary>
    [Required] public bool IsForeign { get; set; }

    public UserTransactionInfo? CreatedTransaction { get; set; }

    public UserTransactionInfo? ApprovedTransaction { get; set; }

    public bool IsApproved { get; set; }

    public bool IsDeactivated { get; set; }

    /// <summary>
    /// Reads every value by reflection on the context's object type and instance rather than from
    /// this, so it checks whichever object the context describes. Each failure is yielded as its
    /// own result, tied to the member names it concerns.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext? validationContext)
    {
        // When IsForeign is true the whole block is skipped and only the success marker is
        // yielded, even if Cpr, Cvr and the address are all empty.
        if (!(bool)validationContext?.ObjectType?.GetProperty("IsForeign")?.GetValue(validationContext.ObjectInstance)!)
        {
            string? cpr = (string?)validationContext?.ObjectType?.GetProperty("Cpr")?.GetValue(validationContext.ObjectInstance);
            string? cvr = (string?)validationContext?.ObjectType?.GetProperty("Cvr")?.GetValue(validationContext.ObjectInstance);
            string? address = (string?)validationContext?.ObjectType?.GetProperty("Address")?.GetValue(validationContext.ObjectInstance);
            string? postalCode = (string?)validationContext?.ObjectType?.GetProperty("PostalCode")?.GetValue(validationContext.ObjectInstance);
            string? city = (string?)validationContext?.ObjectType?.GetProperty("City")?.GetValue(validationContext.ObjectInstance);
            string? country = (string?)validationContext?.ObjectType?.GetProperty("Country")?.GetValue(validationContext.ObjectInstance);
            // An empty string counts as missing just as null does. The error lists both Cpr and
            // Cvr, so it is shown against both fields.
            if (string.IsNullOrEmpty(cpr) && string.IsNullOrEmpty(cvr))
            {
                yield return new ValidationResult("CPR-nummer eller CVR-nummer skal angives.", new List<string> { "Cpr", "Cvr" });
            }

            // For example, Cpr "1234567890" together with Cvr "12345678" reaches this branch,
            // because a domestic creditor may carry only one identifier.
            if (!string.IsNullOrEmpty(cpr) && !string.IsNullOrEmpty(cvr))
            {
                yield return new ValidationResult("Der må ikke angives både CPR- og CVR-nummer.", new List<string> { "Cpr", "Cvr" });
            }

            if (string.IsNullOrEmpty(address))
            {
                yield return new ValidationResult("Addresse skal angives.", new List<string> { "Address" });
            }

            if (string.IsNullOrEmpty(postalCode))
            {
                yield return new ValidationResult("Postnummer skal angives.", new List<string> { "PostalCode" });
            }

            if (string.IsNullOrEmpty(city))
            {
                yield return new ValidationResult("By skal angives.", new List<string> { "City" });
            }

            if (string.IsNullOrEmpty(country))
            {
                yield return new ValidationResult("Land skal angives.", new List<string> { "Country" });
            }
        }

        // This line is reached on every path, including after errors. ValidationResult.Success is
        // null, the framework's marker for a passed check.
        yield return ValidationResult.Success!;
    }
}
