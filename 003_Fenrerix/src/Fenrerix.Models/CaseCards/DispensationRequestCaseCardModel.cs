/*
 * Holds a dispensation request case card. Both a title and a comment are required, and the comment
 * may hold at most 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class DispensationRequestCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Titel skal angives.")]
    public string? Title { get; set; }

    [Required(ErrorMessage = "Kommentar skal angives.")]
    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }
}
