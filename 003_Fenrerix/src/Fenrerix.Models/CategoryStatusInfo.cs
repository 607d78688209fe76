/*
 * Per-category money summary in which only four amounts are stored and the rest are derived from
 * them. The extensions merge summaries into one per category and flip signs, so summing an item
 * with another's negation subtracts it field by field.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenrerix.Models;

public class CategoryStatusInfo
{
    public CategoryStatusInfo(string category)
    {
        Category = category;
    }

    public string Category { get; private set; }

    public decimal AssessedLoss { get; set; } = 0;

    public decimal ClaimedExpenses { get; set; } = 0;

    /// <summary>
    /// Claimed but not yet reimbursed: claimed 600 and reimbursed 400 gives 200.
    /// </summary>
    public decimal PendingExpenses => ClaimedExpenses - ReimbursedExpenses;

    public decimal ReimbursedExpenses { get; set; } = 0;

    /// <summary>
    /// Reduces to AssessedLoss minus ClaimedExpenses: assessed 1000, pending 200 and reimbursed 400
    /// leave 400.
    /// </summary>
    public decimal Remaining => AssessedLoss - PendingExpenses - ReimbursedExpenses;

    public decimal ThisLoss { get; set; } = 0;

    /// <summary>
    /// A ThisLoss of 150 against that 400 leaves 250.
    /// </summary>
    public decimal RemainingLossAfter => Remaining - ThisLoss;
}

public static class CategoryStatusInfoExtensions
{
    /// <summary>
    /// Only the stored amounts are summed, because the derived values follow from the totals.
    /// Results are ordered by category, and the query runs lazily on each enumeration.
    /// </summary>
    public static IEnumerable<CategoryStatusInfo> Sum(
        this IEnumerable<CategoryStatusInfo> items) =>
        items
            .GroupBy(x => x.Category)
            .Select(x =>
                new CategoryStatusInfo(x.Key)
                {
                    AssessedLoss = x.Sum(y => y.AssessedLoss),
                    ClaimedExpenses = x.Sum(y => y.ClaimedExpenses),
                    ReimbursedExpenses = x.Sum(y => y.ReimbursedExpenses),
                    ThisLoss = x.Sum(y => y.ThisLoss),
                })
            .OrderBy(x => x.Category);

    public static CategoryStatusInfo Negate(this CategoryStatusInfo item) =>
        new(item.Category)
        {
            AssessedLoss = -1 * item.AssessedLoss,
            ClaimedExpenses = -1 * item.ClaimedExpenses,
            ReimbursedExpenses = -1 * item.ReimbursedExpenses,
            ThisLoss = -1 * item.ThisLoss,

        };
}
