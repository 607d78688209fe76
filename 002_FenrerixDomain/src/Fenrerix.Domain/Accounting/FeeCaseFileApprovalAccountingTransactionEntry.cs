/*
 * Activity entry for an approved case file fee. The constructor tags it with the CaseFileFee
 * activity type, copies the case card id and amount from the approval card, and stores the
 * description it is given. Accept passes the entry to the visitor's Visit method.
 */
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class FeeCaseFileApprovalAccountingTransactionEntry : AbstractActivityAccountingTransactionEntry
{
    public FeeCaseFileApprovalAccountingTransactionEntry()
    {
    }

    public FeeCaseFileApprovalAccountingTransactionEntry(FeeCaseFileApprovalCaseCard feeCaseFileApprovalCaseCard,
        string description)
    {
        ActivityType = Core.ActivityType.CaseFileFee;
        CaseCardId = feeCaseFileApprovalCaseCard.CaseCardId;
        Amount = feeCaseFileApprovalCaseCard.Amount;
        Description = description;
    }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
