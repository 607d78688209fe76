/*
 * Card for a representative invited by email. The address must be present, at most 254 characters
 * and well formed. The user id and invitation status are not validated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class RepresentativeCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "E-mail skal angives.")]
    [StringLength(254, ErrorMessage = "E-mailadressen må højst være 254 tegn.")]
    [EmailAddress(ErrorMessage = "Den indtastede e-mailadresse er ikke valid.")]
    public string? Email { get; set; }

    public Guid? UserId { get; set; }
    public EmailInvitationStatusType? EmailInvitationStatus { get; set; }
}
