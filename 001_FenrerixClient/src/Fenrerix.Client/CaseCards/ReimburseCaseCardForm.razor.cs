/*
 * Renders a form for authorizing a reimbursement payout for a chosen set of expense items, and
 * enables the surrounding edit modal's submit button only while the payout passes its checks.
 * OnInitializedAsync loads the case file status and accounting, then resolves the expense cards,
 * the single damage assessment they share, the awarded and accumulated totals and the creditor,
 * and finally runs Calculate. Calculate writes the deductible and payout onto the model and
 * refreshes the flags that BuildRenderTree reads to choose warnings. Removing an item or toggling
 * the minimum-deductible checkbox reruns Calculate. The render tree is built by hand with fixed
 * sequence numbers, and each element carries the scope attribute.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Controllers;

namespace Fenrerix.Client.CaseCards;

public class ReimburseCaseCardForm : CaseCardForm<ReimburseCaseCardModel>
{
    /// <summary>
    /// Added as an attribute to each built element; it must match the literal attribute inside the
    /// markup strings, or scoped styles reach only part of the form.
    /// </summary>
    private const string CssScope = "b-198i39k75z";

    /// <summary>
    /// One entry per distinct ExpenseCaseCardId among the model's items, filled in
    /// OnInitializedAsync.
    /// </summary>
    private List<ExpenseCaseCardModel> _expenseCards = new();
    private CreditorModel? _creditor;
    private string? _vatString;
    private DamageAssessmentCaseCardModel? _damageAssessment;
    /// <summary>
    /// Set by Calculate only when the payout exceeds the award but the remaining awarded loss still
    /// covers this loss; it extends the excess warning with a hint.
    /// </summary>
    private bool _notifyUserToEnforceMinDeductible;
    /// <summary>
    /// True when every damage assessment card of the model's damage type is approved; with no such
    /// cards, All yields true.
    /// </summary>
    private bool _allDamageAssessmentsForDamageTypeApproved;
    [Inject] IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] ILetterService LetterService { get; set; } = default!;

    [Inject] IAccountingApi AccountingService { get; set; } = default!;
    [Inject] ICaseFileService CaseFileService { get; set; } = default!;

    [Inject] ICaseCardCrudApi<DamageAssessmentCaseCardModel> DamageAssessmentCaseCardCrudApi { get; set; } = default!;

    [Inject] ICaseCardCrudApi<ExpenseCaseCardModel> ExpenseCaseCardCrudApi { get; set; } = default!;
    [CascadingParameter] public EditContext EditContext { get; set; } = default!;
    [CascadingParameter] public EditModal<ReimburseCaseCardModel, ReimburseCaseCardForm> EditModal { get; set; } = null!;
    /// <summary>
    /// Accounting for the one damage type shared by the expense cards; while null the status band
    /// is not rendered.
    /// </summary>
    public Fenrerix.Shared.AccountingOverviewInfo.DamageTypeAccountingInfo? AccountingOverview { get; set; }
    private LossReimbursement? AwardedStatus { get; set; }
    private LossReimbursement? AccumulatedStatus { get; set; }
    private decimal DeductibleAmount { get; set; }
    /// <summary>
    /// Lifted arithmetic gives null when either side is null, and comparisons with null are false.
    /// Example: accumulated 1,000 plus a payout of -1,500 gives -500, which blocks submission.
    /// </summary>
    private decimal? AccumulatedReimbursedAfter => AccumulatedStatus?.ReimburseAmount + Model?.ReimburseAmount;

    /// <summary>
    /// How far earlier payouts already exceed the award, clamped at zero. Example: accumulated
    /// 12,000 and awarded 10,000 give 2,000.
    /// </summary>
    private decimal? ExcessReimbursedBefore => Math.Max((AccumulatedStatus?.ReimburseAmount ?? 0) - (AwardedStatus?.ReimburseAmount ?? 0), 0);

    /// <summary>
    /// The same excess with this payout added. Example: accumulated 9,000 plus 2,000 minus awarded
    /// 10,000 gives 1,000.
    /// </summary>
    private decimal? ExcessReimbursedAfter => Math.Max((AccumulatedStatus?.ReimburseAmount ?? 0) + (Model?.ReimburseAmount ?? 0) - (AwardedStatus?.ReimburseAmount ?? 0), 0);

    /// <summary>
    /// Stays false while the total stays within the award, because both sides clamp to 0. Once an
    /// excess exists, any positive payout makes it true.
    /// </summary>
    private bool IsExcessReimbursedIncreased => ExcessReimbursedAfter > ExcessReimbursedBefore;

    /// <summary>
    /// False when Model is null, because the lifted comparison yields false.
    /// </summary>
    private bool ReimbursementIsNegative => Model?.ReimburseAmount < 0;

    /// <summary>
    /// The property pattern also requires _creditor to be non-null.
    /// </summary>
    private bool CreditorIsValid => _creditor is { IsApproved: true, IsDeactivated: false };

    /// <summary>
    /// Until OnInitializedAsync has assigned _creditor, only the validation summary renders.
    /// _creditor is assigned after the damage assessment and statuses, so the null-forgiving uses
    /// below rely on that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid p-0");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<ValidationSummary>(3);
        builder.CloseComponent();

        if (Model != null && _creditor != null)
        {
            RenderHeader(builder);

            if (AccountingOverview != null)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "gray-band py-2");
                builder.AddAttribute(32, CssScope);
                builder.OpenComponent<DamageTypeStatus>(33);
                builder.AddComponentParameter(34, "DamageTypeAccountingInfo", AccountingOverview);
                builder.AddComponentParameter(35, "DamageAssessmentCaseCardId", _damageAssessment!.CaseCardId);
                builder.AddComponentParameter(36, "DamageType", _damageAssessment.DamageType!.Value);
                builder.AddComponentParameter(37, "ExpenseItems", Model.ExpenseItems);
                builder.AddComponentParameter(38, "Deductible", Model.DeductibleAmount);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.AddMarkupContent(39,
                "<p class=\"mt-3 p-2\" b-198i39k75z><i class=\"fad fa-info-circle text-primary\" b-198i39k75z></i> " +
                "<small b-198i39k75z>Der anvises udbetaling af erstatning for nedenstående omkostninger. Du kan undlade udbetaling for enkelte poster ved at fjerne dem fra listen. Udeladte omkostnings&shy;poster kan udbetales senere eller fjernes fra omkostningsbilaget.</small></p>");

            RenderExpenseTable(builder);

            // Mirrors the DisableSubmit check in Calculate, but adds the negative-payout test and
            // skips EditContext validation. A null AccumulatedReimbursedAfter passes here, because
            // null < 0 is false.
            var canSubmit = !IsExcessReimbursedIncreased &&
                            !ReimbursementIsNegative &&
                            !(AccumulatedReimbursedAfter < 0) &&
                            _damageAssessment!.IsApproved &&
                            CreditorIsValid &&
                            _allDamageAssessmentsForDamageTypeApproved;

            if (!canSubmit)
            {
                RenderWarnings(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders four labelled display fields in one flex row above the table.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pb-2 d-flex flex-row");
        builder.AddAttribute(6, CssScope);
        AddDisplayField(builder, 7, "Kreditor", b => b.AddContent(11, _creditor!.Name));
        AddDisplayField(builder, 13, "Vedrørende omkostningsbilag",
            b => b.AddContent(17, string.Join(", ", _expenseCards.Select(x => x.Title))));
        AddDisplayField(builder, 19, "Skadetype", RenderDamageType);
        AddDisplayField(builder, 25, "Moms", b => b.AddContent(29, _vatString));
        builder.CloseElement();
    }

    /// <summary>
    /// Uses the sequence numbers from the given value up to three above it, so callers space their
    /// starting numbers at least four apart (7, 13, 19, 25).
    /// </summary>
    private static void AddDisplayField(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenComponent<SytenexDisplayField>(sequence);
        builder.AddComponentParameter(sequence + 1, "class", "col-3");
        builder.AddComponentParameter(sequence + 2, "Label", label);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderDamageType(RenderTreeBuilder builder)
    {
        // Renders nothing while Model is null.
        builder.AddContent(23, Model == null ? null : EnumHelper.GetDisplayName(Model.DamageType));
    }

    /// <summary>
    /// Renders one row per expense item with a remove button, then three total rows: loss,
    /// deductible with an optional minimum-deductible checkbox, and payout.
    /// </summary>
    private void RenderExpenseTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "row");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "col-12");
        builder.AddAttribute(45, CssScope);
        builder.OpenElement(46, "table");
        builder.AddAttribute(47, "class", "table sytenex-table");
        builder.AddAttribute(48, CssScope);
        builder.AddMarkupContent(49,
            "<thead b-198i39k75z><tr b-198i39k75z><th class=\"col-6\" b-198i39k75z>Beskrivelse</th>" +
            "<th class=\"col-3\" b-198i39k75z>Kategori</th>" +
            "<th class=\"col-2 text-end\" b-198i39k75z>Beløb</th>" +
            "<th class=\"col-1 \" b-198i39k75z></th></tr></thead>");
        builder.OpenElement(50, "tbody");
        builder.AddAttribute(51, CssScope);

        // Each iteration reuses the same sequence numbers and sets no key, so Blazor matches rows
        // by position when an item is removed.
        foreach (var item in Model.ExpenseItems)
        {
            builder.OpenElement(52, "tr");
            builder.AddAttribute(53, "class", "border-bottom border-top fw-bolder");
            builder.AddAttribute(54, CssScope);

            builder.OpenElement(55, "td");
            builder.AddAttribute(56, CssScope);
            builder.AddContent(57, item.Description);
            builder.CloseElement();

            builder.OpenElement(59, "td");
            builder.AddAttribute(60, CssScope);
            builder.AddContent(61, StringExtensions.IsNullOrWhiteSpace(item.Category) ? "(Kategori ikke angivet)" : item.Category);
            builder.CloseElement();

            builder.OpenElement(63, "td");
            builder.AddAttribute(64, "class", "text-end");
            builder.AddAttribute(65, CssScope);
            builder.AddContent(66, item.ExpenseAmount.ToString("N2"));
            builder.CloseElement();

            builder.OpenElement(68, "td");
            builder.AddAttribute(69, "class", "text-end");
            builder.AddAttribute(70, CssScope);
            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "type", "button");
            builder.AddAttribute(73, "data-bs-toggle", "tooltip");
            builder.AddAttribute(74, "title", "Fjern denne linie så der ikke udbetales erstatning for omkostningen.");
            builder.AddAttribute(75, "aria-level", "fjern");
            builder.AddAttribute(76, "class", "link-secondary border-0 fa-regular fa-trash-can bg-white");
            // The lambda captures this iteration's item, so each button removes only its own
            // expense item by id.
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(item.ExpenseItemId)));
            builder.AddAttribute(78, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(79, "tr");
        builder.AddAttribute(80, "class", "table-total");
        builder.AddAttribute(81, CssScope);
        builder.AddMarkupContent(82, "<td b-198i39k75z></td>");
        builder.AddMarkupContent(83, "<td class=\"text-end\" b-198i39k75z>Total</td>");
        builder.OpenElement(84, "td");
        builder.AddAttribute(85, "class", "amount");
        builder.AddAttribute(86, CssScope);
        builder.AddContent(87, Model.LossAmount.ToString("N2"));
        builder.CloseElement();
        builder.AddMarkupContent(88, "<td b-198i39k75z></td>");
        builder.CloseElement();

        builder.OpenElement(90, "tr");
        builder.AddAttribute(91, "class", "table-total");
        builder.AddAttribute(92, CssScope);
        builder.OpenElement(93, "td");
        builder.AddAttribute(94, CssScope);
        // Shows the checkbox only for a non-negative payout, and only when this deductible plus
        // the accumulated deductible falls below the rule's minimum, or when enforcement is
        // already on so the box stays after it raises the deductible. Example: minimum 2,000,
        // accumulated 500 and current 1,000 give 1,500, so it shows. A null minimum makes the
        // comparison false.
        if (!ReimbursementIsNegative &&
            (DeductibleAmount + AccumulatedStatus!.DeductibleAmount < Model.DeductibleRule.MinDeductible ||
             Model.EnforceMinimumDeductible))
        {
            builder.OpenElement(95, "input");
            builder.AddAttribute(96, "type", "checkbox");
            builder.AddAttribute(97, "class", "form-check-input");
            builder.AddAttribute(98, "id", "EnforceMininumDeductible");
            builder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEnforceMinimumDeductibleChanged));
            builder.AddAttribute(100, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(101, " ");
            builder.OpenElement(102, "label");
            builder.AddAttribute(103, "class", "form-check-label");
            builder.AddAttribute(104, "for", "EnforceMininumDeductible");
            builder.AddAttribute(105, CssScope);
            builder.AddMarkupContent(106, "Træk op til minimumselvrisiko (");
            builder.AddContent(107, EnforceMinimumDeductibleString());
            builder.AddMarkupContent(108, ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(110, "<td class=\"text-end\" b-198i39k75z>Selvrisiko</td>");
        builder.OpenElement(111, "td");
        builder.AddAttribute(112, "class", "amount text-decoration-none");
        builder.AddAttribute(113, CssScope);
        builder.AddContent(114, Model.DeductibleAmount.ToString("N2"));
        builder.CloseElement();
        builder.AddMarkupContent(115, "<td b-198i39k75z></td>");
        builder.CloseElement();

        builder.OpenElement(117, "tr");
        builder.AddAttribute(118, "class", "table-total");
        builder.AddAttribute(119, CssScope);
        builder.AddMarkupContent(120, "<td b-198i39k75z></td>");
        builder.AddMarkupContent(121, "<td class=\"text-end\" b-198i39k75z>Erstatning til udbetaling</td>");
        builder.OpenElement(122, "td");
        builder.AddAttribute(123, "class", "amount");
        builder.AddAttribute(124, CssScope);
        builder.AddContent(125, Model.ReimburseAmount.ToString("N2"));
        builder.CloseElement();
        builder.AddMarkupContent(126, "<td b-198i39k75z></td>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Called only when canSubmit is false; each failing check adds its own paragraph inside the
    /// warning band.
    /// </summary>
    private void RenderWarnings(RenderTreeBuilder builder)
    {
        builder.OpenElement(127, "div");
        builder.AddAttribute(128, "class", "gray-band bg-warning");
        builder.AddAttribute(129, CssScope);
        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "row small py-1");
        builder.AddAttribute(132, CssScope);
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, CssScope);

        if (!CreditorIsValid)
        {
            builder.AddMarkupContent(135,
                "<p class=\"col-12 px-2 my-2\" b-198i39k75z><i class=\"fa-regular fa-warning\" b-198i39k75z></i> " +
                "<b b-198i39k75z>Der kan ikke udbetales til en deaktiveret kreditor.</b></p>");
        }

        // Covers every damage assessment of the model's damage type; the next check covers only
        // the assessment linked to these expense cards.
        if (!_allDamageAssessmentsForDamageTypeApproved)
        {
            AddWarning(builder, 136,
                "Ikke alle skadesopgørelser vedrørende \"" + EnumHelper.GetDisplayName(Model.DamageType) + "\" er godkendt.");
        }

        if (!_damageAssessment!.IsApproved)
        {
            AddWarning(builder, 143,
                "Ikke alle skadesopgørelser vedrørende \"" + EnumHelper.GetDisplayName(_damageAssessment.DamageType!.Value) + "\" er godkendt.");
        }

        if (IsExcessReimbursedIncreased)
        {
            var message = "Der kan ikke udbetales mere end den samlede tildelte erstatning.";
            if (_notifyUserToEnforceMinDeductible)
            {
                message += " Hvis du vælger at trække op til minimumselvrisiko kan erstatning udbetales med denne selvrisiko fratrukket.";
            }

            AddWarning(builder, 151, message);
        }

        // The else-if makes the message for a negative accumulated total replace the softer notice
        // about a negative payout.
        if (AccumulatedReimbursedAfter < 0)
        {
            builder.AddMarkupContent(158,
                "<p class=\"col-12 px-2 my-2\" b-198i39k75z><i class=\"fa-regular fa-warning\" b-198i39k75z></i> " +
                "<b b-198i39k75z>Der kan ikke laves en negativ udbetaling der overstiger den udbetalte erstatning.</b></p>");
        }
        else if (ReimbursementIsNegative)
        {
            builder.AddMarkupContent(159,
                "<p class=\"col-12 px-2 my-2\" b-198i39k75z><i class=\"fa-regular fa-warning\" b-198i39k75z></i> " +
                "<b b-198i39k75z>Vær opmærksom på, at du er ved at anvise en negativ omkostning til udbetaling.</b></p>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses the sequence numbers from the given value up to six above it, so callers space their
    /// starting numbers at least seven apart (136, 143, 151).
    /// </summary>
    private static void AddWarning(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "p");
        builder.AddAttribute(sequence + 1, "class", "col-12 px-2 my-2");
        builder.AddAttribute(sequence + 2, CssScope);
        builder.AddMarkupContent(sequence + 3, "<i class=\"fa-regular fa-warning\" b-198i39k75z></i> ");
        builder.OpenElement(sequence + 4, "b");
        builder.AddAttribute(sequence + 5, CssScope);
        builder.AddContent(sequence + 6, text);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Only new payouts get the footer text and the preview callback; RefreshState makes the
        // modal show them.
        if (EditMode == FormMode.AddNew)
        {
            EditModal.FooterText =
                "Når udbetalingen overføres til Navision STAT, vil et brev til skadelidte blive gemt under \"Breve\".";

            EditModal.ShowPreview = new EventCallback(this, new Func<Task>(ShowPreview));
            EditModal.RefreshState();
        }

        // Each Single below throws InvalidOperationException on zero or several matches, so
        // initialization stops on inconsistent case data.
        var status = await CaseFileService.GetStatusAsync(CaseFile.CaseFileId);

        var damageStatus = status.DamageTypeStatus.Single(x => x.DamageType == Model.DamageType);
        // The deductible rule must be set before Calculate runs.
        Model.DeductibleRule = damageStatus.DeductibleRule;

        // Distinct makes a card with several items resolve only once.
        var expenseCaseCardIds = Model.ExpenseItems.Select(x => x.ExpenseCaseCardId).Distinct();
        _expenseCards = expenseCaseCardIds
            .Select(id => CaseFile.ExpenseCaseCards.Single(y => y.CaseCardId == id))
            .ToList();

        // Every selected expense card must share one damage type; mixing two types makes Single
        // throw.
        var type = _expenseCards.Select(x => x.DamageType).Distinct().Single();
        AccountingOverview = (await AccountingService.GetAccounting(CaseFile.CaseFileId)).DamageTypeAccountingDict[type];

        // Every selected expense card must point to the same damage assessment card.
        _damageAssessment = CaseFile.DamageAssessmentCaseCards.Single(x =>
            x.CaseCardId == _expenseCards.Select(d => d.DamageAssessmentCaseCardId).Distinct().Single());

        // Looked up by the expense cards' damage type, unlike the deductible rule, which uses
        // Model.DamageType.
        AwardedStatus = status.DamageTypeStatus.Single(x => x.DamageType == type).Awarded;
        AccumulatedStatus = status.DamageTypeStatus.Single(x => x.DamageType == type).Accumulated;

        // Assigned last; BuildRenderTree waits for this field before it renders the body.
        _creditor = CaseFile.CreditorList.Single(x => x.CreditorCaseCardId == Model.CreditorId);

        await Calculate();
    }

    /// <summary>
    /// Recomputes the deductible from the rule, the loss, the accumulated status and the enforce
    /// flag, then derives the payout. Example: loss 10,000 and deductible 1,500 give a payout of
    /// 8,500.
    /// </summary>
    private async Task Calculate()
    {
        DeductibleAmount = Model.DeductibleRule.CalculateDeductible(Model.LossAmount, AccumulatedStatus, Model.EnforceMinimumDeductible);

        Model.ReimburseAmount = Model.LossAmount - DeductibleAmount;

        // The registration time is refreshed on every recalculation, not fixed when the form
        // opens.
        Model.RegisteredAt = DateTimeOffset.Now;
        // VatIncluded must have a value, or .Value throws.
        _vatString = _damageAssessment!.VatIncluded!.Value ? "Inklusive" : "Eksklusive";

        // Reset on each pass so the hint does not linger once its condition no longer holds.
        _notifyUserToEnforceMinDeductible = false;

        // HACK: Notify the caseworker that they could try enforcing min deductible
        // if they got exactly the amount expected when the damage assessment was approved
        if (IsExcessReimbursedIncreased && AwardedStatus!.LossAmount - AccumulatedStatus!.LossAmount >= Model.LossAmount)
        {
            // Example: awarded loss 10,000, accumulated loss 6,000 and model loss 4,000 give 4,000
            // >= 4,000, so the hint is shown.
            _notifyUserToEnforceMinDeductible = true;
            StateHasChanged();
        }

        _allDamageAssessmentsForDamageTypeApproved = CaseFile.DamageAssessmentCaseCards
            .Where(x => x.DamageType == Model.DamageType)
            .All(x => x.IsApproved);

        // A null EditContext or a null AccumulatedReimbursedAfter disables submit. A negative
        // payout is allowed here as long as the accumulated total stays at or above zero.
        EditModal.DisableSubmit = !((EditContext?.Validate() ?? false) &&
                                    AccumulatedReimbursedAfter >= 0 &&
                                    _damageAssessment.IsApproved &&
                                    CreditorIsValid &&
                                    !IsExcessReimbursedIncreased &&
                                    _allDamageAssessmentsForDamageTypeApproved);
        // Makes the modal re-render so its submit button reflects the new flag.
        EditModal.RefreshState();
    }

    private async Task Remove(Guid expenseItemId)
    {
        // Single throws if the id is not in the list; Calculate then reruns so the totals and
        // flags match the smaller list.
        var itemToRemove = Model.ExpenseItems.Single(x => x.ExpenseItemId == expenseItemId);
        Model.ExpenseItems.Remove(itemToRemove);

        await Calculate();
    }

    private string EnforceMinimumDeductibleString()
    {
        // The amount still needed to reach the minimum deductible, formatted as currency in the
        // current culture. Example: minimum 2,000 and accumulated 500 give 1,500. A null minimum
        // counts as 0, so the result can be negative.
        return ((Model.DeductibleRule.MinDeductible ?? 0) - AccumulatedStatus!.DeductibleAmount).ToString("C2");
    }

    private async Task OnEnforceMinimumDeductibleChanged(ChangeEventArgs arg)
    {
        // A checkbox change carries a bool value; null counts as unchecked.
        Model.EnforceMinimumDeductible = (bool)(arg.Value ?? false);

        await Calculate();
    }

    private async Task ShowPreview()
    {
        // Builds the preview from the current, unsaved model and receives an id that goes into the
        // preview URL.
        var reportId = await LetterService.GetReimbursementPreview(CaseFile.CaseFileId, Model);

        var url = $"api/letters/preview/{reportId}/true";
        // Calls the JavaScript function OpenFileInNewTab, which must exist on the host page or the
        // call throws a JSException.
        await JsRuntime.InvokeVoidAsync("OpenFileInNewTab", url);
    }
}
