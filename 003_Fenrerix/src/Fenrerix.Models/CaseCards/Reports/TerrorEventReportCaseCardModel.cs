/*
 * Inspection report for a damage event caused by terror. It covers the injured party's VAT and
 * business status, possible soil contamination, operating loss, building facts and defects,
 * property such as vehicles, railway and ship data, and the kind of event. Data annotations check
 * each field on its own. Validate requires at least one of the five event-kind flags to be true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards.Reports;

public class TerrorEventReportCaseCardModel : EventReportCaseCardModel, IValidatableObject
{
    [Required(ErrorMessage = "Besigtigelsestidspunkt skal angives.")]
    public DateTimeOffset? InspectionDate { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IsVatRegistered { get; set; }
    /// <summary>
    /// Optional, limited to 100 characters.
    /// </summary>
    [StringLength(100, ErrorMessage = "Virksomhedsart kan kun være 100 tegn.")]
    public string? CompanyType { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? IsSoilContaminationFromDamagePossible { get; set; }

    /// <summary>
    /// The description is optional even when contamination is marked possible; no rule links the
    /// two fields.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Beskrivelsen kan kun være 1000 tegn.")]
    public string? SoilContaminationDescription { get; set; }

    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool? HasThereBeenAnOperatingLoss { get; set; }

    /// <summary>
    /// Likewise, this description is not required when an operating loss is reported.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Beskrivelsen kan kun være 1000 tegn.")]
    public string? OperatingLossDescription { get; set; }

    #region Bygning og bygningsindhold
    /// <summary>
    /// Checked as text: four digits starting with 1 or 2, so values run from 1000 to 2999.
    /// </summary>
    [Required(ErrorMessage = "Opførelsesår skal angives.")]
    [RegularExpression("^[12][0-9]{3}$", ErrorMessage = "Årstallet skal være 4 cifre mellem 1000 og 2999.")]
    public int? ConstructionYear { get; set; }

    /// <summary>
    /// Unlike the drought and water reports, the area text here is also capped at 100 characters.
    /// </summary>
    [Required(ErrorMessage = "Areal skal angives.")]
    [StringLength(100, ErrorMessage = "Arealet kan kun være 100 tegn.")]
    public string? GroundFloorArea { get; set; }

    [Required(ErrorMessage = "Antal etager skal angives.")]
    public int? NumberOfFloors { get; set; }

    /// <summary>
    /// Nullable yes/no answers make Required reject an unanswered question while still accepting
    /// false.
    /// </summary>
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

    #region Ejendele
    /// <summary>
    /// All property details in this region are optional free text.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Oplysningerne kan max være 1000 tegn.")]
    public string? OwnershipDescription { get; set; }

    [StringLength(1000, ErrorMessage = "Informationen kan max være 1000 tegn.")]
    public string? RelevantVehicleInformation { get; set; }

    [StringLength(1000, ErrorMessage = "Data kan max være 1000 tegn.")]
    public string? RailwayData { get; set; }

    [StringLength(1000, ErrorMessage = "Data kan max være 1000 tegn.")]
    public string? ShipData { get; set; }

    [StringLength(1000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? DamageExplanatoryComments { get; set; }
    #endregion

    #region Begivenheden
    /// <summary>
    /// Event-kind flags checked together by Validate.
    /// </summary>
    public bool Nuclear { get; set; }
    public bool Biological { get; set; }
    public bool Chemical { get; set; }
    public bool Radioactive { get; set; }
    public bool Other { get; set; }

    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? EventExplanatoryComments { get; set; }
    #endregion

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Each flag is read by reflection through its name as a string, so these strings must
        // match the property names.
        var nuclear = (bool)validationContext.ObjectType.GetProperty("Nuclear").GetValue(validationContext.ObjectInstance);
        var biological = (bool)validationContext.ObjectType.GetProperty("Biological").GetValue(validationContext.ObjectInstance);
        var chemical = (bool)validationContext.ObjectType.GetProperty("Chemical").GetValue(validationContext.ObjectInstance);
        var radioactive = (bool)validationContext.ObjectType.GetProperty("Radioactive").GetValue(validationContext.ObjectInstance);
        var other = (bool)validationContext.ObjectType.GetProperty("Other").GetValue(validationContext.ObjectInstance);

        // Any single flag being true is enough; otherwise one error is returned for all five
        // fields.
        if (nuclear || biological || chemical || radioactive || other)
            yield return ValidationResult.Success!;
        else
            yield return new ValidationResult("Vælg mindst én årsag til skaden",
                new List<string> { nameof(Nuclear), nameof(Biological), nameof(Chemical), nameof(Radioactive), nameof(Other) });
    }
}
