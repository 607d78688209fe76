/*
 * Join record tying an invitation and its insurance company id to a role name.
 */
namespace Fenrerix.Domain;

public class InvitationRole
{
    public Guid InvitationId { get; set; }
    public Guid InsuranceCompanyId { get; set; }
    [StringLength(30)]
    public string RoleName { get; set; } = null!;
}
