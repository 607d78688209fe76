/*
 * Abstract base for a company record, with an identifier, an eight-digit CVR number checked by
 * data annotations, a required name of up to fifty characters, a company type, and collections of
 * user roles and company-scoped roles.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public abstract class Company
{
    public Guid CompanyId { get; set; }

    [StringLength(8)]
    [RegularExpression(@"\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string CvrNumber { get; set; } = null!;

    [StringLength(50)]
    [Required]
    public string Name { get; set; } = null!;

    public CompanyType CompanyType { get; set; }
    

    public List<UserCompanyRole> UserCompanyRoles { get; set; } = [];
    public ICollection<CompanyScopedRole> CompanyScopedRoles { get; set; } = [];
}
