using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;

namespace Fenrerix.Server.Letters;

/// <summary>
/// The letter stored when a card whose form previews one is saved, as the forms' footers promise: on adding a
/// caseworker (receipt), an injured-party hearing, an assessment approval or a case completion; on changing an
/// assessment approval; and on changing a case completion's status. Called by the case-card endpoints before they
/// save; the letter is saved with the card. A reimbursement's letter is stored when its batch is transferred
/// (AccountingBatches.TransferAsync).
/// </summary>
public static class LetterOnSave
{
    public static async Task Store(IServiceProvider services, CaseFile caseFile, CaseCard card, CaseCardModel model, bool added)
    {
        if (LetterContent.TypeOf(model) == null || model is ReimburseCaseCardModel)
            return;
        var db = services.GetRequiredService<FenrerixDbContext>();
        if (!added && card is not CaseWorkerAssessmentApprovalCaseCard
                   && !(card is CaseCompletionCaseCard && StatusChanged(db, card)))
            return;
        var user = await services.GetRequiredService<CurrentUser>().GetUserAsync();
        await ActivatorUtilities.GetServiceOrCreateInstance<LetterWriter>(services)
            .Store(caseFile, model, user?.GetUserName() ?? "");
    }

    private static bool StatusChanged(FenrerixDbContext db, CaseCard card)
    {
        var status = db.Entry(card).Property(nameof(CaseCompletionCaseCard.Status));
        return !Equals(status.OriginalValue, status.CurrentValue);
    }
}
