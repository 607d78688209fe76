using Fenrerix.Domain.Core;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain.CaseCards.Reports;

/// <summary>
/// Storm surge event report.
/// </summary>
[CaseCardType(CaseCardType.StormSurgeEventReport)]
public class StormSurgeEventReportCaseCard : CaseCard
{
    /// <summary>
    /// Timestamp indicating when the inspection of the accident took place.
    /// </summary>
    public DateTimeOffset InspectionDate { get; set; }

    /// <summary>
    /// Distance from claimed building or structure to the body of water.
    /// </summary>
    public int DistanceToWater { get; set; }

    /// <summary>
    /// Indicate whether the building or structure is situated outside the protective dike.
    /// </summary>
    public bool OutsideDike { get; set; }

    /// <summary>
    /// Indicate whether chattels or commercial goods are located at a level above the terrain.
    /// </summary>
    public bool ChattelCommercialAboveTerrain { get; set; }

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
    /// Indicate whether overflow sewers and overflow systems contributed to or caused damage.
    /// </summary>
    public bool SewageBackup { get; set; }

    /// <summary>
    /// Indicate whether rising ground water contributed to or caused damage.
    /// </summary>
    public bool RisingGroundwater { get; set; }

    /// <summary>
    /// Indicate whether overflowing fjord or sea water contributed to or caused damage.
    /// </summary>
    public bool FjordOrSea { get; set; }

    /// <summary>
    /// Indicate whether overflowing lake water or streams contributed to or caused damage.
    /// </summary>
    public bool LakeOrStream { get; set; }

    /// <summary>
    /// Indicate whether rainwater contributed to or caused damage.
    /// </summary>
    public bool Rainwater { get; set; }

    /// <summary>
    /// Indicate whether another cause contributed to or caused damage.
    /// </summary>
    public bool OtherReason { get; set; }

    /// <summary>
    /// Optional water level in building or outdoor area.
    /// </summary>
    public int WaterLevel { get; set; }

    /// <summary>
    /// Indicate whether the owner has neglected the prevention measures before the event.
    /// </summary>
    public bool InjuredPartyNeglectedPreventionMeasuresBeforeEvent { get; set; }

    /// <summary>
    /// Indicate whether the owner has placed chattels or commercial goods in an inappropriate place.
    /// </summary>
    public bool InjuredPartyPlacedChattelRiskily { get; set; }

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
    /// Authorization check for reading storm surge event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to read this case card, otherwise false.</returns>
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        => CaseFileRole.All.HasFlag(caseFileRole);

    /// <summary>
    /// Authorization check for modifying storm surge event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to modify this case card, otherwise false.</returns>
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Authorization check for deleting storm surge event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to delete this case card, otherwise false.</returns>
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Storm surge reports accept attachments. Only LocalAssessor may change or delete them, and
    /// any role within CaseFileRole.All may read. ConstructionYear must read as four digits
    /// starting with 1 or 2, so a year like 2024 passes and the default 0 does not. WaterLevel and
    /// DistanceToWater read 0 when never set.
    /// </summary>
    public override bool AllowAttachments() => true;
}
