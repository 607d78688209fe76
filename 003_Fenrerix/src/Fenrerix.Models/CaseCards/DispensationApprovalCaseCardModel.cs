/*
 * Holds an approval decision on a dispensation request. It needs the id of the request card and a
 * yes/no status, and it allows a comment of up to 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class DispensationApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Anmodning skal vælges.")]
    public Guid? RequestCaseCardId { get; set; }

    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsApproved { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }
}
