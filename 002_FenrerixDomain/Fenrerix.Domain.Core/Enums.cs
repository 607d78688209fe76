/*
 * Declares the domain's enums. Most members carry a FenrerixDisplayName with the Danish text shown
 * to users, which EnumHelper reads; a member without one displays as its own name. Several enums
 * are turned into strings or numbers elsewhere: CaseFileRole into CSS variables, BaseRole and
 * LossEventType into role names, LossEventType into undeclared-event guids, and DamageType into a
 * sort order. Renaming or renumbering members therefore changes those results.
 */
namespace Fenrerix.Domain.Core;

/// <summary>
/// The role a user has on one case file: one of the single roles; a set of roles is given as flags.
/// </summary>
[Flags]
public enum CaseFileRole
{
    /// <summary>
    /// Zero is not a role. GetDisplayNamesOrNull skips it, and since it has no display name it
    /// shows as "None".
    /// </summary>
    None = 0,
    /// <summary>
    /// Each single role is its own bit (1, 2, 4, 8, 16), so roles combine with | and are tested
    /// with HasFlag. ColorVar lower-cases the member name, giving "--role-injuredparty".
    /// </summary>
    [FenrerixDisplayName("Skadelidte")] InjuredParty = 1 << 0,
    [FenrerixDisplayName("Sagsbehandler")] Caseworker = 1 << 1,
    [FenrerixDisplayName("Taksator")] LocalAssessor = 1 << 2,
    [FenrerixDisplayName("Tilsyn")] SuperVisor = 1 << 3,
    [FenrerixDisplayName("Sekretariatet")] Administrator = 1 << 4,
    /// <summary>
    /// All is 31, every bit above. As a declared member it displays as "Alle" rather than as a list
    /// of its parts.
    /// </summary>
    [FenrerixDisplayName("Alle")] All = InjuredParty | Caseworker | LocalAssessor | SuperVisor | Administrator,
}

/// <summary>
/// The role a user holds in the system, alone or for a company or a loss event type.
/// </summary>
public enum BaseRole
{
    /// <summary>
    /// Numbered from 0, with no explicit numbers. RoleNames uses these member names:
    /// SystemAdministrator and LocalAdministrator stand alone, while Supervisor, CaseWorker,
    /// LocalAssessor and CentralAssessor are scoped, as in "Supervisor:Drought".
    /// </summary>
    [FenrerixDisplayName("Systemadministrator")] SystemAdministrator,
    [FenrerixDisplayName("Tilsyn")] Supervisor,
    [FenrerixDisplayName("Sagsbehandler")] CaseWorker,
    [FenrerixDisplayName("Lokal taksator")] LocalAssessor,
    [FenrerixDisplayName("Lokal administrator")] LocalAdministrator,
    [FenrerixDisplayName("Central taksator")] CentralAssessor,
    [FenrerixDisplayName("Sagsdeltager")] CaseFileParticipant,
    [FenrerixDisplayName("Virksomhedsadministrator")] CompanyAdministrator,
}

