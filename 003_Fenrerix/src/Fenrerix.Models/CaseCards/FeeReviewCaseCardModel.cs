/*
 * Holds a review fee claim. It links to a required review card and has an optional comment of up
 * to 256 characters and a start time.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeReviewCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Tilsyn skal vælges")]
    public Guid? ReviewCaseCardId { get; set; }
    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }
    public DateTimeOffset? ReviewStart { get; set; }
}
