/*
 * Activity entry for an approved review fee. The constructor assigns the ReviewFee activity type,
 * copies the amount and case card id from the approval card, and stores the given description.
 * Accept forwards the entry to the visitor's Visit method.
 */
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class FeeReviewApprovalAccountingTransactionEntry : AbstractActivityAccountingTransactionEntry
{
    public FeeReviewApprovalAccountingTransactionEntry()
    {
    }

    public FeeReviewApprovalAccountingTransactionEntry(FeeReviewApprovalCaseCard feeReviewApprovalCaseCard,
        string description)
    {
        ActivityType = Core.ActivityType.ReviewFee;
        CaseCardId = feeReviewApprovalCaseCard.CaseCardId;
        Amount = feeReviewApprovalCaseCard.Amount;
        Description = description;
    }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