public enum CaseCardType
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 is no card type and displays as "0". Each
    /// later member takes the next number, so inserting one shifts the numbers of all after it.
    /// </summary>
    [FenrerixDisplayName("Supplerende oplysninger")] AdditionalInformation = 1,
    [FenrerixDisplayName("Bilag")] Attachments,
    [FenrerixDisplayName("BBR")] Bbr,
    [FenrerixDisplayName("Afslutning af sag")] CaseCompletion,
    [FenrerixDisplayName("Sagsbehandlers godkendelse af skadesopgørelse")] CaseWorkerAssessmentApproval,
    [FenrerixDisplayName("Sagsbehandler")] Caseworker,
    [FenrerixDisplayName("Klage")] Complaint,
    [FenrerixDisplayName("Kreditor")] Creditor,
    [FenrerixDisplayName("Skadesopgørelse")] DamageAssessment,
    [FenrerixDisplayName("Skadested")] DamageLocation,
    [FenrerixDisplayName("Skadet genstand")] DamagedObject,
    [FenrerixDisplayName("Dispensationsafgørelse")] DispensationApproval,
    [FenrerixDisplayName("Dispensationsanmodning")] DispensationRequest,
    [FenrerixDisplayName("Hændelsesrapport, tørke")] DroughtEventReport,
    [FenrerixDisplayName("Udgift")] Expense,
    [FenrerixDisplayName("Godtgørelse for sagsbehandling")] FeeCaseFile,
    [FenrerixDisplayName("Godkendelse af godtgørelse for sagsbehandling")] FeeCaseFileApproval,
    [FenrerixDisplayName("Godtgørelse for lokal taksator")] FeeLocalAssessor,
    [FenrerixDisplayName("Godkendelse af godtgørelse for lokal taksator")] FeeLocalAssessorApproval,
    [FenrerixDisplayName("Godtgørelse for gennemgang")] FeeReview,
    [FenrerixDisplayName("Godkendelse af godtgørelse for gennemgang")] FeeReviewApproval,
    [FenrerixDisplayName("Godtgørelse for besigtigelse")] FeeSiteSurvey,
    [FenrerixDisplayName("Godkendelse af godtgørelse for besigtigelse")] FeeSiteSurveyApproval,
    [FenrerixDisplayName("Hændelsesrapport, oversvømmelse")] FloodEventReport,
    [FenrerixDisplayName("Partshøring af skadelidte")] InjuredPartyAssessmentHearing,
    [FenrerixDisplayName("Skadelidtes svar på partshøring")] InjuredPartyAssessmentHearingApproval,
    [FenrerixDisplayName("Skadelidte")] InjuredParty,
    [FenrerixDisplayName("Besigtigelsesaftale")] InspectionAppointment,
    [FenrerixDisplayName("Interne noter")] InternalNotes,
    [FenrerixDisplayName("Forsikring")] LeadInsurance,
    [FenrerixDisplayName("Lokal taksator")] LocalAssessor,
    [FenrerixDisplayName("Hændelse")] LossEvent,
    [FenrerixDisplayName("Udbetaling")] Reimburse,
    [FenrerixDisplayName("Rapporter")] Reports,
    [FenrerixDisplayName("Repræsentant")] Representative,
    [FenrerixDisplayName("Gennemgang")] Review,
    [FenrerixDisplayName("Besigtigelse")] SiteSurvey,
    [FenrerixDisplayName("Hændelsesrapport, stormflod")] StormSurgeEventReport,
    [FenrerixDisplayName("Tilsynets godkendelse")] SupervisoryApproval,
    [FenrerixDisplayName("Hændelsesrapport, terror")] TerrorEventReport,
}

public enum LossEventType
{
    /// <summary>
    /// Unknown is 0 and the others are 1 to 4. UndeclaredLossEventGuidHelper puts this number in a
    /// guid's last twelve digits; for example, Flood (2) gives
    /// ffffffff-0000-0000-0000-000000000002, so renumbering changes those guids.
    /// </summary>
    [FenrerixDisplayName("Ukendt")] Unknown,
    [FenrerixDisplayName("Stormflod")] StormSurge,
    [FenrerixDisplayName("Oversvømmelse")] Flood,
    [FenrerixDisplayName("Tørke")] Drought,
    [FenrerixDisplayName("Terror")] Terror,
}

public enum DamageType
{
    /// <summary>
    /// Starts at 1. GetSortOrder returns this number, so Building (1) sorts before
    /// BuildingOwnerBuilding (2) and FacilityBuilding (3).
    /// </summary>
    [FenrerixDisplayName("Bygning")] Building = 1,
    [FenrerixDisplayName("Bygningsejers bygning")] BuildingOwnerBuilding,
    [FenrerixDisplayName("Anlægsbygning")] FacilityBuilding,
}

