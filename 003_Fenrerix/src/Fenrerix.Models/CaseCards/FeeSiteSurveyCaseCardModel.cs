/*
 * Holds a site survey fee claim with a required amount and an optional comment of up to 256
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeSiteSurveyCaseCardModel : CaseCardModel
{
    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    /// <summary>
    /// The amount is nullable so that Required can reject a missing entry. A zero amount still
    /// passes.
    /// </summary>
    [Required(ErrorMessage = "Beløb skal angives.")]
    public decimal? Amount { get; set; }
}
