/*
 * Derives a case file's outstanding items from its case cards and keeps the stored rows in step
 * through the repository. Compute walks the claim, the parties and the assessment. It then follows
 * each damage assessment through its chain of hearing, the injured party's answer, caseworker
 * approval and expense, and ends with the supervision, dispensation and complaint decisions. Each
 * missing or pending step appends one message whose rank is its position in that walk. Refresh
 * matches the computed list against the stored messages with StatusMessage's equality: unmatched
 * stored rows are removed, matched rows take the computed values, new messages are added, and
 * saving is left to the caller. ToModel turns a stored message into the client model.
 */
using System.Text.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The outstanding items ("Udeståender") of a case file: worked out from its case cards, and stored per case file so that
/// the case list can search on them. Each message names the client's text and remedy (a public method of
/// <see cref="ClientStatusMessages"/>) with that method's arguments, the card type whose page shows it, the roles that
/// read it and the role whose task it is (the role the domain lets change that card).
/// </summary>
public class StatusMessageService(IStatusMessageRepository repository)
{
    /// <summary>
    /// A flags combination of the three staff roles. Every message below is readable by Staff, with
    /// the assessor or the injured party added where the task is theirs.
    /// </summary>
    private const CaseFileRole Staff = CaseFileRole.Caseworker | CaseFileRole.SuperVisor | CaseFileRole.Administrator;

    /// <summary>
    /// Works out the case file's messages and stages them in place of the stored ones (the caller saves).
    /// A message that stays keeps its row.
    /// </summary>
    public IReadOnlyList<StatusMessage> Refresh(CaseFile caseFile)
    {
        var messages = Compute(caseFile);
        var stored = repository.GetForCaseFile(caseFile.CaseFileId).ToList();
        // Stored rows with no equal among the computed messages are removed. ToList fixes that set
        // before it is handed to the repository.
        repository.RemoveRange(stored.Where(x => !messages.Contains(x)).ToList());
        foreach (var kept in stored.Where(messages.Contains))
        {
            // Single throws if more than one computed message equals the same stored row, so
            // Compute must not yield two messages that are equal under that equality.
            var message = messages.Single(x => x.Equals(kept));
            // The kept row takes the freshly computed values. For example, its Rank moves up by
            // one when an earlier message disappears.
            kept.ParametersJson = message.ParametersJson;
            kept.CaseCardType = message.CaseCardType;
            kept.ReadCaseFileRole = message.ReadCaseFileRole;
            kept.ResponsibleCaseFileRole = message.ResponsibleCaseFileRole;
            kept.Rank = message.Rank;
        }
        // Only computed messages with no equal stored row become new rows.
        repository.AddRange(messages.Where(x => !stored.Contains(x)).ToList());
        // Returns the computed instances, not the stored rows that were updated.
        return messages;
    }

    /// <summary>
    /// The parameters come back as JSON elements because their original types are not stored; a
    /// stored JSON null gives an empty list.
    /// </summary>
    public static StatusMessageModel ToModel(StatusMessage message) => new(
        message.MethodName,
        JsonSerializer.Deserialize<IList<JsonElement>>(message.ParametersJson) ?? [],
        message.CaseCardType,
        message.ReadCaseFileRole,
        message.ResponsibleCaseFileRole,
        message.Deadline,
        message.Rank);

