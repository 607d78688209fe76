/*
 * Insurance company form model. Only the CVR number and name are required; the other contact
 * fields are optional but checked when present. A copy constructor duplicates an existing
 * instance.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class InsuranceCompanyModel
{
    public Guid InsuranceCompanyId { get; set; }

    /// <summary>
    /// RegularExpression must match the whole value, so exactly eight digits pass: 12345678 passes
    /// but 1234-5678 does not.
    /// </summary>
    [Required(ErrorMessage = "Forsikringsselskabet skal have et CVR-nummer.")]
    [RegularExpression("\\d{8}", ErrorMessage = "Det indtastede CVR-nummer er ikke validt.")]
    public string? CvrNumber { get; set; }

    [Required(ErrorMessage ="Forsikringsselskabet skal have et navn.")]
    [StringLength(50, ErrorMessage ="Det indtastede navn er mere end 50 tegn langt.")]
    public string? Name { get; set; }

    [StringLength(50, ErrorMessage = "Den indtastede adresse er mere end 50 tegn lang.")]
    public string? Address { get; set; }

    [StringLength(25, ErrorMessage = "Det indtastede bynavn er mere end 25 tegn langt.")]
    public string? City { get; set; }

    /// <summary>
    /// Null or empty passes RegularExpression; any other value must be exactly four digits.
    /// </summary>
    [RegularExpression("\\d{4}", ErrorMessage = "Det indtastede postnummer er ikke validt.")]
    public string? PostalCode { get; set; }

    [StringLength(15, ErrorMessage ="Det indtastede telefonnummer er for langt.")]
    [Phone(ErrorMessage = "Det indtastede telefonnummer er ikke validt.")]
    public string? PhoneNumber { get; set; }

    [EmailAddress(ErrorMessage = "Den indtastede e-mailadresse er ikke valid.")]
    public string? EmailAddress { get; set; }

    [Url(ErrorMessage = "Den indtastede hjemmeside skal være på formen https://...")]
    public string? Website { get; set; }

    [Required]
    public bool IsActive { get; set; } = true;

    public InsuranceCompanyModel() { }

    /// <summary>
    /// Copies all ten properties from other. Other must not be null, since its properties are read
    /// directly.
    /// </summary>
    public InsuranceCompanyModel(InsuranceCompanyModel other)
    {
        this.InsuranceCompanyId = other.InsuranceCompanyId;
        this.Name = other.Name;
        this.CvrNumber = other.CvrNumber;
        this.Address = other.Address;
        this.City = other.City;
        this.PostalCode = other.PostalCode;
        this.PhoneNumber = other.PhoneNumber;
        this.IsActive = other.IsActive;
        this.EmailAddress = other.EmailAddress;
        this.Website = other.Website;
    }
}
