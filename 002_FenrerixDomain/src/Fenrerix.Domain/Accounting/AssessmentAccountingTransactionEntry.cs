/*
 * Entry that records an assessed reimbursement amount and the assessed loss for one damage type,
 * with a flag that marks neutralizing transactions. The constructor does not set the deductible,
 * so it keeps its default unless assigned later. Accept hands the entry to the visitor.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class AssessmentAccountingTransactionEntry : AbstractReimburseAccountingTransactionEntry
{
    public bool IsNeutralizingTransaction { get; set; }

    public AssessmentAccountingTransactionEntry()
    {
    }

    public AssessmentAccountingTransactionEntry(DamageType damageType,
        decimal amount,
        decimal lossAmount,
        bool isNeutralizingTransaction = false)
    {
        DamageType = damageType;
        Amount = amount;
        LossAmount = lossAmount;
        IsNeutralizingTransaction = isNeutralizingTransaction;
    }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
