/*
 * Holds one case file's header fields and all its case cards. Cards that occur at most once are
 * nullable properties, and repeating cards are lists that start empty. CaseCardsModels flattens
 * every present card into one lazily built sequence. It yields the single cards first, in a fixed
 * order, then each list's items in list order. CreditorList and Letters sit on the model but are
 * never part of that sequence.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;

namespace Fenrerix.Models;

/// <summary>
/// Being a record, equality compares every property value, but the lists are compared by reference,
/// so two models holding equal cards in different list instances are unequal; a with-expression
/// copies the list references, so the copy and the original share and mutate the same lists.
/// </summary>
public record CaseFileModel
{
    public Guid CaseFileId { get; set; }
    public string? CaseFileNumber { get; set; }
    public CaseFileRole CaseFileRole { get; set; }

    public LossEventType LossEventType { get; set; }
    public Guid InsuranceCompanyId { get; set; }

    /// <summary>
    /// Plain flag with no logic here; nothing in this type reads it, including CaseCardsModels.
    /// </summary>
    public bool CaseClosed { get; set; }

    public bool ShowAccountingDisclaimer { get; set; }

    public string? InsurancePolicyNumber { get; set; }
    public string? InjuredPartyName { get; set; } = null;
    public string? DamageLocation { get; set; } = null;

    /// <summary>
    /// Iterator method, so nothing runs until enumeration, and each new enumeration reads the
    /// properties afresh; a card assigned after the call but before enumeration still appears.
    /// Example: with only LossEventCaseCard and BbrCaseCard set and two items in
    /// DamagedObjectCaseCards, the sequence yields LossEvent, Bbr, then both damaged objects, four
    /// cards in total.
    /// </summary>
    public IEnumerable<CaseCardModel> CaseCardsModels()
    {
        // Single cards are yielded only when non-null, so an unset card is simply skipped rather
        // than producing a null entry.
        if (LossEventCaseCard is not null)
        {
            yield return LossEventCaseCard;
        }

        if (LeadInsuranceCaseCard is not null)
        {
            yield return LeadInsuranceCaseCard;
        }

        if (InjuredPartyCaseCard is not null)
        {
            yield return InjuredPartyCaseCard;
        }

        if (DamageLocationCaseCard is not null)
        {
            yield return DamageLocationCaseCard;
        }

        if (CaseworkerCaseCard is not null)
        {
            yield return CaseworkerCaseCard;
        }

        if (StormSurgeEventReportCaseCard is not null)
        {
            yield return StormSurgeEventReportCaseCard;
        }

        if (FloodEventReportCaseCard is not null)
        {
            yield return FloodEventReportCaseCard;
        }

        if (DroughtEventReportCaseCard is not null)
        {
            yield return DroughtEventReportCaseCard;
        }

        if (TerrorEventReportCaseCard is not null)
        {
            yield return TerrorEventReportCaseCard;
        }

        if (SupervisoryApprovalCaseCard is not null)
        {
            yield return SupervisoryApprovalCaseCard;
        }

        if (InspectionAppointmentCaseCard is not null)
        {
            yield return InspectionAppointmentCaseCard;
        }

        if (SiteSurveyCaseCard is not null)
        {
            yield return SiteSurveyCaseCard;
        }

        if (CaseCompletionCaseCard is not null)
        {
            yield return CaseCompletionCaseCard;
        }

        if (BbrCaseCard is not null)
        {
            yield return BbrCaseCard;
        }

        if (FeeCaseFileCaseCard is not null)
        {
            yield return FeeCaseFileCaseCard;
        }

        if (FeeCaseFileApprovalCaseCard is not null)
        {
            yield return FeeCaseFileApprovalCaseCard;
        }

        if (FeeSiteSurveyCaseCard is not null)
        {
            yield return FeeSiteSurveyCaseCard;
        }

        if (FeeSiteSurveyApprovalCaseCard is not null)
        {
            yield return FeeSiteSurveyApprovalCaseCard;
        }

        // InternalNotesCaseCard is declared last among the properties but is yielded here, as the
        // final single card and before any list items, so its position in the output follows this
        // method and not declaration order.
        if (InternalNotesCaseCard is not null)
        {
            yield return InternalNotesCaseCard;
        }

        // The list loops do no null check; they rely on each list property keeping its empty
        // default, and a list set to null throws NullReferenceException once enumeration reaches
        // its loop, after earlier cards have already been yielded.
        foreach (var item in DamagedObjectCaseCards)
        {
            yield return item;
        }

        foreach (var item in LocalAssessorCaseCards)
        {
            yield return item;
        }

        foreach (var item in CreditorCaseCards)
        {
            yield return item;
        }

        foreach (var item in DamageAssessmentCaseCards)
        {
            yield return item;
        }

        foreach (var item in ExpenseCaseCards)
        {
            yield return item;
        }

        foreach (var item in InjuredPartyAssessmentHearingCaseCards)
        {
            yield return item;
        }

        // The explicit element type matches the list's declared element type, so this loop behaves
        // the same as the var loops around it.
        foreach (InjuredPartyAssessmentHearingApprovalCaseCardModel item in InjuredPartyAssessmentHearingApprovalCaseCards)
        {
            yield return item;
        }

        foreach (var item in CaseWorkerAssessmentApprovalCaseCards)
        {
            yield return item;
        }

        foreach (var item in ReimburseCaseCards)
        {
            yield return item;
        }

        foreach (var item in AttachmentsCaseCards)
        {
            yield return item;
        }

        foreach (var item in ReviewCaseCards)
        {
            yield return item;
        }

        foreach (var item in FeeLocalAssessorCaseCards)
        {
            yield return item;
        }

        foreach (var item in FeeReviewCaseCards)
        {
            yield return item;
        }

        foreach (var item in ComplaintCaseCards)
        {
            yield return item;
        }

        foreach (var item in RepresentativeCaseCards)
        {
            yield return item;
        }

        foreach (var item in FeeLocalAssessorApprovalCaseCards)
        {
            yield return item;
        }

        foreach (var item in FeeReviewApprovalCaseCards)
        {
            yield return item;
        }

        foreach (var item in AdditionalInformationCaseCards)
        {
            yield return item;
        }

        // Dispensation request and approval cards come last in the sequence, after all other
        // list-based cards.
        foreach (var item in DispensationRequests)
        {
            yield return item;
        }

        foreach (var item in DispensationApprovals)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Separate from CreditorCaseCards and nullable with no default, so callers must handle null;
    /// it is not yielded by CaseCardsModels.
    /// </summary>
    public IList<CreditorModel>? CreditorList { get; set; }

    public LossEventCaseCardModel? LossEventCaseCard { get; set; }

    public LeadInsuranceCaseCardModel? LeadInsuranceCaseCard { get; set; }

    public InjuredPartyCaseCardModel? InjuredPartyCaseCard { get; set; }

    public DamageLocationCaseCardModel? DamageLocationCaseCard { get; set; }

    /// <summary>
    /// The empty-collection default is what lets CaseCardsModels enumerate this and every other
    /// list property without a null check.
    /// </summary>
    public IList<DamagedObjectCaseCardModel> DamagedObjectCaseCards { get; set; } =
        [];

    public CaseworkerCaseCardModel? CaseworkerCaseCard { get; set; }

    public IList<LocalAssessorCaseCardModel> LocalAssessorCaseCards { get; set; } =
        [];

    public IList<CreditorCaseCardModel> CreditorCaseCards { get; set; } =
        [];

    public IList<DamageAssessmentCaseCardModel> DamageAssessmentCaseCards { get; set; } =
        [];

    public IList<ExpenseCaseCardModel> ExpenseCaseCards { get; set; } =
        [];

    public StormSurgeEventReportCaseCardModel? StormSurgeEventReportCaseCard { get; set; }

    public FloodEventReportCaseCardModel? FloodEventReportCaseCard { get; set; }

    public DroughtEventReportCaseCardModel? DroughtEventReportCaseCard { get; set; }

    public TerrorEventReportCaseCardModel? TerrorEventReportCaseCard { get; set; }

    public SupervisoryApprovalCaseCardModel? SupervisoryApprovalCaseCard { get; set; }

    public IList<InjuredPartyAssessmentHearingCaseCardModel> InjuredPartyAssessmentHearingCaseCards { get; set; } =
        [];

    public IList<InjuredPartyAssessmentHearingApprovalCaseCardModel> InjuredPartyAssessmentHearingApprovalCaseCards { get; set; } =
        [];

    public IList<CaseWorkerAssessmentApprovalCaseCardModel> CaseWorkerAssessmentApprovalCaseCards { get; set; } =
        [];

    public IList<ReimburseCaseCardModel> ReimburseCaseCards { get; set; } =
        [];

    /// <summary>
    /// Declared here but yielded earlier than several list cards declared above it, because
    /// CaseCardsModels emits all single cards before any list.
    /// </summary>
    public InspectionAppointmentCaseCardModel? InspectionAppointmentCaseCard { get; set; }

    public SiteSurveyCaseCardModel? SiteSurveyCaseCard { get; set; }

    public CaseCompletionCaseCardModel? CaseCompletionCaseCard { get; set; }

    public BbrCaseCardModel? BbrCaseCard { get; set; }

    public IList<AttachmentsCaseCardModel> AttachmentsCaseCards { get; set; } =
        [];

    public IList<ReviewCaseCardModel> ReviewCaseCards { get; set; } =
        [];

    public IList<FeeLocalAssessorCaseCardModel> FeeLocalAssessorCaseCards { get; set; } =
        [];

    public FeeCaseFileCaseCardModel? FeeCaseFileCaseCard { get; set; }

    public IList<FeeReviewCaseCardModel> FeeReviewCaseCards { get; set; } =
        [];

    public IList<ComplaintCaseCardModel> ComplaintCaseCards { get; set; } =
        [];

    public IList<RepresentativeCaseCardModel> RepresentativeCaseCards { get; set; } =
        [];

    public FeeCaseFileApprovalCaseCardModel? FeeCaseFileApprovalCaseCard { get; set; }

    public IList<FeeLocalAssessorApprovalCaseCardModel> FeeLocalAssessorApprovalCaseCards { get; set; } =
        [];

    public IList<FeeReviewApprovalCaseCardModel> FeeReviewApprovalCaseCards { get; set; } =
        [];

    public FeeSiteSurveyCaseCardModel? FeeSiteSurveyCaseCard { get; set; }

    public FeeSiteSurveyApprovalCaseCardModel? FeeSiteSurveyApprovalCaseCard { get; set; }

    public IList<AdditionalInformationCaseCardModel> AdditionalInformationCaseCards { get; set; } =
        [];

    /// <summary>
    /// Letters are kept on the case file but are not yielded by CaseCardsModels, so code that walks
    /// the case cards sees none of them.
    /// </summary>
    public IList<LetterModel> Letters { get; set; } =
        [];

    /// <summary>
    /// Unlike most list properties, these two are not suffixed CaseCards, but they are yielded by
    /// CaseCardsModels like the other lists.
    /// </summary>
    public IList<DispensationRequestCaseCardModel> DispensationRequests { get; set; } =
        [];

    public IList<DispensationApprovalCaseCardModel> DispensationApprovals { get; set; } =
        [];

    public InternalNotesCaseCardModel? InternalNotesCaseCard { get; set; }
}
