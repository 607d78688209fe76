/*
 * Holds a local assessor's fee claim for a damage assessment. The assessor, the assessment, the
 * hours spent and the assessment date are required, while kilometres, expenses and a comment of up
 * to 256 characters are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeLocalAssessorCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Taksator skal vælges")]
    public Guid? LocalAssessorUserId { get; set; }

    [Required(ErrorMessage = "Skadesopgørelse skal vælges")]
    public Guid? DamageAssessmentCaseCardId { get; set; }

    /// <summary>
    /// The type is nullable so that Required can detect a missing entry. A non-nullable decimal
    /// would always hold a value.
    /// </summary>
    [Required(ErrorMessage = "Antal timer taksator har brugt skal angives")]
    public decimal? HoursSpent { get; set; }

    public decimal? KilometersDriven { get; set; }

    public decimal? Expenses { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    [Required(ErrorMessage = "Dato for taksation skal angives")]
    public DateTimeOffset? AssessmentDate { get; set; }
}
