/*
 * Holds a damaged object case card. It has a required title of at most 50 characters, a damage
 * type checked by the RequiredEnum attribute, an optional expected assessment amount and a
 * description of at most 256 characters.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class DamagedObjectCaseCardModel : CaseCardModel
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "Titel skal angives.")]
    [StringLength(50, ErrorMessage = "Titlen må højst være 50 tegn lang.")]
    public string? Title { get; set; }

    [RequiredEnum(ErrorMessage = "Skadetype skal vælges.")]
    public DamageType DamageType { get; set; }

    public decimal? ExpectedDamageAssessment { get; set; }

    [StringLength(256, ErrorMessage = "Beskrivelsen må højst være 256 tegn lang.")]
    public string? Description { get; set; }
}
