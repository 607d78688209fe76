/*
 * Renders a Blazor table that shows, for one damage type, how much loss, deductible and
 * reimbursement has been assessed, used and is still remaining, both before and after the expense
 * items being entered on this case card. OnParametersSetAsync runs before each render that follows
 * a parameter change. It splits the damage type's assessments into the one whose id equals
 * DamageAssessmentCaseCardId and all the others, and caches their totals in fields.
 * BuildRenderTree then writes the table by hand through the RenderTreeBuilder, using small helpers
 * for cells. Every element gets the scope attribute so that isolated CSS applies to it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using static Fenrerix.Shared.AccountingOverviewInfo;

namespace Fenrerix.Client.CaseCards
{
    public class DamageTypeStatus : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to every element this component emits, so selectors
        /// rewritten by Blazor CSS isolation match the hand-built markup.
        /// </summary>
        private const string ScopeAttribute = "b-rcw1dg82x5";

        /// <summary>
        /// The assessment belonging to this case card; set only when DamageTypeAccountingInfo is
        /// non-null, which BuildRenderTree also checks before reading it.
        /// </summary>
        private DamageAssessmentAccountingInfo _thisDamageAssessment;
        /// <summary>
        /// Every assessment of the damage type except this card's own; their sums feed the "Øvrige
        /// skadesopgørelser" row.
        /// </summary>
        private List<DamageAssessmentAccountingInfo> _otherDamageAssessments;
        private decimal _remainingLossAfter;
        private decimal _thisAssessedLoss;
        private decimal _thisAccumulatedLoss;
        /// <summary>
        /// Remaining loss of this assessment as accounted so far, not counting ExpenseItems.
        /// </summary>
        private decimal _thisRemainingLossBefore;
        /// <summary>
        /// Remaining loss once this card's expense items are deducted, and can go negative.
        /// </summary>
        private decimal _thisRemainingLossAfter;
        private decimal _otherAssessedLoss;
        private decimal _otherAccumulatedLoss;
        private decimal _otherRemainingLoss;

        [Parameter, EditorRequired]
        public DamageTypeAccountingInfo DamageTypeAccountingInfo { get; set; }

        [Parameter, EditorRequired]
        public Guid DamageAssessmentCaseCardId { get; set; }

        [Parameter, EditorRequired]
        public DamageType DamageType { get; set; }

        /// <summary>
        /// Subtracted from the remaining deductible and added back to the remaining reimbursement
        /// in the "after" column.
        /// </summary>
        [Parameter]
        public decimal Deductible { get; set; }

        /// <summary>
        /// Must be non-null whenever DamageTypeAccountingInfo is set, because both
        /// OnParametersSetAsync and BuildRenderTree sum it without a guard.
        /// </summary>
        [Parameter]
        public ICollection<ReimburseExpenseItemModel> ExpenseItems { get; set; }

        /// <summary>
        /// Per-category figures of this assessment before the current expenses, rebuilt on each
        /// parameter set with ThisLoss zeroed.
        /// </summary>
        private IList<CategoryStatusInfo> CategoryStatusInfosBefore { get; set; }
        /// <summary>
        /// Projects each expense item into a category entry carrying only ThisLoss, and is
        /// re-evaluated on every enumeration, so edits to ExpenseItems show on the next render.
        /// </summary>
        private IEnumerable<CategoryStatusInfo> ThisCategoryStatusInfos => ExpenseItems
                .Select(x => new CategoryStatusInfo(x.Category) { ThisLoss = x.ExpenseAmount });

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Parameters can arrive before the accounting data is loaded, and the cached fields
            // are unset then, so only a spinner is drawn.
            if (DamageTypeAccountingInfo == null)
            {
                builder.OpenComponent<SytenexSpinner>(0);
                builder.CloseComponent();
                return;
            }

            var damageTypeName = EnumHelper.GetDisplayName<DamageType>(DamageType);
            // Sum of the amounts being entered now, deducted in the "after" column of the total
            // and reimbursement rows.
            var expenseTotal = ExpenseItems.Sum(x => x.ExpenseAmount);

            OpenScopedElement(builder, 1, "table", "table table-borderless table-sm small");

            OpenScopedElement(builder, 2, "thead");
            OpenScopedElement(builder, 3, "tr");
            AddTextCell(builder, 4, "th", "col-4 fw-normal", damageTypeName);
            AddTextCell(builder, 5, "th", "col-2 fw-normal text-end", "Opgjort");
            AddTextCell(builder, 6, "th", "col-2 fw-normal text-end", "Udnyttet");
            AddTextCell(builder, 7, "th", "col-2 fw-normal text-end", "Resterende (før)");
            AddTextCell(builder, 8, "th", "col-2 fw-normal text-end", "Resterende (efter)");
            builder.CloseElement();
            builder.CloseElement();

            OpenScopedElement(builder, 9, "tbody");
            OpenScopedElement(builder, 10, "tr", "fw-bold");
            // The expand button's ControlTarget "kategorier" matches the id given to the
            // collapsible tbody below, which toggles the per-category rows.
            builder.OpenElement(11, "td");
            builder.AddAttribute(12, "class");
            builder.AddAttribute(13, ScopeAttribute);
            builder.OpenComponent<SytenexExpandButton>(14);
            builder.AddComponentParameter(15, "ControlTarget", "kategorier");
            builder.AddComponentParameter(16, "TextIsBold", true);
            builder.AddComponentParameter(17, "Text", _thisDamageAssessment.DamageAssessmentTitle);
            builder.CloseComponent();
            builder.CloseElement();
            AddDecimalCell(builder, 18, "text-end align-middle", _thisAssessedLoss);
            AddDecimalCell(builder, 19, "text-end align-middle", _thisAccumulatedLoss);
            AddDecimalCell(builder, 20, "text-end align-middle", _thisRemainingLossBefore, true);
            AddDecimalCell(builder, 21, "text-end align-middle", _thisRemainingLossAfter, true);
            builder.CloseElement();
            builder.CloseElement();

            // Starts collapsed through the "collapse" class and holds one row per category of this
            // assessment.
            builder.OpenElement(22, "tbody");
            builder.AddAttribute(23, "id", "kategorier");
            builder.AddAttribute(24, "class", "collapse");
            builder.AddAttribute(25, ScopeAttribute);
            // Feeds the stored categories and the current expense items into
            // CategoryStatusInfoExtensions.Sum, so each category row can show its assessed,
            // claimed, remaining and after-expense amounts, ordered by category.
            var categoryStatusInfos = CategoryStatusInfoExtensions.Sum(CategoryStatusInfosBefore.Concat(ThisCategoryStatusInfos))
                .OrderBy(x => x.Category);
            foreach (var c in categoryStatusInfos)
            {
                // Each loop pass reuses sequence numbers 26 to 36, so rows are matched by position
                // when the tree is diffed.
                builder.OpenElement(26, "tr");
                builder.AddAttribute(27, "class");
                builder.AddAttribute(28, ScopeAttribute);
                OpenScopedElement(builder, 29, "td", "indent-2 py-0");
                builder.OpenComponent<SytenexString>(30);
                builder.AddComponentParameter(31, "Value", c.Category);
                builder.AddComponentParameter(32, "NullText", "(Kategori ikke angivet)");
                builder.CloseComponent();
                builder.CloseElement();
                AddDecimalCell(builder, 33, "text-end py-0", c.AssessedLoss);
                AddDecimalCell(builder, 34, "text-end py-0", c.ClaimedExpenses);
                AddDecimalCell(builder, 35, "text-end py-0", c.Remaining, true);
                AddDecimalCell(builder, 36, "text-end py-0", c.RemainingLossAfter, true);
                builder.CloseElement();
            }
            builder.CloseElement();

            OpenScopedElement(builder, 37, "tbody", "fw-bold");
            // Shown only when other assessments exist. The before and after columns both use
            // _otherRemainingLoss because this card's expenses only reduce its own assessment.
            if (_otherDamageAssessments.Any())
            {
                OpenScopedElement(builder, 38, "tr");
                AddTextCell(builder, 39, "td", "indent-1", "Øvrige skadesopgørelser");
                AddDecimalCell(builder, 40, "text-end", _otherAssessedLoss);
                AddDecimalCell(builder, 41, "text-end", _otherAccumulatedLoss);
                AddDecimalCell(builder, 42, "text-end", _otherRemainingLoss);
                AddDecimalCell(builder, 43, "text-end", _otherRemainingLoss);
                builder.CloseElement();
            }
            // Damaged objects with no assessment contribute their expected amount. Nothing has
            // been used against them, so the used column is a literal zero and remaining equals
            // assessed.
            if (DamageTypeAccountingInfo.DamagedObjectAccountingList.Any())
            {
                decimal d = DamageTypeAccountingInfo.DamagedObjectAccountingList.Sum(x => x.AssessedLoss);
                OpenScopedElement(builder, 44, "tr");
                AddTextCell(builder, 45, "td", "indent-1", "Skader uden skadesopgørelse (forventet beløb)");
                AddDecimalCell(builder, 46, "text-end", d);
                AddDecimalCell(builder, 47, "text-end", 0M);
                AddDecimalCell(builder, 48, "text-end", d, true);
                AddDecimalCell(builder, 49, "text-end", d, true);
                builder.CloseElement();
            }
            // The damage-type total row only adds information when there is more than this card's
            // own line, so it is skipped otherwise.
            if (_otherDamageAssessments.Any() || DamageTypeAccountingInfo.DamagedObjectAccountingList.Any())
            {
                OpenScopedElement(builder, 50, "tr");
                OpenScopedElement(builder, 51, "td", "indent-1");
                builder.AddContent(52, damageTypeName);
                builder.AddContent(53, " i alt");
                builder.CloseElement();
                AddDecimalCell(builder, 54, "text-end", DamageTypeAccountingInfo.AssessedLoss);
                AddDecimalCell(builder, 55, "text-end", DamageTypeAccountingInfo.AccumulatedLoss);
                AddDecimalCell(builder, 56, "text-end", DamageTypeAccountingInfo.RemainingLoss);
                // After-expense total: remaining loss of the whole damage type minus expenseTotal.
                AddDecimalCell(builder, 57, "text-end", DamageTypeAccountingInfo.RemainingLoss - expenseTotal, true);
                builder.CloseElement();
            }

            // Deductible row, where the after column subtracts the Deductible parameter, e.g.
            // remaining 1,000 minus 500 gives 500.
            OpenScopedElement(builder, 58, "tr");
            AddTextCell(builder, 59, "td", "indent-1", "Selvrisiko");
            AddDecimalCell(builder, 60, "text-end", DamageTypeAccountingInfo.AssessedDeductible);
            AddDecimalCell(builder, 61, "text-end", DamageTypeAccountingInfo.AccumulatedDeductible);
            AddDecimalCell(builder, 62, "text-end", DamageTypeAccountingInfo.RemainingDeductible);
            AddDecimalCell(builder, 63, "text-end", DamageTypeAccountingInfo.RemainingDeductible - Deductible, true);
            builder.CloseElement();

            // Reimbursement after expenses is remaining minus expenses plus the deductible, e.g.
            // 8,000 minus 4,000 plus 500 gives 4,500.
            OpenScopedElement(builder, 64, "tr");
            AddTextCell(builder, 65, "td", "indent-1", "Erstatning");
            AddDecimalCell(builder, 66, "text-end", DamageTypeAccountingInfo.AssessedReimbursement);
            AddDecimalCell(builder, 67, "text-end", DamageTypeAccountingInfo.AccumulatedReimbursement);
            AddDecimalCell(builder, 68, "text-end", DamageTypeAccountingInfo.RemainingReimbursement);
            AddDecimalCell(builder, 69, "text-end", DamageTypeAccountingInfo.RemainingReimbursement - expenseTotal + Deductible, true);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Leaves the element open so callers can add children, and each call must be matched by a
        /// CloseElement. The class attribute is omitted when cssClass is null.
        /// </summary>
        private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass = null)
        {
            builder.OpenElement(sequence, elementName);
            if (cssClass != null)
            {
                builder.AddAttribute(sequence, "class", cssClass);
            }
            builder.AddAttribute(sequence, ScopeAttribute);
        }

        /// <summary>
        /// Wrapping the cell in a region gives it its own sequence-number space, so the inner 0 to
        /// 3 never clash with the caller's numbers.
        /// </summary>
        private static void AddTextCell(RenderTreeBuilder builder, int sequence, string elementName, string cssClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, elementName);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, ScopeAttribute);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Also region-scoped, and WarnNegative is passed only when requested, leaving the
        /// component's default for other cells.
        /// </summary>
        private static void AddDecimalCell(RenderTreeBuilder builder, int sequence, string cssClass, decimal value, bool warnNegative = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, ScopeAttribute);
            builder.OpenComponent<SytenexDecimal>(3);
            builder.AddComponentParameter(4, "Decimal", value);
            if (warnNegative)
            {
                builder.AddComponentParameter(5, "WarnNegative", true);
            }
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Recomputes every cached figure on each parameter change, so the table never shows totals
        /// from older parameters.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            if (DamageTypeAccountingInfo == null)
            {
                return base.OnParametersSetAsync();
            }

            // Single throws unless exactly one assessment has this card's id.
            _thisDamageAssessment = DamageTypeAccountingInfo.DamageAssessmentAccountingList.Single(x => x.DamageAssessmentId == DamageAssessmentCaseCardId);
            _otherDamageAssessments = DamageTypeAccountingInfo.DamageAssessmentAccountingList.Where(x => x.DamageAssessmentId != DamageAssessmentCaseCardId).ToList();

            _otherAssessedLoss = _otherDamageAssessments.Sum(x => x.AssessedLoss);
            _otherAccumulatedLoss = _otherDamageAssessments.Sum(x => x.AccumulatedLoss);
            _otherRemainingLoss = _otherDamageAssessments.Sum(x => x.RemainingLoss);

            _thisAssessedLoss = _thisDamageAssessment.AssessedLoss;
            _thisAccumulatedLoss = _thisDamageAssessment.AccumulatedLoss;
            _thisRemainingLossBefore = _thisDamageAssessment.RemainingLoss;
            // For example, remaining before 10,000 and expenses of 2,500 and 1,500 leave 6,000.
            _thisRemainingLossAfter = _thisRemainingLossBefore - ExpenseItems.Sum(x => x.ExpenseAmount);

            // Each CategoryAccountingList entry's key becomes the category, and its
            // AccumulatedLoss becomes ClaimedExpenses.
            CategoryStatusInfosBefore = _thisDamageAssessment.CategoryAccountingList
                .Select(x => new CategoryStatusInfo(x.Key)
                {
                    AssessedLoss = x.Value.AssessedLoss,
                    ClaimedExpenses = x.Value.AccumulatedLoss,
                    ThisLoss = 0M,
                })
                .ToList();

            return base.OnParametersSetAsync();
        }
    }
}
