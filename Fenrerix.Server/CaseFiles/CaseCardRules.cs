/*
 * Decides from the case file's own cards whether adding, changing or deleting a card is refused,
 * and answers a Danish refusal text or null. Each method first checks a closed case against the
 * card types CaseCardTypes still lets change when closed. It then looks on the same case file for
 * other cards that point at this card by id. RefusalToDelete is async only because a payout card's
 * DeletionIsValid is awaited.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// Why a card may not be changed or deleted just now, beyond the user's case-file role: a closed case, a creditor that
/// is approved or deactivated, an assessment that is approved or that others build on, a payout that has been sent.
/// The texts are the client's own, shown on the disabled buttons. Null when nothing stands in the way.
/// </summary>
public static class CaseCardRules
{
    public const string CaseClosed = "Sagen er afsluttet og kan ikke ændres.";

    /// <summary>Asked before the new card hangs on the case file.</summary>
    public static string? RefusalToAdd(Type cardType, CaseFile caseFile)
    {
        if (caseFile.CaseClosed && !CaseCardTypes.MayChangeWhenClosed(cardType))
            return CaseClosed;
        // IsSingle holds when the case file's property for the type is the card type itself rather
        // than a list, so a second card of such a type is refused once any exists.
        if (CaseCardTypes.IsSingle(cardType) && CaseCardTypes.CardsOf(caseFile, cardType).Any())
            return "Sagen har allerede et kort af denne type.";
        return null;
    }

    public static string? RefusalToModify(CaseCard card, CaseFile caseFile)
    {
        if (caseFile.CaseClosed && !CaseCardTypes.MayChangeWhenClosed(card.GetType()))
            return CaseClosed;
        switch (card)
        {
            // Deactivation is tested before approval, so a creditor that is both gets the
            // deactivated text.
            case CreditorCaseCard { IsDeactivated: true }:
                return "Kreditoren er deaktiveret og kan derfor ikke redigeres.";
            case CreditorCaseCard creditor when creditor.IsApproved():
                return "Kreditoren er godkendt og kan derfor ikke redigeres.";
            case DamageAssessmentCaseCard assessment:
                var byCaseworker = caseFile.CaseWorkerAssessmentApprovalCaseCards
                    .Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId && x.IsApproved);
                // Injured-party approvals point at a hearing, not at the assessment, so the ids of
                // this assessment's hearings are gathered first.
                var hearings = caseFile.InjuredPartyAssessmentHearingCaseCards
                    .Where(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId).Select(x => (Guid?)x.CaseCardId).ToList();
                var byInjuredParty = caseFile.InjuredPartyAssessmentHearingApprovalCaseCards
                    .Any(x => hearings.Contains(x.InjuredPartyAssessmentHearingCaseCardId) && x.IsApproved);
                // Only approval cards with IsApproved count. For example, an approved caseworker
                // approval and no approved hearing give (true, false) and the caseworker text;
                // with neither, editing is allowed.
                return (byCaseworker, byInjuredParty) switch
                {
                    (true, true) => "Skadesopgørelsen er godkendt af sagsbehandler og skadelidte og kan derfor ikke redigeres.",
                    (true, false) => "Skadesopgørelsen er godkendt af sagsbehandler og kan derfor ikke redigeres.",
                    (false, true) => "Skadesopgørelsen er godkendt af skadelidte og kan derfor ikke redigeres.",
                    _ => null
                };
        }
        // Card types not named in the switch are only stopped by a closed case.
        return null;
    }

    public static async Task<string?> RefusalToDelete(CaseCard card, CaseFile caseFile)
    {
        // Payout cards are not among the types changeable when closed, so without this line they
        // would get the general closed-case text instead of the payout one.
        if (card is ReimburseCaseCard && caseFile.CaseClosed)
            return "Sagen er afsluttet. Der kan ikke ændres eller slettes udbetalingsanvisninger.";
        if (caseFile.CaseClosed && !CaseCardTypes.MayChangeWhenClosed(card.GetType()))
            return CaseClosed;
        switch (card)
        {
            case DamagedObjectCaseCard damagedObject
                when caseFile.DamageAssessmentCaseCards.Any(x => x.DamagedObjectCaseCardId == damagedObject.CaseCardId):
                return "Skaden kan ikke slettes, da der findes en skadesopgørelse for den.";
            case CreditorCaseCard creditor when caseFile.ExpenseCaseCards.Any(x => x.CreditorCaseCardId == creditor.CaseCardId):
                return "Kreditoren kan ikke slettes, da denne er tilknyttet en eller flere omkostninger.";
            case ExpenseCaseCard expense when caseFile.ReimburseCaseCards.Any(r => r.ExpenseItems.Any(i => i.ExpenseCaseCardId == expense.CaseCardId)):
                return "Omkostningen kan ikke slettes, da der allerede er anvist udbetaling af erstatning for en eller flere af omkostningsposterne.";
            // The guard runs, and the await happens, only when the card is a payout card.
            case ReimburseCaseCard reimburse when !await reimburse.DeletionIsValid():
                return "Denne udbetalingsanvisning kan ikke annulleres, da den er sendt til udbetaling.";
            case DamageAssessmentCaseCard assessment:
                // Every blocker is gathered rather than stopping at the first. Two reasons give
                // "Skadesopgørelsen kan ikke slettes: skadesopgørelsen er i partshøring, der
                // findes en sagsbehandlers godkendelse for skadesopgørelsen." Any hearing or
                // approval card blocks deletion, approved or not, unlike RefusalToModify.
                var reasons = new List<string>();
                if (caseFile.InjuredPartyAssessmentHearingCaseCards.Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId))
                    reasons.Add("skadesopgørelsen er i partshøring");
                if (caseFile.CaseWorkerAssessmentApprovalCaseCards.Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId))
                    reasons.Add("der findes en sagsbehandlers godkendelse for skadesopgørelsen");
                if (caseFile.ExpenseCaseCards.Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId))
                    reasons.Add("der findes en eller flere omkostninger for skadesopgørelsen");
                if (caseFile.FeeLocalAssessorCaseCards.Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId))
                    reasons.Add("der er anmodet om godtgørelse til taksatoren for skadesopgørelsen");
                return reasons.Count == 0 ? null : $"Skadesopgørelsen kan ikke slettes: {string.Join(", ", reasons)}.";
        }
        return null;
    }
}