    /// <summary>
    /// The case file's outstanding items, in the order a case is handled. A closed case has none.
    /// The case file comes with all its cards and a declared loss event with its <see cref="LossEvent"/>.
    /// </summary>
    public static IReadOnlyList<StatusMessage> Compute(CaseFile caseFile)
    {
        var messages = new List<StatusMessage>();
        // A closed case yields no messages, so Refresh removes every stored message of a closed
        // case.
        if (caseFile.CaseClosed)
            return messages;

        // The rank is messages.Count + 1 taken before the add, so the first message gets rank 1
        // and ranks follow the order of the checks below.
        void Add(string methodName, CaseCardType caseCardType, CaseFileRole read, CaseFileRole responsible, params object[] parameters)
            => messages.Add(new StatusMessage(caseFile.CaseFileId, methodName, parameters, messages.Count + 1)
                .For(caseCardType).ReadRole(read).ResponsibleRole(responsible));

        const CaseFileRole caseworker = CaseFileRole.Caseworker;
        const CaseFileRole assessor = CaseFileRole.LocalAssessor;

        // The claim.
        var lossEvent = caseFile.LossEventCaseCard;
        var location = caseFile.DamageLocationCaseCard;
        var insurance = caseFile.LeadInsuranceCaseCard;
        // A message about a missing card carries no parameters; a message about an existing card
        // passes that card's CaseCardId first.
        if (caseFile.InjuredPartyCaseCard == null)
            Add(nameof(ClientStatusMessages.NoInjuredParty), CaseCardType.InjuredParty, Staff, caseworker);
        if (location == null)
            Add(nameof(ClientStatusMessages.NoDamageLocation), CaseCardType.DamageLocation, Staff, caseworker);
        else
        {
            // Runs only when a location card exists, and both checks can fire for the same card.
            if (location.AccessAddressId == null)
                Add(nameof(ClientStatusMessages.ManualDamageLocation), CaseCardType.DamageLocation, Staff, caseworker, location.CaseCardId);
            if (string.IsNullOrWhiteSpace(location.MunicipalityCode))
                Add(nameof(ClientStatusMessages.NoMunicipalityInfo), CaseCardType.DamageLocation, Staff, caseworker, location.CaseCardId);
        }
        // One message for the whole case when there is no damaged object, not one per missing
        // object.
        if (caseFile.DamagedObjectCaseCards.Count == 0)
            Add(nameof(ClientStatusMessages.NoDamagedObject), CaseCardType.DamagedObject, Staff, caseworker);
        // The property pattern is false for a null card, so a case without a loss event card gets
        // no message here.
        if (lossEvent is { IsDeclared: false })
            Add(nameof(ClientStatusMessages.LossEventIsUndeclared), CaseCardType.LossEvent, Staff, caseworker, lossEvent.CaseCardId);
        if (insurance != null && string.IsNullOrWhiteSpace(insurance.InsurancePolicyNumber))
            Add(nameof(ClientStatusMessages.InsurancePolicyMissing), CaseCardType.LeadInsurance, Staff, caseworker, insurance.CaseCardId);
        // Needs a declared loss event with its LossEvent loaded and a postal code on the location;
        // otherwise the postal-code check is skipped. Both card ids are passed.
        if (lossEvent is { IsDeclared: true, LossEvent: { } declared } && location?.PostalCode != null
            && !declared.IsZipCodeWithinAffectedZipCodes(location.PostalCode))
            Add(nameof(ClientStatusMessages.DamageLocationPostalCodeNotWithinLossEventPostalCodes), CaseCardType.DamageLocation, Staff, caseworker,
                location.CaseCardId, lossEvent.CaseCardId);

        // The parties.
        if (caseFile.CaseworkerCaseCard == null)
            Add(nameof(ClientStatusMessages.NoCaseworker), CaseCardType.Caseworker, Staff, caseworker);
        // NoLocalAssessor is raised only once a caseworker card exists; without one, only
        // NoCaseworker appears.
        var assessorAppointed = caseFile.LocalAssessorCaseCards.Count > 0;
        if (!assessorAppointed && caseFile.CaseworkerCaseCard != null)
            Add(nameof(ClientStatusMessages.NoLocalAssessor), CaseCardType.LocalAssessor, Staff, caseworker);
        // One message per creditor that is not deactivated and has no approved transaction; a
        // missing name is passed as an empty string.
        foreach (var creditor in caseFile.CreditorCaseCards.Where(x => x.ApprovedTransactionId == null && !x.IsDeactivated))
            Add(nameof(ClientStatusMessages.MissingCreditorApproval), CaseCardType.Creditor, Staff, caseworker, creditor.CaseCardId, creditor.Name ?? "");

        // The assessment, by the appointed local assessor.
        if (assessorAppointed)
        {
            // Runs only while an assessor is appointed. These steps are the assessor's task and
            // are readable by the assessor as well as staff.
            if (caseFile.InspectionAppointmentCaseCard == null)
                Add(nameof(ClientStatusMessages.NoInspectionAppointment), CaseCardType.InspectionAppointment, Staff | assessor, assessor);
            // A loss event type with no report card gives null and skips this check. Otherwise any
            // card of the report's type satisfies it.
            if (EventReportType(caseFile.LossEventType) is { } reportType && !caseFile.CaseCards.Any(x => x.GetCaseCardType() == reportType))
                Add(nameof(ClientStatusMessages.NoEventReport), reportType, Staff | assessor, assessor);
            // One message per damaged object that no damage assessment refers to.
            foreach (var damagedObject in caseFile.DamagedObjectCaseCards
                         .Where(x => caseFile.DamageAssessmentCaseCards.All(a => a.DamagedObjectCaseCardId != x.CaseCardId)))
                Add(nameof(ClientStatusMessages.MissingDamageAssessment), CaseCardType.DamageAssessment, Staff | assessor, assessor,
                    damagedObject.CaseCardId, damagedObject.Title ?? "");
        }

        // Each assessment: completed, heard by the injured party, approved by the caseworker, and its expenses.
        foreach (var assessment in caseFile.DamageAssessmentCaseCards)
        {
            // The title falls back to an empty string when the assessed object's card is not among
            // the damaged objects.
            var title = caseFile.DamagedObjectCaseCards.FirstOrDefault(x => x.CaseCardId == assessment.DamagedObjectCaseCardId)?.Title ?? "";
            // Each assessment reports only its first unmet step, hence the continue after each
            // step. For example, an uncompleted assessment never also reports a missing hearing.
            if (!assessment.IsCompleted)
            {
                Add(nameof(ClientStatusMessages.DamageAssessmentNotCompleted), CaseCardType.DamageAssessment, Staff | assessor, assessor,
                    assessment.CaseCardId, title);
                continue;
            }
            // With several hearings for one assessment, only the first one found is followed.
            var hearing = caseFile.InjuredPartyAssessmentHearingCaseCards.FirstOrDefault(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId);
            if (hearing == null)
            {
                Add(nameof(ClientStatusMessages.MissingInjuredPartyAssessmentHearingCard), CaseCardType.InjuredPartyAssessmentHearing, Staff, caseworker,
                    assessment.CaseCardId, title);
                continue;
            }
            var answer = caseFile.InjuredPartyAssessmentHearingApprovalCaseCards
                .FirstOrDefault(x => x.InjuredPartyAssessmentHearingCaseCardId == hearing.CaseCardId);
            if (answer == null)
            {
                // The only step that is the injured party's task, and the only message the injured
                // party may read.
                Add(nameof(ClientStatusMessages.MissingInjuredPartyAssessmentHearingApprovalCard), CaseCardType.InjuredPartyAssessmentHearingApproval,
                    Staff | CaseFileRole.InjuredParty, CaseFileRole.InjuredParty, hearing.CaseCardId, title);
                continue;
            }
            // A rejected answer is handed to the caseworker and stops the later steps for this
            // assessment.
            if (!answer.IsApproved)
            {
                Add(nameof(ClientStatusMessages.InjuredPartyAssessmentHearingApprovalCardRejected), CaseCardType.InjuredPartyAssessmentHearingApproval,
                    Staff, caseworker, answer.CaseCardId, title);
                continue;
            }
            // After the caseworker's approval, an expense referring to the assessment is the last
            // step. An approved assessment that has an expense yields no message.
            var approval = caseFile.CaseWorkerAssessmentApprovalCaseCards.FirstOrDefault(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId);
            if (approval == null)
                Add(nameof(ClientStatusMessages.MissingCaseWorkerAssessmentApprovalCard), CaseCardType.CaseWorkerAssessmentApproval, Staff, caseworker,
                    assessment.CaseCardId, title);
            else if (!approval.IsApproved)
                Add(nameof(ClientStatusMessages.CaseWorkerAssessmentApprovalCardNotApproved), CaseCardType.CaseWorkerAssessmentApproval, Staff, caseworker,
                    approval.CaseCardId, title);
            else if (caseFile.ExpenseCaseCards.All(x => x.DamageAssessmentCaseCardId != assessment.CaseCardId))
                Add(nameof(ClientStatusMessages.MissingExpense), CaseCardType.Expense, Staff, caseworker, assessment.CaseCardId, title);
        }

        // The decisions of the supervision and the secretariat.
        if (caseFile.IsSupervisorApprovalRequired)
        {
            // Checked only when the case requires supervisor approval; both a missing card and an
            // unapproved card are the supervisor's task.
            if (caseFile.SupervisoryApprovalCaseCard == null)
                Add(nameof(ClientStatusMessages.MissingSupervisoryApprovalCard), CaseCardType.SupervisoryApproval, Staff, CaseFileRole.SuperVisor);
            else if (!caseFile.SupervisoryApprovalCaseCard.IsApproved)
                Add(nameof(ClientStatusMessages.SupervisoryApprovalCardNotApproved), CaseCardType.SupervisoryApproval, Staff, CaseFileRole.SuperVisor,
                    caseFile.SupervisoryApprovalCaseCard.CaseCardId);
        }
        // A dispensation request stays outstanding until some approval card refers to it; the code
        // checks only the reference, not the decision.
        foreach (var request in caseFile.DispensationRequestCaseCards
                     .Where(x => caseFile.DispensationApprovalCaseCards.All(a => a.RequestCaseCardId != x.CaseCardId)))
            Add(nameof(ClientStatusMessages.MissingDispensationApproval), CaseCardType.DispensationApproval, Staff, CaseFileRole.Administrator,
                request.CaseCardId, request.Title ?? "");
        // A complaint without an end is the administrator's task; a missing external case number
        // is passed as an empty string.
        foreach (var complaint in caseFile.ComplaintCaseCards.Where(x => x.ComplaintEnd == null))
            Add(nameof(ClientStatusMessages.MissingComplaintEndDate), CaseCardType.Complaint, Staff, CaseFileRole.Administrator,
                complaint.CaseCardId, complaint.ExternalCaseFileNumber ?? "");

        return messages;
    }

    /// <summary>
    /// The event report card for the loss event type.
    /// </summary>
    private static CaseCardType? EventReportType(LossEventType lossEventType) => lossEventType switch
    {
        LossEventType.StormSurge => CaseCardType.StormSurgeEventReport,
        LossEventType.Flood => CaseCardType.FloodEventReport,
        LossEventType.Drought => CaseCardType.DroughtEventReport,
        LossEventType.Terror => CaseCardType.TerrorEventReport,
        _ => null
    };
}
