/*
 * Renders a case file's expenses page as a hand-built Blazor render tree and lets a caller add an
 * expense tied to a damage assessment. The header, the status messages and the add command
 * component render only when the case file is set. The three fixed cascading values and the card
 * list always render, and RenderCaseCards produces nothing while there is no case file.
 * AddExpenseCommand is shared by the dropdown item and the SytenexNewCaseCardCommand at the end of
 * the tree. OnParametersSetAsync picks this page's notification list by PageName before the base
 * class logic runs.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/omkostninger/")]
[Route("/sager/{CaseFileNumber}/omkostninger/{CaseCardId}")]
public class ExpensesPage : CaseFilePageBase
{
    [Inject]
    private ICaseCardCrudApi<ExpenseCaseCardModel> CaseCardCrudApi { get; set; }

    /// <summary>
    /// Key used to look up this page's entry in PageNotificationsDict.
    /// </summary>
    protected override string PageName => "omkostninger";

    /// <summary>
    /// The dropdown item calls Execute on this instance, and the same instance is handed to
    /// SytenexNewCaseCardCommand below, which links the two.
    /// </summary>
    public DelegateCommand AddExpenseCommand = new DelegateCommand();

    /// <summary>
    /// Starts as an empty list so the cascade has a non-null value when no notifications are stored
    /// for this page.
    /// </summary>
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CaseFile != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
            builder.AddMarkupContent(2, "<h4>Omkostninger</h4>");
            builder.OpenComponent<CaseFileAuthorizeView>(3);
            builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(authorizedBuilder =>
            {
                authorizedBuilder.OpenComponent<SytenexDropdownButton>(0);
                authorizedBuilder.AddComponentParameter(1, "Text", "Tilføj...");
                authorizedBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(dropdownBuilder =>
                {
                    dropdownBuilder.OpenComponent<SytenexCommandDropdownItem>(0);
                    dropdownBuilder.AddComponentParameter(1, "Execute", new Func<Task>(AddExpenseCommand.Execute));
                    // Evaluated at render time, so the item reflects CaseClosed as of the latest
                    // render.
                    dropdownBuilder.AddComponentParameter(2, "CanExecute", !CaseFile!.CaseClosed);
                    dropdownBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, "Omkostning")));
                    dropdownBuilder.CloseComponent();
                }));
                authorizedBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SytenexStatusMessageGroup>(6);
            builder.AddComponentParameter(7, "Messages", PageStatusMessages);
            builder.AddComponentParameter(8, "Page", (CaseFilePageBase)this);
            builder.CloseComponent();
        }

        // Rendered even when CaseFile is null, in which case a null CaseFileModel is cascaded and
        // RenderCaseCards returns without adding anything.
        builder.OpenComponent<CascadingValue<CaseCardLocator>>(9);
        builder.AddComponentParameter(10, "Value", CaseCardLocator);
        builder.AddComponentParameter(11, "IsFixed", true);
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(locatorBuilder =>
        {
            locatorBuilder.OpenComponent<CascadingValue<CaseFileModel>>(0);
            locatorBuilder.AddComponentParameter(1, "Value", CaseFile);
            locatorBuilder.AddComponentParameter(2, "IsFixed", true);
            locatorBuilder.AddComponentParameter(3, "ChildContent", (RenderFragment)(caseFileBuilder =>
            {
                caseFileBuilder.OpenComponent<CascadingValue<IList<NotificationInfo>>>(0);
                caseFileBuilder.AddComponentParameter(1, "Value", _pageNotifications);
                caseFileBuilder.AddComponentParameter(2, "IsFixed", true);
                caseFileBuilder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderCaseCards);
                caseFileBuilder.CloseComponent();
            }));
            locatorBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if (CaseFile != null)
        {
            builder.OpenComponent<SytenexNewCaseCardCommand<ExpenseCaseCardModel, ExpenseCaseCardForm>>(13);
            builder.AddComponentParameter(14, "Command", AddExpenseCommand);
            builder.AddComponentParameter(15, "DialogTitle", "Tilføj omkostning");
            builder.CloseComponent();
        }
    }

    private void RenderCaseCards(RenderTreeBuilder builder)
    {
        if (CaseFile == null)
        {
            return;
        }

        // The hint waits for CaseFileLoaded so it does not flash during loading. The loop below
        // still runs after the hint and adds nothing for an empty collection.
        if (CaseFile.ExpenseCaseCards.IsNullOrEmpty() && CaseFileLoaded)
        {
            builder.OpenComponent<SytenexInfoMessage>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(messageBuilder =>
                messageBuilder.AddMarkupContent(0, "Her bliver omkostningerne vist, når de er registeret af sagsbehandler.")));
            builder.CloseComponent();
        }

        // Cards appear in the collection's own order, with no sorting applied here.
        foreach (var expense in CaseFile.ExpenseCaseCards)
        {
            builder.OpenComponent<ExpenseDisplayCard>(2);
            builder.AddComponentParameter(3, "CaseCard", expense);
            builder.AddComponentParameter(4, "ScrollToElement", ScrollToElement(expense.CaseCardId));
            // Keying on the model keeps each card's component instance with its expense across
            // re-renders, so inserting or removing one does not rebind its neighbours.
            builder.SetKey(expense);
            builder.CloseComponent();
        }
    }

    protected override Task OnParametersSetAsync()
    {
        // When there is no entry for this page, the current list is kept.
        if (PageNotificationsDict.TryGetValue(PageName, out IList<NotificationInfo>? value))
        {
            _pageNotifications = value;
        }

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Opens the add-expense dialog with DamageAssessmentCaseCardId preset to the given id. Unless
    /// the dialog is cancelled, it saves the same model object through CaseCardCrudApi.AddAsync.
    /// </summary>
    public async Task AddExpenseCaseCardForDamageAssessment(Guid damageAssessmentCaseCardId)
    {
        var model = new ExpenseCaseCardModel
        {
            DamageAssessmentCaseCardId = damageAssessmentCaseCardId
        };

        var options = new ModalOptions();

        var parameters = new ModalParameters();

        parameters.Add(nameof(EditModal<ExpenseCaseCardModel, ExpenseCaseCardForm>.Model), model);
        parameters.Add(nameof(EditModal<ExpenseCaseCardModel, ExpenseCaseCardForm>.Title), "Tilføj omkostning");
        parameters.Add(nameof(EditModal<ExpenseCaseCardModel, ExpenseCaseCardForm>.EditMode), FormMode.AddNew);
        parameters.Add(nameof(EditModal<ExpenseCaseCardModel, ExpenseCaseCardForm>.CaseFile), CaseFile);

        // The modal's Result task completes when the dialog closes, and Cancelled tells a
        // dismissal from a confirmed form.
        var result = await ModalService.Show<EditModal<ExpenseCaseCardModel, ExpenseCaseCardForm>>
            (string.Empty, parameters, options).Result;

        if (result.Cancelled)
        {
            return;
        }

        // CaseFile! assumes the case file is loaded while the dialog is open.
        await CaseCardCrudApi.AddAsync(CaseFile!.CaseFileId, model);
    }
}
