/*
 * Shows one expense case card read-only: title, creditor, VAT mode, the linked damage assessment,
 * a table of expense items with links to the payouts that covered them, and a total, followed by
 * warnings and action buttons. OnParametersSetAsync looks up the related cards in the CaseFile,
 * rebuilds the payout map, and asks the case file service for the damage type's status to decide
 * which warnings show and whether payout is offered. BuildRenderTree only reads the fields set
 * there. Reimburse collects the unpaid items into a new payout model, shows it in a modal, and
 * saves it only if confirmed.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Client.Shared.CaseFile;

namespace Fenrerix.Client.CaseCards;

/// <summary>
/// The render tree is built by hand; each sequence number is a fixed constant tied to its position
/// in the code, so the same number repeats on every loop pass, which Blazor's diffing expects.
/// </summary>
public class ExpenseDisplayCard : CaseCardComponent<ExpenseCaseCardModel>
{
    [Inject] private IModalService ModalService { get; set; }
    [Inject] private ICaseFileService _caseFileService { get; set; }
    [Inject] private IUserService _userService { get; set; }
    [Inject] private ICaseCardCrudApi<ReimburseCaseCardModel> _reimburseCrudApi { get; set; }
    [Inject] private ICaseCardCrudApi<ExpenseCaseCardModel> _expenseCrudApi { get; set; }

    /// <summary>
    /// Maps payout card ids to their cards so the table can link paid items; cleared and refilled
    /// on every parameter set.
    /// </summary>
    private IDictionary<Guid, ReimburseCaseCardModel> _reimburseCaseCards =
        new Dictionary<Guid, ReimburseCaseCardModel>();

    /// <summary>
    /// The same command instance goes to the delete/edit dialog component and to the "Redigér"
    /// button, so both act on one command.
    /// </summary>
    public DelegateCommand EditCommand { get; } = new();

    private DamageAssessmentCaseCardModel _damageAssessment;
    private CreditorModel _creditor;
    /// <summary>
    /// Derived in OnParametersSetAsync from the damage assessment's VatIncluded flag, not from the
    /// expense itself.
    /// </summary>
    public string _vatString { get; set; }
    private IList<string> _statusMessages = new List<string>();
    private bool _allDamageAssessmentCardsAreApproved;
    private bool _supervisorCaseFileApprovalNotNeededOrIsApproved;
    /// <summary>
    /// Starts true on each parameter set and is switched off by any failed payout check.
    /// </summary>
    private bool _isReimburseAvailable;
    private bool _disableDelete;
    private string _deleteText;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Everything is wrapped in DisplayCard, which receives the card through its base
        // CaseCardModel type.
        builder.OpenComponent<DisplayCard>(0);
        builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "d-flex flex-column gap-2");

            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "row mb-2 g-0");
            content.OpenComponent<SytenexDisplayField>(7);
            content.AddComponentParameter(8, "class", "col-5");
            content.AddComponentParameter(9, "Label", "Titel");
            content.AddAttribute(10, "ChildContent", (RenderFragment)(field => field.AddContent(11, CaseCard.Title)));
            content.CloseComponent();
            content.AddMarkupContent(12, "\r\n            ");
            content.OpenComponent<SytenexDisplayField>(13);
            content.AddComponentParameter(14, "class", "col-4");
            content.AddComponentParameter(15, "Label", "Kreditor");
            // A missing creditor leaves _creditor null, so this field renders empty instead of
            // throwing.
            content.AddAttribute(16, "ChildContent", (RenderFragment)(field => field.AddContent(17, _creditor?.Name)));
            content.CloseComponent();
            content.AddMarkupContent(18, "\r\n            ");
            content.OpenComponent<SytenexDisplayField>(19);
            content.AddComponentParameter(20, "class", "col-3");
            content.AddComponentParameter(21, "Label", "Moms");
            content.AddAttribute(22, "ChildContent", (RenderFragment)(field => field.AddContent(23, _vatString)));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(24, "\r\n        ");

            content.OpenElement(25, "div");
            content.AddAttribute(26, "class", "row mb-2 g-0");
            content.OpenComponent<SytenexDisplayField>(27);
            content.AddComponentParameter(28, "class", "col-5");
            content.AddComponentParameter(29, "Label", "Skadesopgørelse");
            content.AddAttribute(30, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenElement(31, "a");
                // The link is built from the case file number and the damage assessment id, e.g.
                // "/sager/{number}/taksation/{id}".
                field.AddAttribute(32, "href", $"/sager/{CaseFile.CaseFileNumber}/taksation/{CaseCard.DamageAssessmentCaseCardId}");
                // _damageAssessment is dereferenced without a null check; the Single lookup in
                // OnParametersSetAsync throws before this point if the assessment is missing.
                field.AddContent(33, _damageAssessment.Title);
                field.CloseElement();
            }));
            content.CloseComponent();
            content.AddMarkupContent(34, "\r\n            ");
            content.OpenComponent<SytenexDisplayField>(35);
            content.AddComponentParameter(36, "class", "col-5");
            content.AddComponentParameter(37, "Label", "Skadetype");
            content.AddAttribute(38, "ChildContent", (RenderFragment)(field =>
                field.AddContent(39, EnumHelper.GetDisplayNameOrNull<DamageType>(_damageAssessment.DamageType))));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(40, "\r\n\r\n        ");

            content.OpenElement(41, "div");
            content.AddAttribute(42, "class", "row");
            content.OpenElement(43, "div");
            content.AddAttribute(44, "class", "col-12");
            content.OpenElement(45, "table");
            content.AddAttribute(46, "class", "sytenex-table");
            content.AddMarkupContent(47, "<thead><tr><th class=\"col-5\">Beskrivelse</th>\r\n                            <th class=\"col-3\">Kategori</th>\r\n                            <th class=\"col-2 text-end\">Omkostning</th>\r\n                            <th class=\"col-2 text-end\">Udbetalt</th></tr></thead>\r\n                    ");
            content.OpenElement(48, "tbody");
            // One row per item; rows already tied to a payout get the muted class.
            foreach (var item in CaseCard.Items)
            {
                content.OpenElement(49, "tr");
                content.AddAttribute(50, "class", item.ReimburseCaseCardId.HasValue ? "muted-text-area" : "");
                content.OpenElement(51, "td");
                content.AddContent(52, item.Description);
                content.CloseElement();
                content.AddMarkupContent(53, "\r\n                                ");
                content.OpenElement(54, "td");
                content.AddContent(55, item.Category);
                content.CloseElement();
                content.AddMarkupContent(56, "\r\n                                ");
                content.OpenElement(57, "td");
                content.AddAttribute(58, "class", "text-end");
                // A null Expense gives an empty cell; otherwise "N2" formats with two decimals and
                // group separators in the current culture, e.g. 1234.5 becomes "1,234.50" under an
                // English culture.
                content.AddContent(59, item.Expense?.ToString("N2"));
                content.CloseElement();
                content.AddMarkupContent(60, "\r\n                                ");
                content.OpenElement(61, "td");
                content.AddAttribute(62, "class", "text-end");
                // The payout link needs both an id on the item and an entry in the map; the map is
                // filled from these same items, so a paid item normally finds its card.
                if (item.ReimburseCaseCardId.HasValue
                    && _reimburseCaseCards.TryGetValue(item.ReimburseCaseCardId.Value, out var reimburse))
                {
                    content.OpenElement(63, "a");
                    content.AddAttribute(64, "href", $"/sager/{CaseFile.CaseFileNumber}/udbetalinger/{reimburse.CaseCardId}");
                    // The link text is the payout's registration date, not an amount.
                    content.AddContent(65, DisplayDateExtensions.ToSytenexListDate(reimburse.RegisteredAt));
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
            }
            content.OpenElement(66, "tr");
            content.AddAttribute(67, "class", "table-total");
            content.AddMarkupContent(68, "<td colspan=\"2\" class=\"text-end\">Total</td>\r\n                            ");
            content.OpenElement(69, "td");
            content.AddAttribute(70, "class", "table-total text-end");
            // The total comes from the model's TotalExpense rather than from summing the rows
            // here.
            content.AddContent(71, CaseCard.TotalExpense.ToString("N2"));
            content.CloseElement();
            content.AddMarkupContent(72, "\r\n                            <td></td>");
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // Warnings and buttons appear only for the current version of the card in an open
            // case.
            if (!IsHistoricCard && !CaseFile.CaseClosed)
            {
                // The messages come from the checks in OnParametersSetAsync; an empty list means
                // no alert box at all.
                if (_statusMessages.Any())
                {
                    content.OpenElement(73, "div");
                    content.AddAttribute(74, "class", "alert alert-warning p-1");
                    content.AddAttribute(75, "role", "alert");
                    content.OpenElement(76, "ul");
                    content.AddAttribute(77, "class", "m-0 gap-2");
                    foreach (var message in _statusMessages)
                    {
                        content.OpenElement(78, "li");
                        content.AddContent(79, message);
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.CloseElement();
                }

                content.OpenElement(80, "div");
                content.AddAttribute(81, "class", "d-flex justify-content-end gap-3");
                // Only users with the Caseworker role on this case file see the buttons inside.
                content.OpenComponent<CaseFileAuthorizeView>(82);
                content.AddComponentParameter(83, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                content.AddAttribute(84, "ChildContent", (RenderFragment)(buttons =>
                {
                    // Hidden when every item is already paid or when any payout check failed.
                    if (_isReimburseAvailable)
                    {
                        buttons.OpenComponent<SytenexButton>(85);
                        buttons.AddComponentParameter(86, "Execute", new Func<Task>(Reimburse));
                        buttons.AddAttribute(87, "ChildContent", (RenderFragment)(button => button.AddContent(88, "Anvis til udbetaling")));
                        buttons.CloseComponent();
                    }

                    // This component handles both editing and deleting. It receives the delete
                    // callback, plus a flag and warning text that block deletion when the card is
                    // not deletable.
                    buttons.OpenComponent<SytenexDeleteCaseCardCommand<ExpenseCaseCardModel, ExpenseCaseCardForm>>(89);
                    buttons.AddComponentParameter(90, "Command", EditCommand);
                    buttons.AddComponentParameter(91, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    buttons.AddComponentParameter(92, "DialogTitle", "Redigér omkostning");
                    buttons.AddComponentParameter(93, "Delete", EventCallback.Factory.Create<ExpenseCaseCardModel>(this, Delete));
                    buttons.AddComponentParameter(94, "DeleteButtonText", "Slet omkostning");
                    buttons.AddComponentParameter(95, "DisableDelete", _disableDelete);
                    buttons.AddComponentParameter(96, "DeleteWarningText", _deleteText);
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(97, "\r\n                    ");
                    buttons.OpenComponent<SytenexCommandButton>(98);
                    buttons.AddComponentParameter(99, "class", "btn btn-primary");
                    buttons.AddComponentParameter(100, "Command", (ICommand)EditCommand);
                    buttons.AddComponentParameter(101, "Disabled", CaseFile.CaseClosed);
                    buttons.AddAttribute(102, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(103, "<i class=\"fa-duotone fa-pencil\"></i>");
                        button.AddMarkupContent(104, "<span>Redigér</span>");
                    }));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Single throws if the case file has no damage assessment with this id, or more than one.
        // The creditor uses SingleOrDefault, so a missing creditor is allowed.
        _damageAssessment = CaseFile.DamageAssessmentCaseCards.Single(x => x.CaseCardId == CaseCard.DamageAssessmentCaseCardId);
        _creditor = CaseFile.CreditorList.SingleOrDefault(x => x.CreditorCaseCardId == CaseCard.CreditorCaseCardId);
        
        // VatIncluded must have a value here, since .Value throws on null. True gives "Inklusive",
        // false gives "Eksklusive".
        _vatString = _damageAssessment.VatIncluded.Value ? "Inklusive" : "Eksklusive" ;
        // Clearing first keeps entries from earlier parameters out. Distinct is needed because Add
        // throws on a duplicate key: three items paid by one payout yield one entry.
        _reimburseCaseCards.Clear();
        foreach (var id in CaseCard.Items
                     .Where(x => x.ReimburseCaseCardId.HasValue)
                     .Select(x => x.ReimburseCaseCardId.Value)
                     .Distinct())
        {
            // Every payout id referenced by an item must match exactly one payout card in the case
            // file, or Single throws.
            _reimburseCaseCards.Add(id, CaseFile.ReimburseCaseCards.Single(x => x.CaseCardId == id));
        }

        // Blazor can render while this call is awaited, which is why the lookups BuildRenderTree
        // dereferences are assigned above this line.
        var damageTypeStatus = await _caseFileService.GetDamageTypeStatusAsync(CaseFile.CaseFileId, CaseCard.DamageType);
        _statusMessages.Clear();

        // Every check runs, so all failing reasons are listed together. For example, a flood case
        // with an unapproved assessment and no supervisor approval shows two messages.
        _isReimburseAvailable = true;
        // When every item is already paid there is nothing left to pay out; the button is hidden
        // and no warnings are added.
        if (CaseCard.Items.All(x => x.ReimburseCaseCardId.HasValue))
        {
            _isReimburseAvailable = false;
        }
        else
        {
            if (!damageTypeStatus.AllDamageAssessmentsForDamageTypeAreApproved)
            {
                _statusMessages.Add($"Ikke alle skadesopgørelser vedrørende \"{CaseCard.DamageType.GetDisplayName()}\" er godkendt.");
                _isReimburseAvailable = false;
            }
            
            // The pattern groups first, so this reads (StormSurge or Flood) and not
            // supervisor-approved. Only those two loss event types need that approval.
            if (CaseFile.LossEventType is LossEventType.StormSurge or LossEventType.Flood && !damageTypeStatus.IsSupervisorApproved)
            {
                _statusMessages.Add("Sagen er ikke godkendt af sekretariatet. Der kan ikke udbetales.");
                _isReimburseAvailable = false;
            }

            if (damageTypeStatus.LossEventIsUndeclared)
            {
                _statusMessages.Add($"Sagen er ikke tilknyttet en hændelse. Der kan ikke udbetales for uerklærede hændelser.");
                _isReimburseAvailable = false;
            }
        }

        // The model's IsDeletable decides the flag, and the text follows it: a refusal explaining
        // that payout is already issued, or a plain confirmation question.
        _disableDelete = !CaseCard.IsDeletable;
        _deleteText = _disableDelete
            ? "Omkostningen kan ikke slettes, da der allerede er anvist udbetaling af erstatning for en eller flere af omkostningsposterne"
            : "Vil du slette omkostningen?";
        
        // The base call runs last, after every field used in rendering has been set.
        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Deletes the displayed card through the API using the case file id and this card's id; the
    /// model argument passed in is not used.
    /// </summary>
    private async Task Delete(ExpenseCaseCardModel model)
    {
        await _expenseCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    /// <summary>
    /// CreditorCaseCardId must be set, since the ! and .Value throw if the expense has no creditor.
    /// </summary>
    public async Task Reimburse()
    {
        var reimburseCaseCardModel = new ReimburseCaseCardModel
        {
            DamageType = CaseCard.DamageType,
            ExpenseItems = new List<ReimburseExpenseItemModel>(),
            CreditorId = CaseCard.CreditorCaseCardId!.Value
        };

        // Only items not yet linked to a payout are included, so paying out again never repeats an
        // item. Each item gets a fresh ReimburseItemId.
        foreach (var item in CaseCard.Items.Where(x=>!x.ReimburseCaseCardId.HasValue))
        {
            reimburseCaseCardModel.ExpenseItems.Add(new ReimburseExpenseItemModel
            {
                Description = item.Description,
                Category = item.Category,
                ExpenseAmount = item.Expense.GetValueOrDefault(),
                ExpenseItemId = item.ExpenseItemId,
                ExpenseCaseCardId = CaseCard.CaseCardId,
                ReimburseItemId = Guid.NewGuid()
            });
        }

        var options = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add("Model", reimburseCaseCardModel);
        parameters.Add("Title", "Udbetaling af erstatning");
        parameters.Add("EditMode", FormMode.AddNew);
        parameters.Add("CaseFile", CaseFile);
        // The modal opens in add-new mode with the case file passed along; the model object it
        // receives is the same variable later passed to AddAsync.
        var modal = ModalService.Show<EditModal<ReimburseCaseCardModel, ReimburseCaseCardForm>>("", parameters, options);

        var result = await modal.Result;
        // Cancelling returns before anything is saved or any notification is sent.
        if (result.Cancelled)
        {
            return;
        }
        
        await _reimburseCrudApi.AddAsync(CaseFile.CaseFileId, reimburseCaseCardModel);
        // Runs only after the add has completed.
        await _caseFileService.NotifyChangedAsync();
    }
}
