/*
 * Company subtype with optional contact details, each bounded in length and checked for format by
 * data annotations, including a four-digit postal code, plus an active flag that starts as true.
 */
namespace Fenrerix.Domain;

public class InsuranceCompany: Company
{
    [StringLength(50)]
    public string? Address { get; set; }
    [StringLength(25)]
    public string? City { get; set; }
    [StringLength(4)]
    [RegularExpression(@"\d{4}")]
    public string? PostalCode { get; set; }
    [StringLength(15)]
    [Phone]
    public string? PhoneNumber { get; set; } = null!;
    [EmailAddress]
    public string? EmailAddress { get; set; } = null!;
    [Url]
    public string? Website { get; set; }
    public bool IsActive { get; set; } = true;
}
