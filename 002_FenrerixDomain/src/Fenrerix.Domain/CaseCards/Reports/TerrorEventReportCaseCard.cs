using Fenrerix.Domain.Core;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain.CaseCards.Reports;

/// <summary>
/// Terror event report.
/// </summary>
[CaseCardType(CaseCardType.TerrorEventReport)]
public class TerrorEventReportCaseCard : CaseCard
{
    /// <summary>
    /// Timestamp indicating when the inspection of the accident took place.
    /// </summary>
    [Required(ErrorMessage = "Besigtigelsestidspunkt skal angives.")]
    public DateTimeOffset? InspectionDate { get; set; }

    /// <summary>
    /// Indicate whether the owner has registered for VAT
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool IsVatRegistered { get; set; }

    /// <summary>
    /// Describe the type of company. Is only filled, if the owner has registered for VAT
    /// </summary>
    [StringLength(100, ErrorMessage = "Virksomhedsart kan kun være 100 tegn.")]
    public string? CompanyType { get; set; }

    /// <summary>
    /// Indicates if soil contamination can be a result of the damage
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool IsSoilContaminationFromDamagePossible { get; set; }

    /// <summary>
    /// Describes possible soil contamination
    /// </summary>
    [StringLength(1000, ErrorMessage = "Beskrivelsen kan kun være 1000 tegn.")]
    public string? SoilContaminationDescription { get; set; }

    /// <summary>
    /// Indicates whether there has been an operating loss.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool HasThereBeenAnOperatingLoss { get; set; }

    /// <summary>
    /// Describes the operating loss.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Beskrivelsen kan kun være 1000 tegn.")]
    public string? OperatingLossDescription { get; set; }

    /// <summary>
    /// The year the damaged building was built.
    /// </summary>
    [Required(ErrorMessage = "Opførelsesår skal angives.")]
    [RegularExpression("^[12][0-9]{3}$", ErrorMessage = "Årstallet skal være 4 cifre mellem 1000 og 2999.")]
    public int ConstructionYear { get; set; }

    /// <summary>
    /// Area of the building's ground floor in m2.
    /// </summary>
    [Required(ErrorMessage = "Areal skal angives.")]
    [StringLength(100, ErrorMessage = "Arealet kan kun være 100 tegn.")]
    public string? GroundFloorArea { get; set; }

    /// <summary>
    /// Number of stories.
    /// </summary>
    [Required(ErrorMessage = "Antal etager skal angives.")]
    public int NumberOfFloors { get; set; }

    /// <summary>
    /// Indicate whether the building or structure has been constructed lawfully.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool IsLegallyBuilt { get; set; }

    /// <summary>
    /// Indicate whether plans in the building permit were followed.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
    public bool RestrictionsAndPlansCompliedWith { get; set; }

    /// <summary>
    /// Indicate whether illegal constructions contributed to or caused damage.
    /// </summary>
    [Required(ErrorMessage = "Vælg 'Ja' eller 'Nej'.")]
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
    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? BuildingExplanatoryComments { get; set; }

    /// <summary>
    /// Describes ownership if building or structure is rented out.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Oplysningerne kan max være 1000 tegn.")]
    public string? OwnershipDescription { get; set; }

    /// <summary>
    /// Describes relevant information on vehicles.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Informationen kan max være 1000 tegn.")]
    public string? RelevantVehicleInformation { get; set; }

    /// <summary>
    /// Describes information on the rail track a train ran on. Fill in only if damage overview includes trains.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Data kan max være 1000 tegn.")]
    public string? RailwayData { get; set; }

    /// <summary>
    /// Describes information on ships. Fill in only if damage overview includes ships.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Data kan max være 1000 tegn.")]
    public string? ShipData { get; set; }

    /// <summary>
    /// Describes event of damage if user has not filled other other subject specific damage descriptions.
    /// </summary>
    [StringLength(1000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? DamageExplanatoryComments { get; set; }

    /// <summary>
    /// Used for specifying certain types of terror damage
    /// </summary>
    /// Nuclear
    public bool Nuclear { get; set; }

    /// <summary>
    /// Used for specifying certain types of terror damage
    /// </summary>
    /// Biological
    public bool Biological { get; set; }

    /// <summary>
    /// Used for specifying certain types of terror damage
    /// </summary>
    /// Chemical
    public bool Chemical { get; set; }

    /// <summary>
    /// Used for specifying certain types of terror damage
    /// </summary>
    /// Radioactive
    public bool Radioactive { get; set; }

    /// <summary>
    /// Used for specifying certain types of terror damage
    /// </summary>
    /// Other
    public bool Other { get; set; }

    /// <summary>
    /// Optional event description.
    /// </summary>
    [StringLength(4000, ErrorMessage = "Bemærkninger kan max være 4000 tegn.")]
    public string? EventExplanatoryComments { get; set; }

    /// <inheritdoc />
    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    /// <summary>
    /// Authorization check for reading terror event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to read this case card, otherwise false.</returns>
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        => CaseFileRole.All.HasFlag(caseFileRole);

    /// <summary>
    /// Authorization check for modifying terror event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to modify this case card, otherwise false.</returns>
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Authorization check for deleting terror event report case cards.
    /// </summary>
    /// <param name="caseFileRole">The user's role on the case file.</param>
    /// <returns>True if the user is authorized to delete this case card, otherwise false.</returns>
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.LocalAssessor;

    /// <summary>
    /// Terror reports accept attachments. Only LocalAssessor may modify or delete, and reading
    /// follows CaseFileRole.All.HasFlag. Required on the bool and int properties is met by any
    /// value, since they can't be null, so only InspectionDate and GroundFloorArea can fail it. The
    /// year pattern is checked against the number's text: 1000 to 2999 pass, 0 fails. The error
    /// messages are shown to users in Danish, so keep any new ones in the same language.
    /// </summary>
    public override bool AllowAttachments() => true;
}
