/*
 * Activity entry for an approved local assessor fee. The constructor sets the LocalAssessorFee
 * activity type, takes the approval card's case card id and amount, and keeps the description
 * passed in. Accept then hands the entry to the visitor.
 */
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class FeeLocalAssessorApprovalAccountingTransactionEntry : AbstractActivityAccountingTransactionEntry
{
    public FeeLocalAssessorApprovalAccountingTransactionEntry()  
    {   
    }

    public FeeLocalAssessorApprovalAccountingTransactionEntry(FeeLocalAssessorApprovalCaseCard feeLocalAssessorApprovalCaseCard,
        string description)
    {
        ActivityType = Core.ActivityType.LocalAssessorFee;
        CaseCardId = feeLocalAssessorApprovalCaseCard.CaseCardId;
        Amount = feeLocalAssessorApprovalCaseCard.Amount;
        Description = description;
    }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
