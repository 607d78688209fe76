/*
 * Approval card model where IsApproved and DamageAssessmentCaseCardId are nullable, so Required
 * can tell an unanswered choice apart from false or an empty Guid.
 */
using Fenrerix.Domain.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class CaseWorkerAssessmentApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage ="Status skal angives.")]
    public bool? IsApproved { get; set; }
    [Required(ErrorMessage = "Kommentar skal angives.")]
    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }
    [Required(ErrorMessage = "Skadesopgørelse skal vælges.")]
    public Guid? DamageAssessmentCaseCardId { get; set; }

    /// <summary>
    /// Title has no validation and may stay null.
    /// </summary>
    public string? Title { get; set; }
}
