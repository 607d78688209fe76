/*
 * Card naming the insurance company that leads a claim, with filing date, policy or claim number
 * and free notes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class LeadInsuranceCaseCardModel : CaseCardModel
{
    /// <summary>
    /// The date, reference and company are nullable so that an unset value is null and fails
    /// Required.
    /// </summary>
    [Required(ErrorMessage = "Anmeldt dato skal angives")]
    public DateTimeOffset? ClaimsFiledDate { get; set; }

    /// <summary>
    /// References are limited to 30 characters; the notes field allows up to 4000.
    /// </summary>
    [Required(ErrorMessage = "Police-/skadenr. skal angives")]
    [StringLength(30, ErrorMessage = "Police-/skadenr. må max være 30 tegn. Brug evt notefelt til ekstra informationer")]
    public string? InsurancePolicyNumber { get; set; }

    [Required(ErrorMessage = "Forsikringsselskab skal vælges")]
    public Guid? InsuranceCompanyId { get; set; }

    [StringLength(4000, ErrorMessage = "Noter kan max være 4000 tegn.")]
    public string? Notes { get; set; }
}
