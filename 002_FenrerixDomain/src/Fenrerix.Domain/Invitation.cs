/*
 * Email invitation to join an insurance company, carrying an expiring token and the roles to
 * grant, with a status computed from the stored value and the current time.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class Invitation
{
    public Guid InvitationId { get; set; }
    [StringLength(254)]
    public string Email { get; set; } = null!;
    [StringLength(8)]
    [RegularExpression(@"\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string Cvr { get; set; } = null!;
    public Guid InsuranceCompanyId { get; set; }
    public Company InsuranceCompany { get; set; } = null!;
    public Guid? UserId { get; set; }
    public User? User { get; set; }
    public string EmailInvitationToken { get; set; } = null!;
    public DateTimeOffset EmailInvitationTokenExpiryTime { get; set; }
    private EmailInvitationStatusType _emailInvitationStatus;
    /// <summary>
    /// Used always takes precedence. Otherwise a token whose expiry lies before now reads as
    /// Expired, so the getter may not return what was last set.
    /// </summary>
    public EmailInvitationStatusType EmailInvitationStatus
    {
        get => _emailInvitationStatus == EmailInvitationStatusType.Used
            ? EmailInvitationStatusType.Used
            : DateTimeOffset.Compare(EmailInvitationTokenExpiryTime, DateTimeOffset.Now) < 0
                ? EmailInvitationStatusType.Expired
                : _emailInvitationStatus;
        set => _emailInvitationStatus = value;
    }

    public List<Role> Roles { get; set; }
}
