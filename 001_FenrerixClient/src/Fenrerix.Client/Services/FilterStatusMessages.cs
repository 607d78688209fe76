/*
 * Supplies the fixed Danish display text for each status message condition, as the string
 * implementation of IStatusMessageDefinitions. Every method carries a RemedyPage attribute with a
 * page name that groups the messages, and five of the Taksation ones are also marked
 * LocalAssessorResponsible. Parameters carry the ids, titles, names or dates of the card a
 * condition concerns.
 */
using Fenrerix.Domain.Core;
using System;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.Services
{
    public class FilterStatusMessages : IStatusMessageDefinitions<string>
    {
        /// <summary>
        /// The Anmeldelse group covers missing or inconsistent registration data: injured party,
        /// damage location, municipality, damaged objects, the referenced loss event, policy number
        /// and postal codes.
        /// </summary>
        [RemedyPage("Anmeldelse")]
        public string NoInjuredParty() { return "Information om skadelidte er ikke udfyldt"; }

        [RemedyPage("Anmeldelse")]
        public string NoDamageLocation() { return "Information om skadestedet er ikke udfyldt"; }

        [RemedyPage("Anmeldelse")]
        public string ManualDamageLocation(Guid damageLocationCaseCardId) { return "Skadestedets adresse er indtastet manuelt og kan ikke indberettes til BBR"; }

        [RemedyPage("Anmeldelse")]
        public string NoMunicipalityInfo(Guid damageLocationCaseCardId) { return "Information om skadestedets kommune er ikke udfyldt"; }

        [RemedyPage("Anmeldelse")]
        public string NoDamagedObject() { return "Information om skade(r) er ikke udfyldt"; }

        [RemedyPage("Anmeldelse")]
        public string LossEventIsUndeclared(Guid caseCardId) { return "Sagen refererer til en uerklæret hændelse"; }

        [RemedyPage("Anmeldelse")]
        public string InsurancePolicyMissing(Guid caseCardId) { return "Policenummer er ikke udfyldt"; }

        /// <summary>
        /// The text reports a mismatch between the damage location's postal code and the loss
        /// event's postal codes, which is why it takes both card ids.
        /// </summary>
        [RemedyPage("Anmeldelse")]
        public string DamageLocationPostalCodeNotWithinLossEventPostalCodes(Guid damageLocationCaseCardId, Guid lossEventCaseCardId) { return "Postnummer for skadested stemmer ikke overens med postnummer for hændelse"; }

        /// <summary>
        /// The Parter messages report a missing caseworker or local assessor, or a creditor still
        /// awaiting approval by another caseworker; MissingCreditorApproval also receives the
        /// creditor name.
        /// </summary>
        [RemedyPage("Parter")]
        public string NoCaseworker() { return "Sagsbehandler er ikke tilknyttet"; }

        [RemedyPage("Parter")]
        public string NoLocalAssessor() { return "Taksator er ikke tilknyttet"; }

        [RemedyPage("Parter")]
        public string MissingCreditorApproval(Guid caseCardId, string creditorName) { return "Kreditor afventer godkendelse af anden sagsbehandler"; }






        [RemedyPage("Taksation")]
        [LocalAssessorResponsible]
        public string NoInspectionAppointment() { return "Besigtigelse er ikke aftalt"; }

        [RemedyPage("Taksation")]
        [LocalAssessorResponsible]
        public string NoEventReport() { return "Hændelsesrapport er ikke udarbejdet"; }

        /// <summary>
        /// MissingDamageAssessment and DamageAssessmentNotCompleted both take the card id and
        /// title; the second covers an assessment still in draft state.
        /// </summary>
        [RemedyPage("Taksation")]
        [LocalAssessorResponsible]
        public string MissingDamageAssessment(Guid caseCardId, string title) { return "Skadesopgørelse er ikke udarbejdet"; }

        [RemedyPage("Taksation")]
        [LocalAssessorResponsible]
        public string DamageAssessmentNotCompleted(Guid caseCardId, string title) { return "Skadesopgørelse er i tilstand kladde"; }

        /// <summary>
        /// Unlike the surrounding Taksation messages, this one is not marked
        /// LocalAssessorResponsible.
        /// </summary>
        [RemedyPage("Taksation")]
        public string MissingSiteSurvey() { return "Skadestedsundersøgelse afventer aftale"; }

        [RemedyPage("Taksation")]
        [LocalAssessorResponsible]
        public string FirstDamageAssessmentBeforeDeadline() { return "Første skadesopgørelse er ikke udarbejdet inden for fristen"; }





        /// <summary>
        /// The Partshøring messages follow a hearing's stages: assessment awaiting hearing, hearing
        /// awaiting the injured party's reply, and the injured party disagreeing.
        /// </summary>
        [RemedyPage("Partshøring")]
        public string MissingInjuredPartyAssessmentHearingCard(Guid caseCardId, string title) { return "Skadesopgørelse afventer partshøring"; }

        [RemedyPage("Partshøring")]
        public string MissingInjuredPartyAssessmentHearingApprovalCard(Guid caseCardId, string title) { return "Partshøring afventer skadelidtes svar"; }

        [RemedyPage("Partshøring")]
        public string InjuredPartyAssessmentHearingApprovalCardRejected(Guid caseCardId, string title) { return "Skadelidte er uenig i skadesopgørelsen"; }

        /// <summary>
        /// The Afgørelser messages cover caseworker approval of an assessment, missing or not
        /// given, and secretariat approval of the loss event.
        /// </summary>
        [RemedyPage("Afgørelser")]
        public string CaseWorkerAssessmentApprovalCardNotApproved(Guid caseCardId, string title) { return "Skadesopgørelse er ikke godkendt af sagsbehandler"; }

        [RemedyPage("Afgørelser")]
        public string MissingCaseWorkerAssessmentApprovalCard(Guid caseCardId, string title) { return "Skadesopgørelse afventer sagsbehandlers godkendelse"; }

        [RemedyPage("Afgørelser")]
        public string MissingSupervisoryApprovalCard() { return "Hændelsen afventer sekretariatets godkendelse"; }

        [RemedyPage("Afgørelser")]
        public string SupervisoryApprovalCardNotApproved(Guid caseCardId) { return "Hændelsen er ikke godkendt af sekretariat"; }

        /// <summary>
        /// The Omkostninger messages report an assessment without expenses and a payout that does
        /// not cover every line.
        /// </summary>
        [RemedyPage("Omkostninger")]
        public string MissingExpense(Guid caseCardId, string title) { return "Omkostninger er ikke oprettet til skadesopgørelse"; }

        [RemedyPage("Omkostninger")]
        public string MissingReimbursements(Guid caseCardId, string title) { return "Udbetaling anviser ikke alle linjer"; }


        /// <summary>
        /// Case handling, review and site survey each have a not-requested message and an
        /// awaiting-approval message, while local assessment has only the latter. The review and
        /// local assessor messages also take a card id and a date.
        /// </summary>
        [RemedyPage("Godtgørelser")]
        public string MissingFeeCaseFile() { return "Godtgørelse er ikke anmodet for sagshåndtering"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeReview(Guid reviewCaseCardId, DateTimeOffset reviewStartDate) { return "Godtgørelse er ikke anmodet for tilsyn"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeSiteSurvey() { return "Godtgørelse er ikke anmodet for skadestedsundersøgelse"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeCaseFileApproval() { return "Godtgørelsesanmodning for sagshåndtering afventer godkendelse"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeReviewApproval(Guid feeReviewCaseCardId, DateTimeOffset reviewStartDate) { return "Godtgørelsesanmodning for tilsyn afventer godkendelse"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeSiteSurveyApproval() { return "Godtgørelsesanmodning for skadestedsundersøgelse afventer godkendelse"; }

        [RemedyPage("Godtgørelser")]
        public string MissingFeeLocalAssessorApproval(Guid feeLocalAssessorCaseCardId, DateTimeOffset assessmentDate) { return "Godtgørelsesanmodning for taksation afventer godkendelse"; }

        /// <summary>
        /// Dispensation and Klager each have one message: a dispensation request awaiting approval,
        /// and a complaint without an end date, keyed by the complaint card and its external case
        /// file number.
        /// </summary>
        [RemedyPage("Dispensation")]
        public string MissingDispensationApproval(Guid dispensationRequestCaseCardId, string title) { return "Anmodning om dispensation afventer godkendelse"; }

        [RemedyPage("Klager")]
        public string MissingComplaintEndDate(Guid complaintCaseCardId, string externalCaseFileNumber) { return "Klage er ikke afsluttet"; }
    }
}
