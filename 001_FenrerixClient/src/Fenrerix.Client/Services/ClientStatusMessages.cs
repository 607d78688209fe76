/*
 * Defines the text and the remedies for each status message the client can show, with one public
 * method per condition. ClientStatusMessageService calls these methods by name through reflection,
 * so their names and parameter order must match what the server sends. Parameter types must also
 * stay within Guid, string, int and DateTimeOffset. A PageCommandRemedy<TPage> runs an action on a
 * page. A CardCommandRemedy<TPage, TCard> also takes a case card id that picks which card of type
 * TCard on that page the action runs on. The lambdas capture the method arguments, so a remedy
 * later acts on the ids given here.
 */
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Pages.CaseFilePages;
using Fenrerix.Domain.Core;
using System;


namespace Fenrerix.Client.Services
{
    public class ClientStatusMessages : IStatusMessageDefinitions<ClientStatusMessage>
    {
        public ClientStatusMessage NoInjuredParty()
        {
            // There are no parameters because the remedy adds a new participant, so there is no
            // existing card to point at.
            return new("Information om skadelidte afventer.",
                new PageCommandRemedy<ParticipantsPage>("Tilføj skadelidte", x => x.AddInjuredPartyCommand.Execute())
                );
        }

        public ClientStatusMessage NoDamageLocation()
        {
            return new("Information om skadestedet afventer.",
                new PageCommandRemedy<ClaimsPage>("Tilføj skadested", x => x.AddDamageLocationCommand.Execute())
                );
        }

