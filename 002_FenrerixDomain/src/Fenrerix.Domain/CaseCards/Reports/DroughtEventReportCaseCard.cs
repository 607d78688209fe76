using Fenrerix.Domain.Core;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain.CaseCards.Reports;

/// <summary>
/// Drought event report.
/// </summary>
[CaseCardType(CaseCardType.DroughtEventReport)]
public class DroughtEventReportCaseCard : CaseCard
{
    /// <summary>
    /// Timestamp indicating when the inspection of the accident took place.
    /// </summary>
    public DateTimeOffset InspectionDate { get; set; }

    /// <summary>
    /// The year the damaged building was built.
    /// </summary>
    [RegularExpression("^[12][0-9]{3}$")]
    public int ConstructionYear { get; set; }

    /// <summary>
    /// Area of the building's ground floor in m2.
    /// </summary>
    public string? GroundFloorArea { get; set; }

    /// <summary>
    /// Number of stories.
    /// </summary>
    public int NumberOfFloors { get; set; }

    /// <summary>
    /// Indicate whether the building has a cellar.
    /// </summary>
    public bool HasBasement { get; set; }

    /// <summary>
    /// Indicate whether the building or structure has been constructed lawfully.
    /// </summary>
    public bool IsLegallyBuilt { get; set; }

    /// <summary>
    /// Indicate whether plans in the building permit were followed.
    /// </summary>
    public bool RestrictionsAndPlansCompliedWith { get; set; }

    /// <summary>
    /// Indicate whether illegal constructions contributed to or caused damage.
    /// </summary>
    public bool IllegalConditionsContributedToDamage { get; set; }

    /// <summary>
    /// Indicate whether incorrect workmanship contributed to or caused damage.
    /// </summary>
    public bool FaultyConstruction { get; set; }

    /// <summary>
    /// Indicate whether the materials used are normally allowed.
    /// </summary>
    public bool UnsuitedMaterials { get; set; }

    /// <summary>
    /// Indicate whether lack of maintenance of the building contributed to or caused damage.
    /// </summary>
    public bool BadMaintenance { get; set; }

    /// <summary>
    /// Indicate whether inadequate supervision contributed to or caused damage.
    /// </summary>
    public bool LackingSupervision { get; set; }

    /// <summary>
    /// Optional comments about building or structure.
    /// </summary>
    [StringLength(4000)]
    public string? BuildingExplanatoryComments { get; set; }

    /// <summary>
    /// Indicate whether drought contributed to the damage.
    /// </summary>
    public bool Drought { get; set; }

    /// <summary>
    /// Indicate whether construction work contributed to the damage.
    /// </summary>
    public bool ConstructionVibrations { get; set; }

    /// <summary>
    /// Indicate whether another cause contributed to the damage.
    /// </summary>
    public bool OtherCauses { get; set; }

    /// <summary>
    /// Optional comment regarding other causes.
    /// </summary>
    [StringLength(4000)]
    public string? OtherCausesComment { get; set; }

    /// <summary>
    /// Indicate whether the owner has neglected the prevention measures before the event, which could have reduced the magnitude of the damage.
    /// </summary>
    public bool InjuredPartyNeglectedPreventionMeasuresBeforeEvent { get; set; }

    /// <summary>
    /// Indicate whether the owner has neglected prevention measures during the event, which could have reduced the magnitude of the damage.
    /// </summary>
    public bool InjuredPartyNeglectedPreventionMeasuresDuringEvent { get; set; }

    /// <summary>
    /// Indicate whether the owner has knowingly acted in a manner that has increased the likelihood and/or extent of damage.
    /// </summary>
    public bool InjuredPartyKnowinglyIncreasedRiskOfDamage { get; set; }

    /// <summary>
    /// Optional event description.
    /// </summary>
    [StringLength(4000)]
    public string? EventExplanatoryComments { get; set; }

    /// <inheritdoc />
    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    /// <summary>
    /// Authorization check for reading drought event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to read this case card, otherwise false.</returns>
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        => CaseFileRole.All.HasFlag(caseFileRole);

    /// <summary>
    /// Authorization check for modifying drought event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to modify this case card, otherwise false.</returns>
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Authorization check for deleting drought event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to delete this case card, otherwise false.</returns>
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Attachments are allowed on drought reports. Only LocalAssessor may modify or delete, and any
    /// role whose bits lie within CaseFileRole.All may read. ConstructionYear's pattern is matched
    /// against the number's text, so 1000 to 2999 pass and the default 0 fails. The cause and
    /// neglect flags are plain bools that default to false when not given.
    /// </summary>
    public override bool AllowAttachments() => true;
}