public enum FeeRateType
{
    /// <summary>
    /// Numbered from 1, leaving 0 unnamed.
    /// </summary>
    [FenrerixDisplayName("Taksation")] Assessment = 1,
    [FenrerixDisplayName("Tilsyn")] Inspection,
    [FenrerixDisplayName("Kørsel")] Mileage,
    [FenrerixDisplayName("Godtgørelse ved mindre skader")] CompensationForMinorDamage,
    [FenrerixDisplayName("Rejsetid for lokal taksator")] FeeForTravelForLocalAssessor,
    [FenrerixDisplayName("Bilag for lokal taksator")] FeeForAppendixForLocalAssessor,
}

public enum CreateStepEnum
{
    /// <summary>
    /// Numbered 0 to 5 in declaration order, with Info first and DamagedObjects last.
    /// </summary>
    [FenrerixDisplayName("Information")] Info,
    [FenrerixDisplayName("Hændelse")] LossEvent,
    [FenrerixDisplayName("Skadelidte")] InjuredParty,
    [FenrerixDisplayName("Forsikring")] LeadInsurance,
    [FenrerixDisplayName("Skadested")] DamageLocation,
    [FenrerixDisplayName("Skadede genstande")] DamagedObjects,
}

public enum EmailInvitationStatusType
{
    [FenrerixDisplayName("Sendt")] Sent,
    [FenrerixDisplayName("Fejlet")] Failed,
    [FenrerixDisplayName("Udløbet")] Expired,
    [FenrerixDisplayName("Brugt")] Used,
    /// <summary>
    /// Shares the display name "Udløbet" with Expired, so the shown text alone cannot tell the two
    /// apart; their value names differ.
    /// </summary>
    [FenrerixDisplayName("Udløbet")] TokenExpired,
    [FenrerixDisplayName("Adgang givet")] AccessGranted,
}

public enum TimelineEntryType
{
    [FenrerixDisplayName("Ændret")] Changed,
    [FenrerixDisplayName("Bilag ændret")] AttachmentChanged,
    [FenrerixDisplayName("Slettet")] Deleted,
}

public enum TemplateType
{
    [FenrerixDisplayName("Kvittering for anmeldelse til ejer")] CaseFilingReceiptToOwner,
    [FenrerixDisplayName("Kvittering for anmeldelse til medejer")] CaseFilingReceiptToCoOwner,
    [FenrerixDisplayName("Brev fra ejer til medejer")] OwnerToCoOwnerLetter,
    [FenrerixDisplayName("Brev fra medejer til ejer")] CoOwnerToOwnerLetter,
    [FenrerixDisplayName("Partshøring")] InjuredPartyAssessmentHearing,
    [FenrerixDisplayName("Sagsbehandlers godkendelse af skadesopgørelse")] CaseworkerAssessmentApproval,
    [FenrerixDisplayName("Udbetaling")] Reimbursement,
    [FenrerixDisplayName("Sagsafslutning")] CaseCompletion,
}

public enum CheckItemEnum
{
    /// <summary>
    /// Unchecked is 0, so a new or default value counts as not marked.
    /// </summary>
    [FenrerixDisplayName("Ikke markeret")] Unchecked,
    [FenrerixDisplayName("Markeret")] Checked,
    [FenrerixDisplayName("Ej relevant")] NotApplicable,
}

public enum CaseStatusEnum
{
    /// <summary>
    /// Under_Handling is 0, so a default status is under handling. Its value name keeps the
    /// underscore.
    /// </summary>
    [FenrerixDisplayName("Under behandling")] Under_Handling,
    [FenrerixDisplayName("Lukket")] Closed,
}

public enum AccountingBatchStatus
{
    /// <summary>
    /// Created is 0, so a default status reads as created.
    /// </summary>
    [FenrerixDisplayName("Oprettet")] Created,
    [FenrerixDisplayName("Oprettet i regnskabssystemet")] CreatedInAccountingSystem,
    [FenrerixDisplayName("Fejlet")] Failed,
}

