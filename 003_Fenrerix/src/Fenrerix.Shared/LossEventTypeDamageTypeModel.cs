using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>The deductible settings of a damage type within a loss-event type (DTO of the domain's LossEventTypeDamageType).</summary>
public class LossEventTypeDamageTypeModel
{
    public LossEventType LossEventType { get; set; }
    public DamageType DamageType { get; set; }
    public decimal? MinDeductibleAmount { get; set; }
    public decimal? MaxDeductibleAmount { get; set; }

    /// <summary>A fraction (0.1 = 10 %).</summary>
    public decimal? StandardDeductiblePercent { get; set; }
    public decimal? InitialExpectedDamageAssessment { get; set; }
}
