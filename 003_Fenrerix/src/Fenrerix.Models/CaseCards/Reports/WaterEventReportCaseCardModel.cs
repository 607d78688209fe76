/*
 * Inspection report for water damage, shared as the base of the flood and storm surge reports. It
 * records distance to water, dike position, building facts and defects, the water level, the
 * sources of water and the injured party's conduct. Validate requires at least one of the six
 * water-source flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards.Reports;

public class WaterEventReportCaseCardModel : EventReportCaseCardModel, IValidatableObject
{
    [Required(ErrorMessage = "Besigtigelsestidspunkt skal angives.")]
    public DateTimeOffset? InspectionDate { get; set; }

    /// <summary>
    /// Required as a number; the unit is not fixed here.
    /// </summary>
    [Required(ErrorMessage = "Afstand skal angives.")]
    public int? DistanceToWater { get; set; }

    /// <summary>
    /// Nullable yes/no answers make Required reject an unanswered question while still accepting
    /// false.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? OutsideDike { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? ChattelCommercialAboveTerrain { get; set; }

    #region Bygning og Bygningsindhold
    /// <summary>
    /// Checked as text against four digits starting with 1 or 2, so values run from 1000 to 2999.
    /// </summary>
    [Required(ErrorMessage = "Opførelsesår skal angives.")]
    [RegularExpression("^[12][0-9]{3}$", ErrorMessage = "Årstallet skal være 4 cifre mellem 1000 og 2999.")]
    public int? ConstructionYear { get; set; }

    [Required(ErrorMessage = "Stueetagens areal skal angives.")]
    public string? GroundFloorArea { get; set; }

    [Required(ErrorMessage = "Antal etager skal angives.")]
    public int? NumberOfFloors { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? HasBasement { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IsLegallyBuilt { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? RestrictionsAndPlansCompliedWith { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IllegalConditionsContributedToDamage { get; set; }
    /// <summary>
    /// Defect checkboxes default to false and are not required.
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
    /// Source-of-water flags checked together by Validate.
    /// </summary>
    public bool SewageBackup { get; set; }
    public bool RisingGroundwater { get; set; }
    public bool FjordOrSea { get; set; }
    public bool LakeOrStream { get; set; }
    public bool Rainwater { get; set; }
    public bool OtherReason { get; set; }

    /// <summary>
    /// Water level is required regardless of which causes are selected.
    /// </summary>
    [Required(ErrorMessage = "Vandstand skal angives.")]
    public int? WaterLevel { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyNeglectedPreventionMeasuresBeforeEvent { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyPlacedChattelRiskily { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyNeglectedPreventionMeasuresDuringEvent { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? InjuredPartyKnowinglyIncreasedRiskOfDamage { get; set; }

    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? EventExplanatoryComments { get; set; }
    #endregion

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Properties are looked up on the runtime type, so for flood or storm surge instances the
        // inherited flags are still found. The string names must match the property names.
        var sewageBackup = (bool)validationContext.ObjectType.GetProperty("SewageBackup").GetValue(validationContext.ObjectInstance);
        var risingGroundWater = (bool)validationContext.ObjectType.GetProperty("RisingGroundwater").GetValue(validationContext.ObjectInstance);
        var fjordOrSea = (bool)validationContext.ObjectType.GetProperty("FjordOrSea").GetValue(validationContext.ObjectInstance);
        var lakeOrStream = (bool)validationContext.ObjectType.GetProperty("LakeOrStream").GetValue(validationContext.ObjectInstance);
        var rainWater = (bool)validationContext.ObjectType.GetProperty("Rainwater").GetValue(validationContext.ObjectInstance);
        var otherCause = (bool)validationContext.ObjectType.GetProperty("OtherReason").GetValue(validationContext.ObjectInstance);

        // One true flag is enough. If none is set, a single error is attached to all six flag
        // fields.
        if (sewageBackup || risingGroundWater || fjordOrSea || lakeOrStream || rainWater || otherCause)
            yield return ValidationResult.Success!;
        else
            yield return new ValidationResult("Vælg mindst én årsag til skaden",
                new List<string> { nameof(SewageBackup), nameof(RisingGroundwater), nameof(FjordOrSea), nameof(LakeOrStream),
                                   nameof(Rainwater), nameof(OtherReason)});
    }
}
