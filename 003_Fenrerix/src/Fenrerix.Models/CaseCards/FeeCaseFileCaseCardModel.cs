/*
 * Holds a fee case file case card, whose only field is a comment of at most 256 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeCaseFileCaseCardModel : CaseCardModel
{
    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }
}
