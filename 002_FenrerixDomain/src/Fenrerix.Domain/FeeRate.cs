using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Represents a fee of type <see cref="FeeRateType"/> for damage assessment of the type <see cref="LossEventType"/>, corresponding to the currently active fee rates as of the <see cref="StartDate"/>.
/// <example>Vand min - takst 3 K: Fixed fee of 400 kr for localhandler. Added to subtotal after expenses. Start date: 01-05-2019.</example>
/// </summary>
public class FeeRate
{
    /// <summary>
    /// The fee for one loss event type and fee type, effective from StartDate.
    /// </summary>
    public Guid FeeRateId { get; set; }
    public LossEventType LossEventType { get; set; }
    public FeeRateType FeeRateType { get; set; }
    /// <summary>
    /// The meaning of the amount depends on FeeRateType, as in the fixed 400 kr fee of the example.
    /// </summary>
    public decimal FeeRateAmount { get; set; }
    public DateTimeOffset StartDate { get; set; }
}
