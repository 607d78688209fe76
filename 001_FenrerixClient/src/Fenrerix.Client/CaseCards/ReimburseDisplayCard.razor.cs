/*
 * Drives a card that displays a reimbursement case card and lets it be cancelled. On every
 * parameter update it finds the card's creditor in the case file and collects the expense cards
 * its expense items refer to. It takes a VAT label from the damage assessment of the first of
 * those expense cards. It then decides whether cancelling is allowed and which warning to show.
 * Cancelling deletes the card through the injected CRUD API.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.CaseCards;

public partial class ReimburseDisplayCard : CaseCardComponent<ReimburseCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<ReimburseCaseCardModel> ReimburseCrudApi { get; set; } = null!;

    [Inject]
    private ICaseFileService CaseFileService { get; set; } = null!;

    private readonly List<ExpenseCaseCardModel> _expenseCards = new List<ExpenseCaseCardModel>();
    /// <summary>
    /// Initial VAT label, shown until an expense card supplies the VAT state.
    /// </summary>
    private string _vatString = "Ikke tilgængelig";
    private CreditorModel? _creditor;
    private bool _disableDelete;
    private string? _deleteWarningText;

    protected override void OnParametersSet()
    {
        // Yields null when no creditor matches the card's creditor id, and throws if several
        // match.
        _creditor = CaseFile.CreditorList.SingleOrDefault(x => x.CreditorCaseCardId == CaseCard.CreditorId);

        // Distinct collapses expense items that point at the same expense card, and the reused
        // list is emptied before refilling so repeated parameter updates don't pile up duplicates.
        var expenseCaseCardIds = CaseCard.ExpenseItems.Select(x => x.ExpenseCaseCardId).Distinct();
        _expenseCards.Clear();
        _expenseCards.AddRange(CaseFile.ExpenseCaseCards.Where(x => expenseCaseCardIds.Contains(x.CaseCardId)));
        if (_expenseCards.Any())
        {
            // Only the first expense card's assessment decides the VAT label; this throws if its
            // assessment id is null or not exactly one assessment matches.
            var damageAssessmentCaseCardModel = CaseFile.DamageAssessmentCaseCards.Single(x => x.CaseCardId == _expenseCards.First().DamageAssessmentCaseCardId!.Value);
            _vatString = damageAssessmentCaseCardModel.VatIncluded!.Value ? "Inklusive" : "Eksklusive";
        }

        // Reset on every update so an earlier state doesn't carry over, and a closed case is
        // checked before submission.
        _disableDelete = false;
        _deleteWarningText = "Hvis du annullerer denne udbetalingsanvisning bliver erstatningen ikke sendt til udbetaling til kreditor.";
        if(CaseFile.CaseClosed)
        {
            _disableDelete = true;
            _deleteWarningText = "Sagen er afsluttet. Der kan ikke ændres eller slettes udbetalingsanvisninger.";
        }
        else if (CaseCard.SubmittedForPaymentAt != null)
        {
            // already submitted for payment, so we can't delete it.
            _disableDelete = true;
            _deleteWarningText = "Denne udbetalingsanvisning kan ikke annulleres, da den er sendt til udbetaling.";
        }

        base.OnParametersSet();
    }

    private async Task CancelPayment()
    {
        // Only the server-side delete is done here; no local field is changed afterwards.
        await ReimburseCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
