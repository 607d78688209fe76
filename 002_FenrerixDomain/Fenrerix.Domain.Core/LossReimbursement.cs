namespace Fenrerix.Domain.Core;

/// <summary>
/// A loss and the part of it that is reimbursed; the rest is the deductible.
/// </summary>
public record LossReimbursement(decimal LossAmount, decimal ReimburseAmount)
{
    public decimal DeductibleAmount => LossAmount - ReimburseAmount;
}
