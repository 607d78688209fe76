/*
 * Holds a damage assessment made of priced line items, plus links to the damaged object and the
 * inspection data. Each item works out its own acquisition cost, depreciation and loss from its
 * inputs, and the card sums those items into totals. IsDeletable lets a caller tell an untouched
 * blank line from one that holds data.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class DamageAssessmentCaseCardModel : CaseCardModel
{
    public string? Title { get; set; }

    public DamageType? DamageType { get; set; }

    [Required(ErrorMessage = "Skade skal vælges")]
    public Guid? DamagedObjectCaseCardId { get; set; }

    [Required(ErrorMessage = "Dato skal angives")]
    public DateTimeOffset? InspectionDate { get; set; }

    [Required(ErrorMessage = "Moms skal vælges")]
    public bool? VatIncluded { get; set; }

    /// <summary>
    /// Adds up the rounded per-item costs, so an empty item list gives 0.
    /// </summary>
    public decimal TotalAquisitionCost => DamageAssessmentItems.Sum(x => x.ItemAquisitionCost);

    /// <summary>
    /// The Range bound is checked against the computed sum of the item losses, so it limits the
    /// total of all lines rather than any single input.
    /// </summary>
    [Range(-9999999999.99, 9999999999.99, ErrorMessage = "Den samlede værdi af linjerne skal være mellem -9.999.999.999,99 kr. og 9.999.999.999,99 kr.")]
    public decimal TotalLoss => DamageAssessmentItems.Sum(x => x.ItemLoss);

    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsCompleted { get; set; }

    public bool IsApproved { get; set; }

    public bool HasFeeLocalAssessor { get; set; }

    public IList<DamageAssessmentItemModel> DamageAssessmentItems { get; set; } = new List<DamageAssessmentItemModel>();
}

public class DamageAssessmentItemModel
{
    /// <summary>
    /// Each new item gets a fresh id here, so two blank lines can still be told apart.
    /// </summary>
    public DamageAssessmentItemModel()
    {
        DamageAssessmentItemId = Guid.NewGuid();
    }

    [StringLength(30)]
    public string? Category { get; set; } = string.Empty;

    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;

    public Guid DamageAssessmentItemId { get; set; }

    public decimal? Quantity { get; set; }

    [StringLength(8)]
    public string? Unit { get; set; }

    public decimal UnitAquisitionCost { get; set; }

    /// <summary>
    /// A missing Quantity counts as 1. With Quantity 2.5 and a unit cost of 19.99, the product
    /// 49.975 is rounded by decimal.Round's default to-even rule to 49.98.
    /// </summary>
    public decimal ItemAquisitionCost => decimal.Round((Quantity ?? 1) * UnitAquisitionCost, 2);

    public decimal? MaterialsCost { get; set; }

    public int? AquisitionYear { get; set; }

    [Range(0, 100)]
    public decimal? RelativeDepreciation { get; set; }

    /// <summary>
    /// Depreciation is a percentage of the rounded acquisition cost, and a null value means 0. For
    /// example, 1000 at 25 gives 250.00.
    /// </summary>
    public decimal AbsoluteDepreciation => decimal.Round((ItemAquisitionCost * (RelativeDepreciation ?? 0.0M) / 100), 2);

    public decimal ItemLoss
    {
        // The loss is always derived from the other fields, and the setter discards any assigned
        // value. For example, 1000 - 250 gives 750.
        get => ItemAquisitionCost - AbsoluteDepreciation;
        set { }
    }

    public int Rank { get; set; }

    /// <summary>
    /// Returns true only when every user-editable input is empty or unset. The generated id and
    /// Rank are not checked.
    /// </summary>
    public bool IsDeletable()
    {
        if (string.IsNullOrEmpty(Category) &&
            string.IsNullOrEmpty(Description) &&
            !Quantity.HasValue &&
            string.IsNullOrEmpty(Unit) &&
            UnitAquisitionCost == 0.0M &&
            !MaterialsCost.HasValue &&
            !AquisitionYear.HasValue &&
            !RelativeDepreciation.HasValue)
        {
            return true;
        }
        
        return false;
    }
}
