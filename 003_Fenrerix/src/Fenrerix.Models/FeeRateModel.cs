/*
 * Fee rate input. Both enums must be non-zero. Amount and start date are nullable so Required
 * catches unset values, and EndDate may stay null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Models;

public class FeeRateModel
{
    public Guid FeeRateId { get; set; }
    [RequiredEnum(ErrorMessage = "Hændelsestype skal vælges.")]
    public LossEventType LossEventType { get; set; }
    [RequiredEnum(ErrorMessage = "Sats skal vælges.")]
    public FeeRateType FeeRateType { get; set; }
    [Required(ErrorMessage = "Beløb skal angives.")]
    public decimal? FeeRateAmount { get; set; }
    [Required(ErrorMessage = "Startdato skal angives.")]
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
}