public enum ActivityType
{
    /// <summary>
    /// The display names match those of the fee cards in CaseCardType.
    /// </summary>
    [FenrerixDisplayName("Godtgørelse for sagsbehandling")] CaseFileFee,
    [FenrerixDisplayName("Godtgørelse for lokal taksator")] LocalAssessorFee,
    [FenrerixDisplayName("Godtgørelse for gennemgang")] ReviewFee,
    [FenrerixDisplayName("Godtgørelse for besigtigelse")] SiteSurveyFee,
}

public enum NotificationType
{
    /// <summary>
    /// Has no display names, so GetDisplayName returns each member name as it stands. Members are
    /// numbered from 0 in order, so inserting one renumbers all later values.
    /// </summary>
    RemedyRequestedUnspecified, RemedyRequestedEstimate, RemedyRequestedAppraisal, RemedyRequestedVisitEstimate,
    RemedyRequestedVisitPriceList, RemedyRequestedComments, RemedyRequestedExemptionRequirement,
    RemedyRequestedExemptionEverything, RemedyRequestedExemptionNone, RemedyRequestedReconsideration,
    RemedyRequestedVisitPayments, RemedyRequestedAmendment, RemedyRequestedEstimateIncompleteItems,
    RemedyRequestedTotalLoss, RemedyRequestedExemption, InsuranceCompanyRegistration, PostalExpense, TravelExpense,
    MileageExpense, TelephoneExpense, LossOfEarnings, AdvisorExpense, ExpertExpense, OtherExpense,
    ElectricityDistributionCompany, DechomentsCompetentAuthority, GeoDataLoverCompetentAuthorityy,
    AttachmentProtectedLoss, RemedyRequestedExemptionNumbered, RemedyRequestedExemptionUnnumbered,
    RemedyRequestedExemptionDesignatedPreservationArea, RemedyRequestedVisitPriceListEstimate,
    RemedyRequestedVisitPriceListOnly, RemedyRequestedResponse, RemedyResponded, RemedyRequestedItemApproval,
    RemedyRequestedEstimateAgain, RemedyRequestedComment, RemedySent,
}

public enum ExtraNotificationTextEnum
{
}

public enum PaymentStatus
{
}

public enum BbrStatusEnum
{
}

public enum ThumbnailType
{
    /// <summary>
    /// AccountingConfigurationInfo.ExtensionInfo holds one of these per permitted extension,
    /// together with a DisplayType.
    /// </summary>
    Image, Video, Pdf, Word, Excel, Other,
}

public enum DisplayType
{
    Image, Video, Icon,
}

public enum MyCasesFilter
{
    /// <summary>
    /// The member names are Danish and equal their display names.
    /// </summary>
    [FenrerixDisplayName("Sagsbehandler")] Sagsbehandler,
    [FenrerixDisplayName("Taksator")] Taksator,
}

public enum SelectFlow
{
    [FenrerixDisplayName("Klager")] Complaint,
    [FenrerixDisplayName("Tilsyn")] SupervisoryApproval,
}

public enum CaseStatusFilter
{
    /// <summary>
    /// Active is 0, which makes it the default filter value.
    /// </summary>
    [FenrerixDisplayName("Aktive")] Active,
    [FenrerixDisplayName("Lukkede")] Closed,
}

public enum CaseFileOrderByEnum
{
    /// <summary>
    /// The order-by enums have no display names, so GetDisplayName returns the member name.
    /// </summary>
    CreatedDate, ClaimsReceivedDate, LossEventDate, Claimant, Remedy,
}

public enum UserOrderByEnum
{
    Name, LastLogin,
}

public enum InsuranceCompanyOrderByEnum
{
    Name, CvrNumber,
}

public enum LossEventOrderByEnum
{
    EventDate, Title, ClaimsFilingDeadline,
}
