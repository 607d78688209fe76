/*
 * Copies roles, user profiles, companies and invitations into their client models, normalising
 * only a blank email and a missing role list.
 */
using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The shared models of the users, roles, companies and invitations that administrators manage.
/// </summary>
public static partial class Mapping
{
    public static RoleModel ToModel(this Role role) => new() { RoleName = role.RoleName, DisplayName = role.DisplayName };

    /// <summary>
    /// A blank or whitespace email becomes null, so the client never gets an empty address; the
    /// postal address is the one User.GetPostalAddress composes.
    /// </summary>
    public static UserProfileInfo ToProfileInfo(this User user) => new()
    {
        Name = user.Name,
        PhoneNumber = user.PhoneNumber,
        Email = string.IsNullOrWhiteSpace(user.Email) ? null : user.Email,
        DisableEmailNotifications = user.DisableEmailNotifications,
        PostalAddress = user.GetPostalAddress()
    };

    public static CompanyInfo ToCompanyInfo(this Company company) => new() { CompanyId = company.CompanyId, Name = company.Name };

    /// <summary>
    /// A null role list gives an empty list, ordered by InListOrder; company name and nested user
    /// are null when those navigations are absent, and the user goes through the UserModel ToModel.
    /// </summary>
    public static InvitationModel ToModel(this Invitation invitation) => new()
    {
        InvitationId = invitation.InvitationId,
        Email = invitation.Email,
        Cvr = invitation.Cvr,
        CompanyId = invitation.InsuranceCompanyId,
        CompanyName = invitation.InsuranceCompany?.Name,
        UserId = invitation.UserId,
        User = invitation.User?.ToModel(),
        EmailInvitationStatus = invitation.EmailInvitationStatus,
        Roles = (invitation.Roles ?? []).InListOrder().Select(x => x.ToModel()).ToList()
    };
}