        /// <summary>
        /// The card id selects the DamageLocationDisplayCard on ClaimsPage whose EditCommand the
        /// remedy runs.
        /// </summary>
        public ClientStatusMessage ManualDamageLocation(Guid damageLocationCaseCardId)
        {
            return new("Skadestedet er indtastet manuelt og skal rettes for at kunne indberette til BBR.",
                new CardCommandRemedy<ClaimsPage, DamageLocationDisplayCard>("Redigér skadested", damageLocationCaseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// Uses the same remedy as ManualDamageLocation and differs only in its text.
        /// </summary>
        public ClientStatusMessage NoMunicipalityInfo(Guid damageLocationCaseCardId)
        {
            return new("Information om skadestedets kommune afventer.",
                new CardCommandRemedy<ClaimsPage, DamageLocationDisplayCard>("Redigér skadested", damageLocationCaseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// Adds a damaged object on ClaimsPage, so no card id is needed.
        /// </summary>
        public ClientStatusMessage NoDamagedObject()
        {
            return new("Information om skade(r) afventer.",
                new PageCommandRemedy<ClaimsPage>("Tilføj skade", x => x.AddDamagedObjectCommand.Execute())
                );
        }

        /// <summary>
        /// The remedy opens the edit command of the LossEventDisplayCard chosen by caseCardId.
        /// </summary>
        public ClientStatusMessage LossEventIsUndeclared(Guid caseCardId)
        {
            return new("Sagen refererer til en uerklæret hændelse.",
                new CardCommandRemedy<ClaimsPage, LossEventDisplayCard>("Redigér hændelse", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// Here caseCardId identifies a LeadInsuranceDisplayCard, not a loss event card.
        /// </summary>
        public ClientStatusMessage InsurancePolicyMissing(Guid caseCardId)
        {
            return new("Policenummer er ikke angivet ved anmeldelsen.",
                new CardCommandRemedy<ClaimsPage, LeadInsuranceDisplayCard>("Redigér forsikringsoplysninger", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// This is the only method with two remedies. The remedy order, loss event first and then
        /// damage location, is the reverse of the parameter order, so server argument 0 feeds the
        /// second remedy and argument 1 the first.
        /// </summary>
        public ClientStatusMessage DamageLocationPostalCodeNotWithinLossEventPostalCodes(Guid damageLocationCaseCardId, Guid lossEventCaseCardId)
        {
            return new("Postnummer for skadested stemmer ikke overens med postnummer for hændelse.",
                new CardCommandRemedy<ClaimsPage, LossEventDisplayCard>("Vælg anden hændelse", lossEventCaseCardId, x => x.EditCommand.Execute()),
                new CardCommandRemedy<ClaimsPage, DamageLocationDisplayCard>("Redigér skadested", damageLocationCaseCardId, x => x.EditCommand.Execute())
                );
        }

        public ClientStatusMessage NoCaseworker()
        {
            return new("Sagen afventer tilknytning af sagsbehandler.",
                new PageCommandRemedy<ParticipantsPage>("Tilføj sagsbehandler", x => x.AddCaseworkerCommand.Execute())
                );
        }

        /// <summary>
        /// Page remedy that adds a local assessor on ParticipantsPage.
        /// </summary>
        public ClientStatusMessage NoLocalAssessor()
        {
            return new("Taksator er ikke tilknyttet.",
                new PageCommandRemedy<ParticipantsPage>("Tilføj taksator", x => x.AddLocalAssessorCommand.Execute())
                );
        }

        /// <summary>
        /// Adds the inspection appointment through AssessmentPage.
        /// </summary>
        public ClientStatusMessage NoInspectionAppointment()
        {
            return new("Besigtigelse er ikke aftalt.",
                new PageCommandRemedy<AssessmentPage>("Tilføj aftale om besigtigelse", x => x.AddInspectionAppointmentCommand.Execute())
              );
        }

        public ClientStatusMessage NoEventReport()
        {
            return new("Hændelsesrapport er ikke udarbejdet.",
                new PageCommandRemedy<AssessmentPage>("Tilføj hændelsesrapport", x => x.AddEventReportCommand.Execute())
                );
        }
     
        /// <summary>
        /// A page remedy still needs the card id, because it is passed to the page method that ties
        /// the new assessment to that damaged object. The title appears only in the text.
        /// </summary>
        public ClientStatusMessage MissingDamageAssessment(Guid caseCardId, string title)
        {
            return new($"Skadesopgørelse er ikke udarbejdet for skade \"{title}\".",
                new PageCommandRemedy<AssessmentPage>("Tilføj skadesopgørelse", x => x.AddDamageAssessmentForDamagedObject(caseCardId))
                );
        }

        /// <summary>
        /// Unlike MissingDamageAssessment, the remedy targets the existing
        /// DamageAssessmentDisplayCard and edits it.
        /// </summary>
        public ClientStatusMessage DamageAssessmentNotCompleted(Guid caseCardId, string title)
        {
            return new($"Skadesopgørelse \"{title}\" er i tilstand kladde.",
                new CardCommandRemedy<AssessmentPage, DamageAssessmentDisplayCard>("Ret skadesopgørelse", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// caseCardId is handed to HearingsPage so the new hearing card is created for that damage
        /// assessment.
        /// </summary>
        public ClientStatusMessage MissingInjuredPartyAssessmentHearingCard(Guid caseCardId, string title)
        {
            return new($"Skadesopgørelse \"{title}\" afventer partshøring.",
                new PageCommandRemedy<HearingsPage>("Tilføj partshøring", x => x.AddInjuredPartyAssessmentHearingCaseCardForDamageAssessment(caseCardId))
                );
        }

        /// <summary>
        /// Edits the existing approval card that holds the rejection.
        /// </summary>
        public ClientStatusMessage InjuredPartyAssessmentHearingApprovalCardRejected(Guid caseCardId, string title)
        {
            return new($"Skadelidte er uenig i skadesopgørelsen for \"{title}\".",
                new CardCommandRemedy<HearingsPage, InjuredPartyAssessmentHearingApprovalDisplayCard>("Redigér svar på partshøring", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// The title goes into the message and is also passed to the page method together with the
        /// hearing card id.
        /// </summary>
        public ClientStatusMessage MissingInjuredPartyAssessmentHearingApprovalCard(Guid caseCardId, string title)
        {
            return new($"Partshøring for \"{title}\" afventer skadelidtes svar.",
                new PageCommandRemedy<HearingsPage>("Tilføj svar på partshøring", x => x.AddInjuredPartyAssessmentHearingApprovalCaseCardForHearing(caseCardId, title))
                );
        }

        /// <summary>
        /// The approval is created on DecisionsPage for the damage assessment given by caseCardId.
        /// </summary>
        public ClientStatusMessage MissingCaseWorkerAssessmentApprovalCard(Guid caseCardId, string title)
        {
            return new($"Skadesopgørelse \"{title}\" afventer sagsbehandlers godkendelse.",
                new PageCommandRemedy<DecisionsPage>("Tilføj godkendelse", x => x.AddCaseWorkerAssessmentApprovalCaseCardForDamageAssessment(caseCardId))
                );
        }

        /// <summary>
        /// Edits the CaseWorkerAssessmentApprovalDisplayCard that is not approved.
        /// </summary>
        public ClientStatusMessage CaseWorkerAssessmentApprovalCardNotApproved(Guid caseCardId, string title)
        {
            return new($"Skadesopgørelse \"{title}\" er ikke godkendt.",
                new CardCommandRemedy<DecisionsPage, CaseWorkerAssessmentApprovalDisplayCard>("Redigér godkendelse", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// The interpolated string has no holes, so the text is constant.
        /// </summary>
        public ClientStatusMessage MissingSupervisoryApprovalCard()
        {
            return new($"Hændelsen afventer godkendelse af sekretariat.",
                new PageCommandRemedy<DecisionsPage>("Tilføj sekretariatsgodkendelse", x => x.AddSupervisoryApprovalCommand.Execute())
                );
        }

        /// <summary>
        /// Edits the existing SupervisoryApprovalDisplayCard rather than adding a new one.
        /// </summary>
        public ClientStatusMessage SupervisoryApprovalCardNotApproved(Guid caseCardId)
        {
            return new($"Hændelsen er ikke godkendt af sekretariat.",
                new CardCommandRemedy<DecisionsPage, SupervisoryApprovalDisplayCard>("Ret sekretariatsgodkendelse", caseCardId, x => x.EditCommand.Execute())
                );
        }

        /// <summary>
        /// The expense is created on ExpensesPage for the damage assessment with the given id.
        /// </summary>
        public ClientStatusMessage MissingExpense(Guid damageAssessmentCaseCardId, string title)
        {
            return new($"Der er ikke oprettet omkostninger til skadesopgørelsen for \"{title}\".",
                new PageCommandRemedy<ExpensesPage>("Tilføj omkostning", x => x.AddExpenseCaseCardForDamageAssessment(damageAssessmentCaseCardId))
                );
        }

        public ClientStatusMessage MissingSiteSurvey()
        {
            return new("Skadestedsundersøgelse afventer aftale.",
                new PageCommandRemedy<AssessmentPage>("Tilføj aftale med skadestedsundersøger", x => x.AddSiteSurveyCommand.Execute())
                );
        }

        /// <summary>
        /// Uses the page-level add command, without linking to a damaged object as
        /// MissingDamageAssessment does.
        /// </summary>
        public ClientStatusMessage FirstDamageAssessmentBeforeDeadline()
        {
            return new("Første skadesopgørelse er ikke udarbejdet.",
                new PageCommandRemedy<AssessmentPage>("Tilføj skadesopgørelse", x => x.AddDamageAssessmentCommand.Execute())
                );
        }

        /// <summary>
        /// The card action is Reimburse rather than EditCommand.
        /// </summary>
        public ClientStatusMessage MissingReimbursements(Guid caseCardId, string title)
        {
            return new($"Udbetaling af omkostning \"{title}\" anviser ikke alle linjer.",
                new CardCommandRemedy<ExpensesPage, ExpenseDisplayCard>("Anvis til udbetaling", caseCardId, x => x.Reimburse())
                );
        }

        public ClientStatusMessage MissingFeeCaseFile()
        {
            return new("Der er ikke anmodet om godtgørelse for sagshåndtering.",
                new PageCommandRemedy<FeesPage>("Anmod om godtgørelse", x => x.AddFeeCaseFileCommand.Execute())
                );
        }

        /// <summary>
        /// The date reaches this method through DateTimeOffset.Parse in ClientStatusMessageService
        /// and is shown through Shared.DisplayDateExtensions.ToSytenexDate.
        /// </summary>
        public ClientStatusMessage MissingFeeReview(Guid reviewCaseCardId, DateTimeOffset reviewStartDate)
        {
            return new($"Der er ikke anmodet om godtgørelse for tilsynet {Shared.DisplayDateExtensions.ToSytenexDate(reviewStartDate)}.",
                new PageCommandRemedy<FeesPage>("Anmod om godtgørelse", x => x.AddFeeReviewForReview(reviewCaseCardId))
                );
        }

        /// <summary>
        /// The second argument is an external case file number used only in the text. The card id
        /// selects the ComplaintDisplayCard to edit.
        /// </summary>
        public ClientStatusMessage MissingComplaintEndDate(Guid complaintCaseCardId, string externalCaseFileNumber)
        {
            return new($"Klage med eksternt sagsnummer \"{externalCaseFileNumber}\" er ikke afsluttet.",
                new CardCommandRemedy<ComplaintsPage, ComplaintDisplayCard>("Angiv dato for afslutning", complaintCaseCardId, x => x.EditCommand.Execute())
                 );
        }

        public ClientStatusMessage MissingFeeCaseFileApproval()
        {
            return new("Godtgørelsesanmodning for sagshåndtering mangler godkendelse.",
                new PageCommandRemedy<FeesPage>("Tilføj godkendelse", x => x.AddFeeCaseFileApprovalCommand.Execute())
                );
        }

        /// <summary>
        /// The remedy passes the fee card id to FeesPage so the approval is linked to that request,
        /// while the date only labels the text.
        /// </summary>
        public ClientStatusMessage MissingFeeLocalAssessorApproval(Guid feeLocalAssessorCaseCardId, DateTimeOffset assessmentDate)
        {
            return new($"Godtgørelsesanmodning for taksation {Shared.DisplayDateExtensions.ToSytenexDate(assessmentDate)} mangler godkendelse.",
                new PageCommandRemedy<FeesPage>("Tilføj godkendelse", x => x.AddFeeLocalAssessorApprovalForFeeLocalAssessor(feeLocalAssessorCaseCardId))
                );
        }

        /// <summary>
        /// Same shape as MissingFeeLocalAssessorApproval, but for a fee review card.
        /// </summary>
        public ClientStatusMessage MissingFeeReviewApproval(Guid feeReviewCaseCardId, DateTimeOffset reviewStartDate)
        {
            return new($"Godtgørelsesanmodning for tilsyn {Shared.DisplayDateExtensions.ToSytenexDate(reviewStartDate)} mangler godkendelse.",
                new PageCommandRemedy<FeesPage>("Tilføj godkendelse", x => x.AddFeeReviewApprovalForFeeReview(feeReviewCaseCardId))
                );
        }

        public ClientStatusMessage MissingFeeSiteSurvey()
        {
            return new("Der er ikke anmodet om godtgørelse for skadestedsundersøgelse.",
                new PageCommandRemedy<FeesPage>("Anmod om godtgørelse", x => x.AddFeeSiteSurveyCommand.Execute())
                );
        }

        /// <summary>
        /// Parameterless, so the approval is added through a page-level command.
        /// </summary>
        public ClientStatusMessage MissingFeeSiteSurveyApproval()
        {
            return new("Godtgørelsesanmodning for skadestedsundersøgelse mangler godkendelse.",
                new PageCommandRemedy<FeesPage>("Tilføj godkendelse", x => x.AddFeeSiteSurveyApprovalCommand.Execute())
                );
        }

        /// <summary>
        /// The card action is Approve on the CreditorDisplayCard, and the creditor name appears
        /// only in the text.
        /// </summary>
        public ClientStatusMessage MissingCreditorApproval(Guid caseCardId, string creditorName)
        {
            return new($"Kreditor \"{creditorName}\" afventer godkendelse af sagsbehandler.",
                new CardCommandRemedy<ParticipantsPage, CreditorDisplayCard>("Godkend kreditor", caseCardId, x => x.Approve())
                );
        }

        /// <summary>
        /// The approval on DispensationsPage is created for the request card given by its id.
        /// </summary>
        public ClientStatusMessage MissingDispensationApproval(Guid dispensationRequestCaseCardId, string title)
        {
            return new($"Anmodning om dispensation \"{title}\" afventer godkendelse.",
                new PageCommandRemedy<DispensationsPage>("Tilføj godkendelse", x => x.AddDispensationApprovalForDispensationRequest(dispensationRequestCaseCardId))
                );
        }
    }
}
