/*
 * Holds an approval of an injured-party assessment hearing. It needs the hearing card's id and a
 * yes/no status, and it allows a title and a comment of at most 250 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class InjuredPartyAssessmentHearingApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsApproved { get; set; }

    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }

    [Required(ErrorMessage = "Partshøring skal vælges.")]
    public Guid? InjuredPartyAssessmentHearingCaseCardId { get; set; }

    public string? Title { get; set; }
}
