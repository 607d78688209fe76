/*
 * One priced line of a damage assessment, keyed by case file, card and its own id. Its loss is
 * computed from quantity, unit cost and a percentage depreciation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

public class DamageAssessmentItem
{
    public Guid CaseFileId { get; set; }

    public Guid CaseCardId { get; set; }

    public Guid DamageAssessmentItemId { get; set; }

    public int Rank { get; set; }

    [StringLength(30)]
    public string Category { get; set; } = string.Empty;

    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;

    public decimal? Quantity { get; set; }

    [StringLength(8)]
    public string? Unit { get; set; }

    public decimal UnitAquisitionCost { get; set; }

    /// <summary>
    /// A null quantity counts as 1; for example, 3 × 12.345 = 37.035, which rounds half-to-even to
    /// 37.04.
    /// </summary>
    public decimal ItemAquisitionCost => decimal.Round((Quantity ?? 1m) * UnitAquisitionCost, 2);

    public decimal? MaterialsCost { get; set; }

    [Range(1900, 2100)]
    public int? AquisitionYear { get; set; }

    [Range(0, 100)]
    public decimal? RelativeDepreciation { get; set; }

    /// <summary>
    /// Percentage of the already rounded acquisition cost, then rounded again: 37.04 at 25 gives
    /// 9.26.
    /// </summary>
    public decimal AbsoluteDepreciation => decimal.Round((ItemAquisitionCost * (RelativeDepreciation ?? 0m)) / 100m, 2);

    public decimal ItemLoss
    {
        get { return ItemAquisitionCost - AbsoluteDepreciation; }
        // The empty setter discards writes, so ItemLoss is always recomputed from the other
        // fields.
        set { }
    }
}
