/*
 * Holds the address of a damage location along with its municipality. Attributes require the
 * address, city, postal code and country, and they limit their length or format. Validate adds the
 * rule for the municipality name and code, and it treats a fixed sentinel name as an accepted
 * answer that needs no code.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class DamageLocationCaseCardModel : CaseCardModel, IValidatableObject
{
    /// <summary>
    /// When this exact text is the municipality name, Validate accepts the card without a
    /// municipality code.
    /// </summary>
    public const string MUNICIPALITY_UNAVAILABLE_VALUE = "Kommune ikke tilgængelig";

    public Guid? AccessAddressId { get; set; }

    [Required(ErrorMessage = "Adresse skal angives.")]
    [StringLength(50, ErrorMessage = "Adressen må højst være 50 tegn lang.")]
    public string? Address { get; set; }

    [Required(ErrorMessage = "By skal angives.")]
    [StringLength(25, ErrorMessage = "Bynavnet må højst være 25 tegn langt.")]
    public string? City { get; set; }

    [Required(ErrorMessage = "Postnummer skal angives.")]
    [RegularExpression(@"\d{4}", ErrorMessage = "Postnummeret skal være 4 cifre uden tegn.")]
    public string? PostalCode { get; set; }

    [StringLength(40, ErrorMessage = "Kommunenavn må højst være 40 tegn langt.")]
    public string? MunicipalityName { get; set; }

    [RegularExpression(@"\d{4}", ErrorMessage = "Kommunekode skal være 4 cifre uden tegn.")]
    public string? MunicipalityCode { get; set; }

    [Required(ErrorMessage = "Land skal angives.")]
    [StringLength(60, ErrorMessage = "Landet må højst være 60 tegn langt.")]
    public string? Country { get; set; }

    /// <summary>
    /// Reads both values by reflection on the context's object and yields each error separately,
    /// followed by the null success marker.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext? validationContext)
    {
        string? municipalityName = (string?)validationContext?.ObjectType?.GetProperty("MunicipalityName")?.GetValue(validationContext.ObjectInstance);
        string? municipalityCode = (string?)validationContext?.ObjectType?.GetProperty("MunicipalityCode")?.GetValue(validationContext.ObjectInstance);

        // A blank name yields an error but does not stop, so the code is still checked and a blank
        // code adds a second error.
        if (municipalityName.IsNullOrWhiteSpace())
        {
            yield return new ValidationResult("Kommune skal angives", new List<string> { "MunicipalityName" });
        }
        else if (municipalityName!.Equals(MUNICIPALITY_UNAVAILABLE_VALUE))
        {
            yield return ValidationResult.Success!;
            yield break;
        }

        // Reached when the name is blank or is a real municipality. In both cases a code is then
        // required.
        if (municipalityCode.IsNullOrWhiteSpace())
        {
            yield return new ValidationResult("Kommune skal angives", new List<string> { "MunicipalityCode" });
        }

        yield return ValidationResult.Success!;
    }
}
