using System.ComponentModel.DataAnnotations.Schema;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

/// <summary>
/// Base for reimbursement entries. Deductible is derived, never stored: LossAmount 10000 with
/// Amount 8000 gives 2000. Nothing here keeps it non-negative.
/// </summary>
public abstract class AbstractReimburseAccountingTransactionEntry : AccountingTransactionEntry
{
    /// <summary>
    /// The total loss amount of the reimbursement.
    /// </summary>
    public decimal LossAmount { get; set; }

    /// <summary>
    /// The deductible of the reimbursement (may be negative if this is a reversal entry).
    /// </summary>
    public decimal Deductible => LossAmount - Amount;

    /// <summary>
    /// Get the loss reimbursement of this reimbursement.
    /// </summary>
    [NotMapped]
    public LossReimbursement LossReimbursement => new(LossAmount, Amount);

    /// <summary>
    /// The type of damage being reimbursed.
    /// </summary>
    public DamageType? DamageType { get; set; }
}
