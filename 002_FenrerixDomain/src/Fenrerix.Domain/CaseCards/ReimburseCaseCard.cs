using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

/// <summary>
/// Reimbursement case card.
/// </summary>
[CaseCardType(CaseCardType.Reimburse)]
public class ReimburseCaseCard : CaseCard
{
    /// <summary>
    /// The timestamp of when the case card was registered.
    /// </summary>
    public DateTimeOffset RegisteredAt { get; set; }

    /// <summary>
    /// The total loss amount to reimburse for.
    /// </summary>
    public decimal LossAmount
    {
        // Derived from the items, never stored. Items of 1200 and 800 give 2000, and a card with
        // no items gives 0.
        get => ExpenseItems.Sum(x => x.ExpenseAmount);
    }

    /// <summary>
    /// Amount to reimburse, excluding deductible and NDR overwrite.
    /// </summary>
    public decimal ReimburseAmount { get; set; }

    /// <summary>
    /// The type of damage the expense has been incurred because of.
    /// Not the same as the case file damage type, which is the primary damage type of the loss event.
    /// </summary>
    public DamageType DamageType { get; set; }

    /// <summary>
    /// The case card ID of the recipient of the payment.
    /// This is either an injured party or a creditor case card.
    /// </summary>
    public Guid CreditorId
    {
        // Resolved by GetCreditor, which accepts only an injured party or creditor case card on
        // the same case file.
        get; set;
    }

    /// <summary>
    /// The case card header.
    /// </summary>
    public override string CaseCardHeader =>
        $"{EnumHelper.GetDisplayName(GetCaseCardType())}: {CaseFile.ExpenseCaseCards.SingleOrDefault(x => x.CaseCardId == ExpenseItems.First().ExpenseCaseCardId)?.Title}";

    /// <summary>
    /// Authorization check for reading reimburse case cards.
    /// </summary>
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        => CaseFile.ExpenseCaseCards.Single(x => x.CaseCardId == ExpenseItems.First().ExpenseCaseCardId).IsAuthorizedToRead(caseFileRole);

    /// <summary>
    /// Authorization check for modifying reimburse case cards.
    /// Reimbursement case cards are immutable.
    /// </summary>
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        => false;

    /// <summary>
    /// Authorization check for deleting reimburse case cards.
    /// </summary>
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        => caseFileRole == CaseFileRole.Caseworker;

    /// <summary>
    /// Reimbursement cards take no attachments.
    /// </summary>
    public override bool AllowAttachments() => false;

    /// <summary>
    /// The header and read check both use the first item's ExpenseCaseCardId. A card with no items
    /// makes them throw from First(), and read access follows whatever expense card that first item
    /// belongs to.
    /// </summary>
    public ICollection<ReimburseExpenseItem> ExpenseItems { get; set; } = new List<ReimburseExpenseItem>();

    /// <summary>
    /// If set to false, calculations will not enforce minimum deductible.
    /// </summary>
    public bool EnforceMinimumDeductible
    {
        // A bool defaults to false, so a new card does not enforce the minimum deductible unless
        // this is set.
        get; set;
    }

    /// <summary>
    /// Current reimbursement status.
    /// </summary>
    public PaymentStatus PaymentStatus
    {
        get; set;
    }

    /// <summary>
    /// Checks if a user is authorized to create a new reimbursement case card.
    /// </summary>
    public static Task<bool> IsAuthorizedToCreateAsync(Guid caseFileId, CaseFileRole userCaseFileRole)
    {
        // Only caseworkers may create. The case file ID plays no part in the decision.
        return Task.FromResult(userCaseFileRole == CaseFileRole.Caseworker);
    }

    /// <summary>
    /// Checks if a user is authorized to modify this reimbursement case card.
    /// Reimbursement case cards are immutable.
    /// </summary>
    public Task<bool> IsAuthorizedToModifyAsync(CaseFileRole userCaseFileRole)
        => Task.FromResult(IsAuthorizedToModify(userCaseFileRole));

