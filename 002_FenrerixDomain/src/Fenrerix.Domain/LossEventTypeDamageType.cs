/*
 * Deductible settings for one pairing of loss event type and damage type.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class LossEventTypeDamageType
{
    public LossEventType LossEventType { get; set; }
    public DamageType DamageType { get; set; }
    public decimal? MinDeductibleAmount { get; set; }
    public decimal? MaxDeductibleAmount { get; set; }
    public decimal? StandardDeductiblePercent { get; set; }
    public decimal? InitialExpectedDamageAssessment { get; set; }

    /// <summary>
    /// The stored percent is multiplied by 100 before the rule is built, so 0.1 becomes 10. A null
    /// percent stays null.
    /// </summary>
    public DeductibleRule DeductibleRule => new DeductibleRule(StandardDeductiblePercent * 100, MinDeductibleAmount, MaxDeductibleAmount);
}
