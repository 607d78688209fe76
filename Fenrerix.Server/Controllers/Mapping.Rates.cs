/*
 * Copies the rate and master-data entities field by field into their shared models; nothing is
 * computed or normalised on the way.
 */
using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The shared models of the rate and master-data administration: fee rates, damage-type settings, expense categories
/// and checklist items.
/// </summary>
public static partial class Mapping
{
    /// <summary>
    /// StartDate is copied as stored; this mapping picks no rate by date.
    /// </summary>
    public static FeeRateModel ToModel(this FeeRate feeRate) => new()
    {
        FeeRateId = feeRate.FeeRateId,
        LossEventType = feeRate.LossEventType,
        FeeRateType = feeRate.FeeRateType,
        FeeRateAmount = feeRate.FeeRateAmount,
        StartDate = feeRate.StartDate
    };

    /// <summary>
    /// The loss event type and damage type pair identifies the settings; the four amounts are the
    /// values LossEventTypeDamageTypesController's Modify writes back.
    /// </summary>
    public static LossEventTypeDamageTypeModel ToModel(this LossEventTypeDamageType settings) => new()
    {
        LossEventType = settings.LossEventType,
        DamageType = settings.DamageType,
        MinDeductibleAmount = settings.MinDeductibleAmount,
        MaxDeductibleAmount = settings.MaxDeductibleAmount,
        StandardDeductiblePercent = settings.StandardDeductiblePercent,
        InitialExpectedDamageAssessment = settings.InitialExpectedDamageAssessment
    };

    /// <summary>
    /// Carries no id; a category is given only by its damage type and name.
    /// </summary>
    public static ExpenseCategoryModel ToModel(this ExpenseCategory category) => new()
    {
        DamageType = category.DamageType,
        ExpenseCategoryName = category.ExpenseCategoryName
    };

    /// <summary>
    /// SortPriority is copied unchanged; this mapping does not order items.
    /// </summary>
    public static ChecklistItemModel ToModel(this ChecklistItem item) => new()
    {
        ItemId = item.ItemId,
        CaseCardType = item.CaseCardType,
        Text = item.Text,
        SortPriority = item.SortPriority
    };
}
