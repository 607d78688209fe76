/*
 * Payment entry built from a reimbursement case card. The constructor keeps both the card and its
 * id, and copies the damage type, reimbursed amount and loss amount from it. The disableTransfer
 * argument defaults to false and can keep the entry out of the external accounting system. Accept
 * passes the entry to the visitor.
 */
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class PaymentAccountingTransactionEntry : AbstractReimburseAccountingTransactionEntry
{
    public PaymentAccountingTransactionEntry()
    {
    }

    public PaymentAccountingTransactionEntry(ReimburseCaseCard reimburseCaseCard, bool disableTransfer = false)
    {
        ReimburseCaseCard = reimburseCaseCard;
        ReimburseCaseCardId = reimburseCaseCard.CaseCardId;
        DamageType = reimburseCaseCard.DamageType;
        Amount = reimburseCaseCard.ReimburseAmount;
        LossAmount = reimburseCaseCard.LossAmount;
        DisableTransfer = disableTransfer;
    }

    public System.Guid ReimburseCaseCardId { get; set; }
    public ReimburseCaseCard ReimburseCaseCard { get; set; }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
