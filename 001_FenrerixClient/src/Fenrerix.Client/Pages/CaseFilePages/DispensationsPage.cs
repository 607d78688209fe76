/*
 * Renders a case file's dispensation page as a hand-built Blazor render tree. It shows a header
 * with role-gated add dropdowns, then the status messages, then each dispensation request followed
 * by the approvals that point back to it. The case card locator, the case file and this page's
 * notification list are passed down to the cards as three nested fixed cascading values. The two
 * DelegateCommand fields are shared by the dropdown items and by the SytenexNewCaseCardCommand
 * components rendered last. AddDispensationApprovalForDispensationRequest opens an approval dialog
 * with the request id preset and saves the result through the injected API.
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
[Route("/sager/{CaseFileNumber}/dispensation/")]
[Route("/sager/{CaseFileNumber}/dispensation/{CaseCardId}")]
public class DispensationsPage : CaseFilePageBase
{
    [Inject]
    private ICaseCardCrudApi<DispensationApprovalCaseCardModel> DispensationApprovalCaseCardCrudApi { get; set; }

    /// <summary>
    /// Each command instance is passed to a dropdown item, which calls its Execute, and to a
    /// SytenexNewCaseCardCommand at the end of the tree. Sharing the same instance is what links a
    /// click to that component.
    /// </summary>
    public DelegateCommand AddDispensationRequest = new();
    public DelegateCommand AddDispensationApproval = new();

    /// <summary>
    /// Key used to look up this page's entry in PageNotificationsDict.
    /// </summary>
    protected override string PageName => "dispensation";

    /// <summary>
    /// Starts as an empty list so the cascade below has a non-null value when the dictionary has no
    /// entry for this page. OnParametersSetAsync replaces it rather than merging into it.
    /// </summary>
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until the case file is present. RenderAddDropdown relies on this
        // when it dereferences CaseFile!.
        if (CaseFile == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
        builder.AddMarkupContent(2, "<h4>Dispensation</h4>");
        // Each authorize view gets a single role and wraps its own dropdown, so request and
        // approval entries are gated separately.
        builder.OpenComponent<CaseFileAuthorizeView>(3);
        builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
        builder.AddAttribute(5, "ChildContent", RenderAddDropdown(AddDispensationRequest, "Anmodning om dispensation"));
        builder.CloseComponent();
        builder.OpenComponent<CaseFileAuthorizeView>(6);
        builder.AddComponentParameter(7, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
        builder.AddAttribute(8, "ChildContent", RenderAddDropdown(AddDispensationApproval, "Godkendelse af dispensation"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<SytenexStatusMessageGroup>(9);
        builder.AddComponentParameter(10, "Messages", PageStatusMessages);
        builder.AddComponentParameter(11, "Page", (CaseFilePageBase)this);
        builder.CloseComponent();

        // Blazor does not track changes to a fixed cascading value, so replacing one of these
        // objects is not pushed to already rendered cards through the cascade.
        builder.OpenComponent<CascadingValue<CaseCardLocator>>(12);
        builder.AddComponentParameter(13, "Value", CaseCardLocator);
        builder.AddComponentParameter(14, "IsFixed", true);
        // Sequence numbers restart at 0 inside each RenderFragment because each fragment builds
        // its own range of frames.
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(locatorBuilder =>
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

        // The dialog titles set here are the only per-type configuration besides the command.
        builder.OpenComponent<SytenexNewCaseCardCommand<DispensationRequestCaseCardModel, DispensationRequestCaseCardForm>>(16);
        builder.AddComponentParameter(17, "Command", AddDispensationRequest);
        builder.AddComponentParameter(18, "DialogTitle", "Tilføj anmodning om dispensation");
        builder.CloseComponent();
        builder.OpenComponent<SytenexNewCaseCardCommand<DispensationApprovalCaseCardModel, DispensationApprovalCaseCardForm>>(19);
        builder.AddComponentParameter(20, "Command", AddDispensationApproval);
        builder.AddComponentParameter(21, "DialogTitle", "Tilføj godkendelse af dispensation");
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment rather than writing into the caller's builder, so it can be handed to the
    /// authorize view as ChildContent. The item's CanExecute is false for a closed case.
    /// </summary>
    private RenderFragment RenderAddDropdown(DelegateCommand command, string itemText) => builder =>
    {
        builder.OpenComponent<SytenexDropdownButton>(0);
        builder.AddComponentParameter(1, "Text", "Tilføj...");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(dropdownBuilder =>
        {
            dropdownBuilder.OpenComponent<SytenexCommandDropdownItem>(0);
            dropdownBuilder.AddComponentParameter(1, "Execute", new Func<Task>(command.Execute));
            dropdownBuilder.AddComponentParameter(2, "CanExecute", !CaseFile!.CaseClosed);
            dropdownBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(0, itemText)));
            dropdownBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Only approvals whose RequestCaseCardId matches a listed request are rendered, so an approval
    /// pointing at an absent request does not appear.
    /// </summary>
    private void RenderCaseCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-4");

        if (CaseFile != null)
        {
            // CaseFileLoaded keeps the empty hint hidden until loading has finished. Before that,
            // the else branch enumerates whatever requests are present.
            if (CaseFile.DispensationRequests.IsNullOrEmpty() && CaseFileLoaded)
            {
                builder.OpenComponent<SytenexInfoMessage>(2);
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(messageBuilder =>
                    messageBuilder.AddContent(0, "Her bliver anmodninger og godkendelser af dispensation vist.")));
                builder.CloseComponent();
            }
            else
            {
                foreach (var request in CaseFile.DispensationRequests)
                {
                    builder.OpenComponent<DispensationRequestDisplayCard>(4);
                    builder.AddComponentParameter(5, "CaseCard", request);
                    builder.AddComponentParameter(6, "ScrollToElement", ScrollToElement(request.CaseCardId));
                    // Keying on the model keeps each card's component instance paired with its
                    // request across re-renders, instead of matching cards by position.
                    builder.SetKey(request);
                    builder.CloseComponent();

                    // The approval list is scanned once per request. For example, 3 requests and 5
                    // approvals give 15 comparisons.
                    foreach (var approval in CaseFile.DispensationApprovals.Where(x => x.RequestCaseCardId == request.CaseCardId))
                    {
                        builder.OpenComponent<DispensationApprovalDisplayCard>(7);
                        builder.AddComponentParameter(8, "CaseCard", approval);
                        builder.AddComponentParameter(9, "ScrollToElement", ScrollToElement(approval.CaseCardId));
                        builder.SetKey(approval);
                        builder.CloseComponent();
                    }
                }
            }
        }

        builder.CloseElement();
    }

    protected override Task OnParametersSetAsync()
    {
        // When the dictionary has no entry for this page, the current list is kept, which is the
        // initial empty one on first use.
        if (PageNotificationsDict.TryGetValue(PageName, out IList<NotificationInfo>? value))
        {
            _pageNotifications = value;
        }

        return base.OnParametersSetAsync();
    }

    public async Task AddDispensationApprovalForDispensationRequest(Guid dispensationRequestId)
    {
        var model = new DispensationApprovalCaseCardModel
        {
            RequestCaseCardId = dispensationRequestId
        };

        var options = new ModalOptions();

        var parameters = new ModalParameters();

        // nameof yields only the member name, so the type arguments written here do not affect the
        // parameter keys passed to the approval modal.
        parameters.Add(nameof(EditModal<DispensationRequestCaseCardModel, DispensationRequestCaseCardForm>.Model), model);
        parameters.Add(nameof(EditModal<DispensationRequestCaseCardModel, DispensationRequestCaseCardForm>.Title), "Tilføj godkendelse af dispensation");
        parameters.Add(nameof(EditModal<DispensationRequestCaseCardModel, DispensationRequestCaseCardForm>.EditMode),
            FormMode.AddNew);
        parameters.Add(nameof(EditModal<DispensationRequestCaseCardModel, DispensationRequestCaseCardForm>.CaseFile), CaseFile);

        // The model that is later saved is the same object that was passed to the modal as Model.
        var result = await ModalService.Show<EditModal<DispensationApprovalCaseCardModel, DispensationApprovalCaseCardForm>>
            (string.Empty, parameters, options).Result;

        if (result.Cancelled)
        {
            return;
        }

        // CaseFile! assumes the page's case file is loaded while the dialog is open.
        await DispensationApprovalCaseCardCrudApi.AddAsync(CaseFile!.CaseFileId, model);
    }
}
