/*
 * Declares one asynchronous notification for each case file event, and most of them take the case
 * card that the event concerns. A few carry other data instead, such as a whole case file, an
 * attachment or a conversation message. The interface sets no order among the calls.
 */
using System.Threading.Tasks;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.CaseCards.Reports;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ICaseFileEvents
{
    /// <summary>
    /// Notifications for the parties attached to a case file: lead insurance, injured party,
    /// caseworker, local assessor and inspection appointment.
    /// </summary>
    Task LeadInsuranceAddedAsync(LeadInsuranceCaseCard leadInsuranceCaseCard);
    Task InjuredPartyAddedAsync(InjuredPartyCaseCard injuredPartyCaseCard);
    Task CaseWorkerAssignedAsync(CaseworkerCaseCard caseworkerCaseCard);
    Task LocalAssessorAppointedAsync(LocalAssessorCaseCard localAssessorCaseCard);
    Task InspectionAppointmentAddedAsync(InspectionAppointmentCaseCard inspectionAppointmentCaseCard);
    /// <summary>
    /// Each event report type has its own card class and its own method, so a new report type needs
    /// a new method here.
    /// </summary>
    Task StormSurgeEventReportAddedAsync(StormSurgeEventReportCaseCard eventReportCaseCard);
    Task FloodEventReportAddedAsync(FloodEventReportCaseCard eventReportCaseCard);
    Task DroughtEventReportAddedAsync(DroughtEventReportCaseCard eventReportCaseCard);
    Task TerrorEventReportAddedAsync(TerrorEventReportCaseCard eventReportCaseCard);
    /// <summary>
    /// Acceptance and rejection take the same card type, so only the method called tells the two
    /// outcomes apart.
    /// </summary>
    Task InjuredPartyAcceptedDamageAssessmentHearingAsync(
        InjuredPartyAssessmentHearingApprovalCaseCard injuredPartyAssessmentHearingApprovalCaseCard);

    Task InjuredPartyRejectedDamageAssessmentHearingAsync(
        InjuredPartyAssessmentHearingApprovalCaseCard injuredPartyAssessmentHearingApprovalCaseCard);

    Task SupervisorApprovedCaseFileAsync(SupervisoryApprovalCaseCard supervisoryApprovalCaseCard);
    Task CaseWorkerApprovedDamageAssessmentAsync(CaseWorkerAssessmentApprovalCaseCard caseWorkerAssessmentApprovalCaseCard);
    Task CaseFileClosedAsync(CaseCompletionCaseCard caseCompletionCaseCard);
    Task DamageAssessmentCompletedAsync(DamageAssessmentCaseCard damageAssessmentCaseCard);
    Task LossEventAddedAsync(LossEventCaseCard lossEventCaseCard);
    Task SiteSurveyAddedAsync(SiteSurveyCaseCard siteSurveyCaseCard);
    /// <summary>
    /// Reopening takes the same CaseCompletionCaseCard type that closing the case file does.
    /// </summary>
    Task CaseFileReopenedAsync(CaseCompletionCaseCard ccAfter);
    /// <summary>
    /// Creating, modifying and deleting a damaged object all pass the same card type.
    /// </summary>
    Task DamagedObjectCreatedAsync(DamagedObjectCaseCard cc);
    Task DamagedObjectModifiedAsync(DamagedObjectCaseCard cc);
    Task DamagedObjectDeletedAsync(DamagedObjectCaseCard cc);
    Task LossReimbursementAddedAsync(ReimburseCaseCard reimburseCaseCard);
    Task CreatingCaseFileAsync(CaseFile caseFile);
    Task LossReimbursementRemovedAsync(ReimburseCaseCard reimburseCaseCard);
    /// <summary>
    /// Takes the case file alongside the card, unlike the events for added and removed
    /// reimbursements.
    /// </summary>
    Task LossEventReimbursedAsync(CaseFile caseFile, ReimburseCaseCard reimburseCaseCard);
    /// <summary>
    /// Passes the uploaded attachment rather than a case card.
    /// </summary>
    Task AttachmentUploadedToSiteSurveyInDroughtAsync(Attachment attachment);
    Task ReviewAddedAsync(ReviewCaseCard reviewCaseCard);
    Task FeeLocalAssessorAddedAsync(FeeLocalAssessorCaseCard feeLocalAssessorCaseCard);
    Task FeeCaseFileAddedAsync(FeeCaseFileCaseCard feeCaseFileCaseCard);
    Task FeeReviewAddedAsync(FeeReviewCaseCard feeReviewCaseCard);
    /// <summary>
    /// Each AddedOrModified method is named to cover both a new approval card and a change to an
    /// existing one, so it may be called more than once for the same card.
    /// </summary>
    Task FeeCaseFileApprovalAddedOrModifiedAsync(FeeCaseFileApprovalCaseCard feeCaseFileApprovalCaseCard);
    Task FeeLocalAssessorApprovalAddedOrModifiedAsync(FeeLocalAssessorApprovalCaseCard feeLocalAssessorApprovalCaseCard);
    Task FeeReviewApprovalAddedOrModifiedAsync(FeeReviewApprovalCaseCard feeReviewApprovalCaseCard);
    Task RepresentativeAcceptedAsync(RepresentativeCaseCard representativeCaseCard);
    Task FeeSiteSurveyAddedAsync(FeeSiteSurveyCaseCard feeSiteSurveyCaseCard);
    Task FeeSiteSurveyApprovalAddedOrModifiedAsync(FeeSiteSurveyApprovalCaseCard feeSiteSurveyApprovalCaseCard);
    Task InjuredPartyAssessmentHearingAddedAsync(InjuredPartyAssessmentHearingCaseCard injuredPartyAssessmentHearingCaseCard);
    Task ConversationMessageAddedAsync(Message message);
    /// <summary>
    /// Also receives a CaseFileRole, passed as addedRole.
    /// </summary>
    Task AdditionalInformationAddedAsync(AdditionalInformationCaseCard caseCard, CaseFileRole addedRole);
    Task DispensationRequestAddedAsync(DispensationRequestCaseCard caseCard);
    Task DispensationApprovalAddedAsync(DispensationApprovalCaseCard caseCard);
}