    /// <summary>
    /// Checks if a user is authorized to delete an existing reimbursement case card.
    /// </summary>
    public Task<bool> IsAuthorizedToDeleteAsync(CaseFileRole userCaseFileRole) => Task.FromResult(IsAuthorizedToDelete(userCaseFileRole));

    /// <summary>
    /// Checks if the reimbursement case card can be deleted.
    /// </summary>
    /// <returns>True if the reimbursement case card may be deleted, otherwise false.</returns>
    public Task<bool> DeletionIsValid()
        => Task.FromResult(!CaseFile.AccountingTransactions.Any(x => x.BatchId != null && x.Entries.OfType<PaymentAccountingTransactionEntry>().Any(y => y.ReimburseCaseCardId == CaseCardId)));

    /// <summary>
    /// Deletes all related accounting transactions that have not been posted to the accounting system yet.
    /// </summary>
    public override Task OnDelete()
    {
        // Matches every transaction with a payment entry for this card, whatever its BatchId.
        // DeletionIsValid is what returns false while any such transaction has a BatchId. ToList
        // takes a snapshot so removing from the collection doesn't break the enumeration.
        foreach (var accountingTransaction in CaseFile.AccountingTransactions.Where(x => x.Entries.OfType<PaymentAccountingTransactionEntry>()
                     .Any(o => o.ReimburseCaseCardId == CaseCardId)).ToList())
        {
            // Removes the transaction from the case file's collection.
            CaseFile.AccountingTransactions.Remove(accountingTransaction);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads the case card via <see cref="CreditorId"/> and returns a
    /// <see cref="Creditor"/> representation of it.
    /// </summary>
    /// <returns>The loaded Creditor instance.</returns>
    public Creditor GetCreditor()
    {
        // Throws InvalidOperationException when no case card on the case file has CreditorId.
        var case_card = CaseFile.CaseCards.SingleOrThrow(x => x.CaseCardId == CreditorId,
            () => new InvalidOperationException($"No creditor case card with ID {CreditorId} was found"));
        switch (case_card)
        {
            // Injured parties are always treated as domestic, and their Cpr and Cvr are copied
            // unchanged.
            case InjuredPartyCaseCard ipc:
                return new Creditor
                {
                    Cpr = ipc.Cpr,
                    Cvr = ipc.Cvr,
                    IsForeign = false,
                    Name = ipc.Name
                };
            // A foreign creditor gets null Cpr and Cvr even when values are stored on the card.
            case CreditorCaseCard cc:
                return new Creditor
                {
                    Cpr = cc.IsForeign ? null : cc.Cpr,
                    Cvr = cc.IsForeign ? null : cc.Cvr,
                    IsForeign = cc.IsForeign,
                    Name = cc.Name
                };
            // Any other case card type under CreditorId is rejected.
            default:
                throw new InvalidOperationException($"The case card identified by {CreditorId} is not an injured party or creditor case card.");
        }
    }
}

/// <summary>
/// One line of a reimbursement, pointing at an expense item on an expense case card. Its
/// ExpenseAmount feeds ReimburseCaseCard.LossAmount.
/// </summary>
public class ReimburseExpenseItem
{
    public Guid CaseFileId
    {
        get; set;
    }
    public Guid CaseCardId
    {
        get; set;
    }
    public Guid ReimburseItemId
    {
        get; set;
    }
    public Guid ExpenseCaseCardId
    {
        get; set;
    }
    public Guid ExpenseItemId
    {
        get; set;
    }

    /// <summary>
    /// At most 30 characters, and empty by default.
    /// </summary>
    [StringLength(30)]
    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// AllowEmptyStrings lets an empty description validate while null still fails. At most 80
    /// characters.
    /// </summary>
    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;
    public decimal ExpenseAmount
    {
        get; set;
    }

    /// <summary>
    /// Navigation to the expense item identified by ExpenseCaseCardId and ExpenseItemId. It may be
    /// null when not loaded.
    /// </summary>
    public ExpenseItem? ExpenseItem { get; set; }
}
