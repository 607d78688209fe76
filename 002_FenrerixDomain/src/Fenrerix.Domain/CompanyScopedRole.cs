/*
 * Join record linking a company, by its id, to a role by role name.
 */
namespace Fenrerix.Domain;

public class CompanyScopedRole
{
    public Guid CompanyId { get; set; }
    public Company Company { get; set; } = null!;
    public string RoleName { get; set; } = null!;
    public Role Role { get; set; } = null!;
}
