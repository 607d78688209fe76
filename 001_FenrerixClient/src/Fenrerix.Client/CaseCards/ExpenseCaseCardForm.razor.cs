/*
 * Builds a Blazor edit form for an expense case card with a title, a creditor picker, a VAT label,
 * a damage-assessment picker, running category totals and an editable grid of expense items.
 * OnInitializedAsync loads the case file's damage assessments, creditors and reimbursements. From
 * them it derives the chosen assessment, its expense categories, the grid columns, the VAT text
 * and baseline category totals. BuildRenderTree reads these fields on each render, and the picker
 * and grid callbacks recompute whatever depends on the value they changed.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using GridTable;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.GridTable;

namespace Fenrerix.Client.CaseCards;

/// <summary>
/// Model and CaseFile are inherited members. Model can be null, in which case nothing is rendered,
/// though OnInitializedAsync still reads Model.CaseCardId before its null check.
/// </summary>
public class ExpenseCaseCardForm : CaseCardForm<ExpenseCaseCardModel>
{
    [Inject] private ICaseCardCrudApi<ReimburseCaseCardModel> _reimburseCaseCardCrudApi { get; set; } = null!;
    [Inject] private ICaseCardCrudApi<DamageAssessmentCaseCardModel> _damageAssessmentsCaseCardCrudApi { get; set; } = null!;
    [Inject] private IExpenseCategoryService _expenseCategoryService { get; set; } = null!;
    [Inject] private ICaseFileService _caseFileService { get; set; } = null!;

    /// <summary>
    /// Filled in OnInitializedAsync only while still null, and used both as the assessment picker's
    /// options and as the lookup source for _damageAssessment.
    /// </summary>
    private IList<DamageAssessmentCaseCardModel> _allDamagedAssessments = null!;
    /// <summary>
    /// The assessment whose CaseCardId equals Model.DamageAssessmentCaseCardId. When it is null,
    /// categories and columns are empty, the VAT text is "" and the baseline totals are empty.
    /// </summary>
    private DamageAssessmentCaseCardModel? _damageAssessment;
    private CreditorModel? _creditor;
    /// <summary>
    /// Picker options: approved, non-deactivated creditors from the case file, plus the card's
    /// current creditor if it falls outside that filter.
    /// </summary>
    private IList<CreditorModel> _creditors = null!;
    private string _vatString = null!;
    /// <summary>
    /// Stays empty until an assessment is chosen, and the grid is rendered only when it has
    /// entries.
    /// </summary>
    public IList<IEditGridColumn<ExpenseItemModel>> Columns { get; set; }
        = new List<IEditGridColumn<ExpenseItemModel>>();
    public IList<string> Categories { get; set; }
        = new List<string>();
    /// <summary>
    /// True when any reimbursement of the case file holds an expense item pointing at this card. It
    /// locks the title and creditor inputs only.
    /// </summary>
    private bool _readOnly;

    /// <summary>
    /// Each builder call carries a fixed sequence number per source position. The renderer diffs by
    /// these numbers, so they must not be renumbered per render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Model is not null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
            __builder.AddAttribute(2, "b-fsg694vefc");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "row mb-2");
            __builder.AddAttribute(5, "b-fsg694vefc");

            __builder.OpenComponent<SytenexInputText>(6);
            __builder.AddComponentParameter(7, "class", "col-5");
            __builder.AddComponentParameter(8, "Label", "Titel");
            __builder.AddComponentParameter(9, "IsReadOnly", _readOnly);
            __builder.AddComponentParameter(10, "Value", Model.Title);
            __builder.AddComponentParameter(11, "ValueChanged",
                RuntimeHelpers.TypeCheck<EventCallback<string>>(
                    RuntimeHelpers.CreateInferredEventCallback(this, __value => Model.Title = __value, Model.Title)));
            __builder.AddComponentParameter(12, "ValueExpression",
                RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => Model.Title));
            __builder.CloseComponent();
            __builder.AddMarkupContent(13, "\r\n            ");

            __builder.OpenComponent<SytenexInputSelect<CreditorModel, Guid?>>(14);
            __builder.AddComponentParameter(15, "class", "col-5");
            __builder.AddComponentParameter(16, "ValueSelector",
                new Func<CreditorModel, Guid?>(creditor => creditor.CreditorCaseCardId));
            __builder.AddComponentParameter(17, "Label", "Kreditor");
            __builder.AddComponentParameter(18, "AllOptions",
                RuntimeHelpers.TypeCheck<IEnumerable<CreditorModel>>(_creditors));
            __builder.AddComponentParameter(19, "OnChange",
                RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, OnCreditorChange)));
            __builder.AddComponentParameter(20, "Placeholder", "Vælg kreditor");
            __builder.AddComponentParameter(21, "IsReadOnly", _readOnly);
            __builder.AddComponentParameter(22, "Value", Model.CreditorCaseCardId);
            __builder.AddComponentParameter(23, "ValueChanged",
                RuntimeHelpers.TypeCheck<EventCallback<Guid?>>(
                    RuntimeHelpers.CreateInferredEventCallback(this, __value => Model.CreditorCaseCardId = __value, Model.CreditorCaseCardId)));
            __builder.AddComponentParameter(24, "ValueExpression",
                RuntimeHelpers.TypeCheck<Expression<Func<Guid?>>>(() => Model.CreditorCaseCardId));
            __builder.AddAttribute(25, "ItemTemplate", (RenderFragment<CreditorModel>)(context => __builder2 =>
            {
                __builder2.AddContent(26, context.Name);
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(27, "\r\n            ");

            __builder.OpenComponent<SytenexEditFormDisplayField>(28);
            __builder.AddComponentParameter(29, "class", "col-2");
            __builder.AddComponentParameter(30, "Label", "Moms");
            __builder.AddAttribute(31, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(32, _vatString);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n        ");

            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "row mb-2");
            __builder.AddAttribute(36, "b-fsg694vefc");
            __builder.OpenComponent<SytenexInputSelect<DamageAssessmentCaseCardModel, Guid?>>(37);
            __builder.AddComponentParameter(38, "class", "col-5");
            __builder.AddComponentParameter(39, "ValueSelector",
                new Func<DamageAssessmentCaseCardModel, Guid?>(damageAssessment => damageAssessment.CaseCardId));
            __builder.AddComponentParameter(40, "Label", "Skadesopgørelse");
            __builder.AddComponentParameter(41, "AllOptions",
                RuntimeHelpers.TypeCheck<IEnumerable<DamageAssessmentCaseCardModel>>(_allDamagedAssessments));
            __builder.AddComponentParameter(42, "OnChange",
                RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, OnDamageAssessmentChange)));
            __builder.AddComponentParameter(43, "Placeholder", "Vælg skadesopgørelse");
            // The assessment picker locks as soon as the card has items, so the category list the
            // rows were entered against cannot be swapped underneath them.
            __builder.AddComponentParameter(44, "IsReadOnly", Model.Items.Any());
            __builder.AddComponentParameter(45, "Value", Model.DamageAssessmentCaseCardId);
            __builder.AddComponentParameter(46, "ValueChanged",
                RuntimeHelpers.TypeCheck<EventCallback<Guid?>>(
                    RuntimeHelpers.CreateInferredEventCallback(this, __value => Model.DamageAssessmentCaseCardId = __value, Model.DamageAssessmentCaseCardId)));
            __builder.AddComponentParameter(47, "ValueExpression",
                RuntimeHelpers.TypeCheck<Expression<Func<Guid?>>>(() => Model.DamageAssessmentCaseCardId));
            __builder.AddAttribute(48, "ItemTemplate", (RenderFragment<DamageAssessmentCaseCardModel>)(context => __builder2 =>
            {
                __builder2.AddContent(49, context.CaseCardHeader);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n        ");

            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "row mb-2 gray-band");
            __builder.AddAttribute(53, "b-fsg694vefc");
            __builder.OpenComponent<CategoryTotalsTable>(54);
            // The baseline holds other cards' totals for the assessment, and ThisCategoryTotals
            // adds this card's live amounts, so edits in the grid show up in the table.
            __builder.AddComponentParameter(55, "CategoryTotals",
                RuntimeHelpers.TypeCheck<IEnumerable<CategoryStatusInfo>>(_initialCategoryTotals.Concat(ThisCategoryTotals).Sum()));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(56, "\r\n        ");

            __builder.OpenElement(57, "div");
            __builder.AddAttribute(58, "class", "row");
            __builder.AddAttribute(59, "b-fsg694vefc");
            if (Columns.Any())
            {
                __builder.OpenComponent<EditGrid<ExpenseItemModel>>(60);
                __builder.AddComponentParameter(61, "Columns", Columns);
                __builder.AddComponentParameter(62, "Rows", Model.Items);
                // Rows already tied to a reimbursement card are read-only, and deletion is decided
                // per item by IsDeletable.
                __builder.AddComponentParameter(63, "RowIsDeletable", new Func<ExpenseItemModel, bool>(item => item.IsDeletable()));
                // RefreshState recomputes ThisCategoryTotals after every grid change, which keeps
                // the totals table in step with the rows.
                __builder.AddComponentParameter(64, "ItemsChanged",
                    RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, RefreshState)));
                __builder.AddComponentParameter(65, "RowIsReadOnly", new Func<ExpenseItemModel, bool>(item => item.ReimburseCaseCardId is not null));
                __builder.CloseComponent();
                __builder.AddMarkupContent(66, "\r\n                ");
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationSummary>(67);
                __builder.CloseComponent();
            }
            __builder.CloseElement();

            if (_creditor is not null)
            {
                // The picker normally offers only approved, active creditors, so this warning
                // mainly appears for a creditor already stored on the card when it was loaded.
                if (_creditor.IsDeactivated || _creditor.IsApproved == false)
                {
                    __builder.AddMarkupContent(68, "<div class=\"gray-band bg-warning\" b-fsg694vefc><div class=\"row small py-1\" b-fsg694vefc><p class=\"col-12 px-2 my-2\" b-fsg694vefc><i class=\"fa-regular fa-warning\" b-fsg694vefc></i>\r\n                        <b b-fsg694vefc>Den valgte kreditor er deaktiveret. Omkostningen vil ikke kunne anvises til udbetaling.</b></p></div></div>");
                }
            }
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Per-category totals built from this card's current items, rebuilt by RefreshState and on
    /// initialisation.
    /// </summary>
    public IList<CategoryStatusInfo> ThisCategoryTotals { get; set; } = new List<CategoryStatusInfo>();
    /// <summary>
    /// Server totals for the assessment with this card's totals at load time subtracted, so adding
    /// ThisCategoryTotals back does not count them twice.
    /// </summary>
    private List<CategoryStatusInfo> _initialCategoryTotals = new List<CategoryStatusInfo>();

    /// <summary>
    /// The callback was created with this component as receiver, so a render follows its completion
    /// and picks up the recomputed totals.
    /// </summary>
    private Task RefreshState()
    {
        StateHasChanged();

        ThisCategoryTotals = GetThisCategoryTotals().ToList();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns an empty sequence when there is no Model.
    /// </summary>
    private IEnumerable<CategoryStatusInfo> GetThisCategoryTotals()
    {
        if (Model is null)
            return Enumerable.Empty<CategoryStatusInfo>();

        // Each item becomes an entry for its category, with a null Expense counted as 0, and Sum
        // then combines the entries.
        return Model.Items.Select(x => new CategoryStatusInfo(x.Category)
        {
            ClaimedExpenses = x.Expense ?? 0
        }).Sum();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The null guard keeps an already loaded list from being fetched again.
        if(_allDamagedAssessments is null)
            _allDamagedAssessments = (await _damageAssessmentsCaseCardCrudApi.GetAllAsync(CaseFile.CaseFileId)).ToList();
        
        // The copy gives the picker its own list, so adding the current creditor below does not
        // touch CaseFile.CreditorList.
        _creditors = CaseFile.CreditorList.Where(x => x.IsApproved && !x.IsDeactivated).ToList();

        var reimbursements = await _reimburseCaseCardCrudApi.GetAllAsync(CaseFile.CaseFileId);
        _readOnly = reimbursements.Any(x => x.ExpenseItems.Any(a => a.ExpenseCaseCardId == Model.CaseCardId));
        
        if (Model is not null)
        {
            // SingleOrDefault yields null when the card has no assessment id or no loaded
            // assessment matches it.
            _damageAssessment = _allDamagedAssessments.SingleOrDefault(x => x.CaseCardId == Model.DamageAssessmentCaseCardId);

            ThisCategoryTotals = GetThisCategoryTotals().ToList();

            // The lookup runs against the full creditor list, so a deactivated or unapproved
            // creditor on the card is still found. It is then added to the options so the picker
            // can display it.
            _creditor = CaseFile.CreditorList.SingleOrDefault(x => x.CreditorCaseCardId == Model.CreditorCaseCardId);
            if (_creditor != null && !_creditors.Contains(_creditor))
            {
                _creditors.Add(_creditor);
            }

            // Only categories whose DamageType matches the chosen assessment are offered in the
            // grid's category column.
            Categories = _damageAssessment is null
                ? new List<string>()
                : (await _expenseCategoryService.GetExpenseCategoriesAsync()).Where(x => x.DamageType == _damageAssessment.DamageType)
                    .Select(x => x.ExpenseCategoryName).ToList();
            // Must run after Categories is set, because the category column is built with that
            // list.
            Columns = GetColumns().ToList();

            _vatString = GetVatString();
            // The baseline is the server totals for this case file and assessment concatenated
            // with negated copies of this card's totals. If Sum merges entries per category, a
            // server total of 500 that includes this card's 200 becomes 300. The render then adds
            // the live 200 back to show 500, or 550 after this card's amount is edited to 250.
            _initialCategoryTotals = _damageAssessment is null 
                ? new List<CategoryStatusInfo>()
                : 
                (await _caseFileService.GetExpenseCategoryTotalsAsync(CaseFile.CaseFileId, _damageAssessment.CaseCardId))
                .Concat(ThisCategoryTotals.Select(x => x.Negate()))
                .Sum()
                .ToList();
        }
    }
    
    /// <summary>
    /// Yields nothing without an assessment, which keeps the grid hidden. Otherwise it yields
    /// description, category and expense columns.
    /// </summary>
    private IEnumerable<IEditGridColumn<ExpenseItemModel>> GetColumns()
    {
        if (_damageAssessment is null)
            yield break;

        // A cleared description or category is stored as "" rather than null.
        yield return new EditGridTextInputColumn<ExpenseItemModel>("Beskrivelse", item => item.Description,
            (item, s) => { item.Description = s ?? ""; }, "col-4");

        yield return new EditGridSelectionColumn<ExpenseItemModel>("Kategori", item => item.Category,
            (item, value) => { item.Category = value ?? ""; }, Categories, "col-4");

        yield return new EditGridDecimalInputColumn<ExpenseItemModel>("Omkostning", item => item.Expense,
            (item, value) => { item.Expense = value; }, "col-4");
    }

    /// <summary>
    /// Runs from the picker's OnChange and looks up the assessment for the id currently on the
    /// model. It repeats the initialisation steps that depend on the assessment, in the same order.
    /// </summary>
    private async Task OnDamageAssessmentChange()
    {
        _damageAssessment = _allDamagedAssessments.SingleOrDefault(x => x.CaseCardId == Model.DamageAssessmentCaseCardId);

        var expenseCategories = await _expenseCategoryService.GetExpenseCategoriesAsync();
        Categories = _damageAssessment is null
            ? new List<string>()
            : expenseCategories.Where(x => x.DamageType == _damageAssessment.DamageType)
                .Select(x => x.ExpenseCategoryName).ToList();

        // Rebuilt after Categories so the category column receives the new list.
        Columns = GetColumns().ToList();
        _vatString = GetVatString();

        // Because the picker is locked while items exist, ThisCategoryTotals here comes from a
        // card without rows, so the baseline is mainly the server totals for the new assessment.
        _initialCategoryTotals = _damageAssessment is null 
            ? new List<CategoryStatusInfo>()
            :
            (await _caseFileService.GetExpenseCategoryTotalsAsync(CaseFile.CaseFileId,
                _damageAssessment.CaseCardId))
            .Concat(ThisCategoryTotals.Select(x => x.Negate()))
            .Sum()
            .ToList();
    }

    /// <summary>
    /// Searches the picker's own options, which include the card's original creditor. The result is
    /// null when the id was cleared, which hides the warning.
    /// </summary>
    private async Task OnCreditorChange()
    {
        _creditor = _creditors.SingleOrDefault(x => x.CreditorCaseCardId == Model.CreditorCaseCardId);
    }

    /// <summary>
    /// Returns "" without an assessment. Otherwise it reads the assessment's VatIncluded flag:
    /// false gives "Eksklusive" and true gives "Inklusive".
    /// </summary>
    private string GetVatString()
    {
        if (_damageAssessment is null)
            return "";
        return !_damageAssessment.VatIncluded.Value
            ? "Eksklusive"
            : "Inklusive";
    }
}
