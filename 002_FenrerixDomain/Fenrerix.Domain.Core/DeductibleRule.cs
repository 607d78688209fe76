namespace Fenrerix.Domain.Core;

/// <summary>
/// The deductible of a loss: a percentage of it, kept within a minimum and a maximum for all payments together.
/// </summary>
public record DeductibleRule(decimal? Percent, decimal? MinDeductible, decimal? MaxDeductible)
{
    /// <summary>
    /// The deductible of a loss, given what earlier payments already took as deductible.
    /// The minimum is only enforced when asked for; the maximum always is. The deductible is in whole øre.
    /// </summary>
    public decimal CalculateDeductible(decimal lossAmount, LossReimbursement accumulated, bool enforceMinimumDeductible)
    {
        var earlierDeductible = accumulated?.DeductibleAmount ?? 0;
        var deductible = lossAmount * (Percent ?? 0) / 100;
        if (enforceMinimumDeductible && MinDeductible.HasValue)
            deductible = Math.Max(deductible, MinDeductible.Value - earlierDeductible);
        if (MaxDeductible.HasValue)
            deductible = Math.Min(deductible, MaxDeductible.Value - earlierDeductible);
        return Math.Round(Math.Max(deductible, 0), 2, MidpointRounding.AwayFromZero);
    }
}
