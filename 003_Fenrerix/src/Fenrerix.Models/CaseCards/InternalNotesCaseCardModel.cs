/*
 * Holds internal notes as a single comment of up to 4000 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class InternalNotesCaseCardModel : CaseCardModel
{
    [StringLength(4000, ErrorMessage = "Noten må højst være 4000 tegn.")]
    public string? Comment { get; set; }
}
