/*
 * Invitation for a user to join a company. Email, CVR number, company and at least one role are
 * required, while the user, company name and status are plain data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Models;

public class InvitationModel
{
    public Guid InvitationId { get; set; }
    [Required(ErrorMessage = "E-mail skal angives.")]
    [StringLength(254, ErrorMessage = "E-mailadressen må højst være 254 tegn.")]
    [EmailAddress(ErrorMessage = "Den indtastede e-mailadresse er ikke valid.")]
    public string? Email { get; set; }

    [Required(ErrorMessage = "CVR-nummer skal angives.")]
    [RegularExpression("\\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string? Cvr { get; set; }

    /// <summary>
    /// Nullable so Required can reject a company that was never selected.
    /// </summary>
    [Required(ErrorMessage = "Selskab skal vælges.")]
    public Guid? CompanyId { get; set; }
    public string? CompanyName { get; set; }
    public Guid? UserId { get; set; }
    public UserModel? User { get; set; }
    public EmailInvitationStatusType EmailInvitationStatus { get; set; }
    /// <summary>
    /// Fails for a null or empty list through RequiredListNotEmptyAttribute.
    /// </summary>
    [RequiredListNotEmpty(ErrorMessage = "Mindst én rolle skal vælges.")]
    public List<RoleModel> Roles { get; set; }
}
