/*
 * Inspection report for a damage event linked to drought. It records when the inspection took
 * place, building facts, building defects, the causes and the injured party's conduct. Data
 * annotations check each field on its own. Validate adds the rule that at least one cause flag
 * must be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards.Reports;

public class DroughtEventReportCaseCardModel : EventReportCaseCardModel, IValidatableObject
{
    [Required(ErrorMessage = "Besigtigelsestidspunkt skal angives.")]
    public DateTimeOffset? InspectionDate { get; set; }

    #region Bygning og Bygningsindhold
    /// <summary>
    /// RegularExpression checks the number as text: 1987 passes, while 987 and 3001 fail.
    /// </summary>
    [Required(ErrorMessage = "Opførelsesår skal angives.")]
    [RegularExpression("^[12][0-9]{3}$", ErrorMessage = "Årstallet skal være 4 cifre mellem 1000 og 2999.")]
    public int? ConstructionYear { get; set; }

    /// <summary>
    /// Stored as text, so only its presence is checked, not whether it is numeric.
    /// </summary>
    [Required(ErrorMessage = "Stueetagens areal skal angives.")]
    public string? GroundFloorArea { get; set; }

    [Required(ErrorMessage = "Antal etager skal angives.")]
    public int? NumberOfFloors { get; set; }

    /// <summary>
    /// Yes/no answers are nullable so that an unanswered question is null and fails Required, while
    /// an explicit false still passes.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? HasBasement { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IsLegallyBuilt { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? RestrictionsAndPlansCompliedWith { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IllegalConditionsContributedToDamage { get; set; }
    /// <summary>
    /// Defect checkboxes are plain bools that default to false and have no requirement.
    /// </summary>
    public bool FaultyConstruction { get; set; }
    public bool UnsuitedMaterials { get; set; }
    public bool BadMaintenance { get; set; }
    public bool LackingSupervision { get; set; }

    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? BuildingExplanatoryComments { get; set; }
    #endregion

    #region Begivenheden
    /// <summary>
    /// Cause flags; Validate requires at least one of the three to be true.
    /// </summary>
    public bool Drought { get; set; }
    public bool ConstructionVibrations { get; set; }
    public bool OtherCauses { get; set; }

    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? OtherCausesComment { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyNeglectedPreventionMeasuresBeforeEvent { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyNeglectedPreventionMeasuresDuringEvent { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyKnowinglyIncreasedRiskOfDamage { get; set; }

    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? EventExplanatoryComments { get; set; }
    #endregion

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // The flags are read by reflection using their names as strings, so renaming a property
        // means updating these strings too, or GetProperty finds nothing and the call fails.
        var drought = (bool)validationContext.ObjectType.GetProperty("Drought").GetValue(validationContext.ObjectInstance);
        var constructionVibrations = (bool)validationContext.ObjectType.GetProperty("ConstructionVibrations").GetValue(validationContext.ObjectInstance);
        var otherCauses = (bool)validationContext.ObjectType.GetProperty("OtherCauses").GetValue(validationContext.ObjectInstance);

        // ValidationResult.Success is null; the ! only silences the nullable warning.
        if (drought || constructionVibrations || otherCauses)
            yield return ValidationResult.Success!;
        else
            yield return new ValidationResult("Vælg mindst én årsag til skaden",
                new List<string> { nameof(Drought), nameof(ConstructionVibrations), nameof(OtherCauses) });
    }
}
