/*
 * Adds accounting transaction entries, per damage type, into the AccountingOverview given to the
 * constructor. The begin and end hooks do nothing, so only entry visits change the totals. Each
 * call adds to the overview, so walking the same transactions twice counts them twice.
 */
namespace Fenrerix.Domain.Accounting;

public class OverviewAccountingTransactionVisitor : IAccountingTransactionVisitor
{
    private readonly AccountingOverview _accounting;

    public OverviewAccountingTransactionVisitor(AccountingOverview accounting)
    {
        _accounting = accounting;
    }

    public void BeginVisit(AccountingTransaction accountingTransaction)
    {
    }

    public void EndVisit(AccountingTransaction accountingTransaction)
    {
    }

    /// <summary>
    /// For an assessment, the amount raises the remaining reimbursement, and the loss and
    /// deductible feed the assessed totals.
    /// </summary>
    public void Visit(AssessmentAccountingTransactionEntry entry)
    {
        _accounting.AddToRemainingReimbursement(entry.DamageType.Value, entry.Amount);
        _accounting.AddToAssessedLoss(entry.DamageType.Value, entry.LossAmount);
        _accounting.AddToAssessedDeductible(entry.DamageType.Value, entry.Deductible);
    }

    /// <summary>
    /// For a payment, the amount counts as reimbursed and the deductible as accumulated. The loss
    /// and deductible are also added to the assessed totals, as they are for assessments.
    /// </summary>
    public void Visit(PaymentAccountingTransactionEntry entry)
    {
        _accounting.AddToAssessedReimbursed(entry.DamageType.Value, entry.Amount);
        _accounting.AddToAccumulatedDeductible(entry.DamageType.Value, entry.Deductible);
        _accounting.AddToAssessedLoss(entry.DamageType.Value, entry.LossAmount);
        _accounting.AddToAssessedDeductible(entry.DamageType.Value, entry.Deductible);
    }

    /// <summary>
    /// Activity entries, such as the fee approval entries, leave the overview unchanged.
    /// </summary>
    public void Visit(AbstractActivityAccountingTransactionEntry entry)
    {
    }
}
