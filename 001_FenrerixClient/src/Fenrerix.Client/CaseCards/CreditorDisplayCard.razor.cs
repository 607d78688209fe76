/*
 * Renders a creditor case card and drives its approval workflow. On initialization, the signed-in
 * user's id is read from the cascaded authentication state. Each parameter update then derives
 * three things: whether deletion is blocked because an expense card references this creditor,
 * whether approval is still pending, and whether the current user created the card. The markup
 * shows the name and comment, an address plus a CPR or CVR number for domestic creditors, the
 * creator, the approver and a status text. For non-historic cards it adds buttons limited by role.
 * Approve and Deactivate each open a confirmation modal and call the creditor controller only when
 * the modal was not cancelled; Delete goes through the generic CRUD API.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using System.Security.Claims;

namespace Fenrerix.Client.CaseCards;

public class CreditorDisplayCard : CaseCardComponent<CreditorCaseCardModel>
{
    #region Declarations

    /// <summary>
    /// Handles approving and deactivating; deleting uses the separate generic CRUD API below.
    /// </summary>
    [Inject]
    private ICreditorCaseCardController CreditorController { get; set; } = null!;

    [Inject]
    private ICaseCardCrudApi<CreditorCaseCardModel> CaseCardCrudApi { get; set; } = null!;

    /// <summary>
    /// Provided by an ancestor that cascades the authentication state; CheckCreatingUser awaits it
    /// to read the user's claims.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

    public DelegateCommand EditCommand = new();

    /// <summary>
    /// Recomputed in OnParametersSet from the case file's expense cards and passed straight to the
    /// delete component.
    /// </summary>
    private bool DisableDelete = false;
    private string DeleteWarningText = null!;

    /// <summary>
    /// _isApprovalMissingAndActive holds only for cards that are neither approved nor deactivated;
    /// _userIsCreatingCaseworker holds when the card's creating transaction carries _userId, which
    /// CheckCreatingUser fills in.
    /// </summary>
    private bool _isApprovalMissingAndActive;
    private bool _userIsCreatingCaseworker;
    private Guid _userId;

    #endregion

    #region HTML

    /// <summary>
    /// Each integer passed to the builder is a Blazor diff sequence number, so added elements need
    /// fresh numbers.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Fenrerix.Client.CaseCards.DisplayCard>(0);
        __builder.AddComponentParameter(1, "CaseCard", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Models.CaseCards.CaseCardModel>(CaseCard));
        // StartCollapsed follows IsDeactivated: it is true for deactivated creditors and false for
        // active ones.
        __builder.AddComponentParameter(2, "StartCollapsed", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(CaseCard.IsDeactivated));
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "d-flex flex-column gap-2");

            __builder2.OpenElement(6, "div");
            __builder2.AddAttribute(7, "class", "row");

            __builder2.OpenComponent<SytenexDisplayField>(8);
            __builder2.AddComponentParameter(9, "Label", "Navn");
            __builder2.AddComponentParameter(10, "class", "col-4");
            __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(12, CaseCard.Name)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(13, "\r\n            ");

            __builder2.OpenComponent<SytenexDisplayField>(14);
            __builder2.AddComponentParameter(15, "Label", "Kommentar");
            __builder2.AddComponentParameter(16, "class", "col-4");
            __builder2.AddAttribute(17, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<SytenexLineDelimitedText>(18);
                __builder3.AddComponentParameter(19, "Value", CaseCard.Comment);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();

            __builder2.CloseElement();

            // The address and identity-number row appears only for creditors that are not foreign;
            // foreign creditors skip the whole row.
            if (!CaseCard.IsForeign)
            {
                __builder2.OpenElement(20, "div");
                __builder2.AddAttribute(21, "class", "row");

                __builder2.OpenComponent<SytenexDisplayField>(22);
                __builder2.AddComponentParameter(23, "Label", "Adresse");
                __builder2.AddComponentParameter(24, "class", "col-4");
                __builder2.AddAttribute(25, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(26, "div");
                    __builder3.AddAttribute(27, "class", "d-flex flex-column");
                    __builder3.OpenElement(28, "span");
                    __builder3.AddContent(29, CaseCard.Address);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(30, "\r\n                        ");
                    __builder3.OpenElement(31, "div");
                    __builder3.OpenElement(32, "span");
                    __builder3.AddContent(33, CaseCard.PostalCode);
                    __builder3.CloseElement();
                    __builder3.AddContent(34, " ");
                    __builder3.OpenElement(35, "span");
                    __builder3.AddContent(36, CaseCard.City);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(37, "\r\n                        ");
                    __builder3.OpenElement(38, "span");
                    __builder3.AddContent(39, CaseCard.Country);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();

                // CVR takes precedence. When Cvr is null or empty, the CPR field is shown even if
                // Cpr is empty too; for example, Cvr "" with a Cpr set shows CPR, while any
                // non-empty Cvr shows CVR and hides CPR.
                if (string.IsNullOrEmpty(CaseCard.Cvr))
                {
                    __builder2.OpenComponent<SytenexDisplayField>(40);
                    __builder2.AddComponentParameter(41, "Label", "CPR-nummer");
                    __builder2.AddComponentParameter(42, "class", "col-4");
                    __builder2.AddAttribute(43, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(44, CaseCard.Cpr)));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<SytenexDisplayField>(45);
                    __builder2.AddComponentParameter(46, "Label", "CVR-nummer");
                    __builder2.AddComponentParameter(47, "class", "col-4");
                    __builder2.AddAttribute(48, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(49, CaseCard.Cvr)));
                    __builder2.CloseComponent();
                }

                __builder2.CloseElement();
            }

            __builder2.OpenElement(50, "div");
            __builder2.AddAttribute(51, "class", "row mt-3");

            __builder2.OpenComponent<SytenexDisplayField>(52);
            __builder2.AddComponentParameter(53, "Label", "Oprettet af");
            __builder2.AddComponentParameter(54, "class", "col-4");
            // A null transaction renders an empty field rather than throwing; the approver field
            // below behaves the same way.
            __builder2.AddAttribute(55, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(56, CaseCard.CreatedTransaction?.UserName)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(57, "\r\n            ");

            __builder2.OpenComponent<SytenexDisplayField>(58);
            __builder2.AddComponentParameter(59, "Label", "Godkendt af");
            __builder2.AddComponentParameter(60, "class", "col-4");
            __builder2.AddAttribute(61, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(62, CaseCard.ApprovedTransaction?.UserName)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(63, "\r\n            ");

            __builder2.OpenComponent<SytenexDisplayField>(64);
            __builder2.AddComponentParameter(65, "Label", "Status");
            __builder2.AddComponentParameter(66, "class", "col-4");
            __builder2.AddAttribute(67, "ChildContent", (RenderFragment)(__builder3 =>
                __builder3.AddContent(68, CaseCard.IsDeactivated ? "Deaktiveret" : CaseCard.IsApproved ? "Godkendt" : _userIsCreatingCaseworker ? "Afventer anden sagsbehandlers godkendelse" : "Afventer godkendelse")));
            __builder2.CloseComponent();

            __builder2.CloseElement();

            // Historic cards get no buttons at all, so approving, deactivating, editing and
            // deleting happen only on current cards.
            if (!IsHistoricCard)
            {
                __builder2.OpenElement(69, "div");
                __builder2.AddAttribute(70, "class", "d-flex justify-content-end gap-3");

                __builder2.OpenComponent<CaseFileAuthorizeView>(71);
                // All buttons sit inside an authorize view for the Caseworker role.
                __builder2.AddComponentParameter(72, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                __builder2.AddAttribute(73, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    // The approve button appears only while approval is pending and the current
                    // user did not create the card, so the creator never sees it. For the creator,
                    // the status text instead reads as waiting for another caseworker.
                    if (_isApprovalMissingAndActive && !_userIsCreatingCaseworker)
                    {
                        __builder3.OpenComponent<SytenexButton>(74);
                        __builder3.AddComponentParameter(75, "Execute", (Func<Task>)Approve);
                        __builder3.AddComponentParameter(76, "Disabled", _userIsCreatingCaseworker);
                        __builder3.AddComponentParameter(77, "DisabledText", "Kreditoren kan ikke godkendes af sagsbehandleren som har oprettet den.");
                        __builder3.AddAttribute(78, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.AddMarkupContent(79, "<i class=\"fa-regular fa-check\"></i>\r\n                            ");
                            __builder4.AddMarkupContent(80, "<span>Godkend</span>");
                        }));
                        __builder3.CloseComponent();
                    }

                    // Deactivation is offered only while the card is still active.
                    if (!CaseCard.IsDeactivated)
                    {
                        __builder3.OpenComponent<SytenexButton>(81);
                        __builder3.AddComponentParameter(82, "Execute", (Func<Task>)Deactivate);
                        __builder3.AddComponentParameter(83, "Disabled", CaseCard.IsDeactivated);
                        __builder3.AddComponentParameter(84, "DisabledText", "Kreditoren er allerede deaktiveret.");
                        __builder3.AddAttribute(85, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.AddMarkupContent(86, "<i class=\"fa-regular fa-xmark\"></i>\r\n                            ");
                            __builder4.AddMarkupContent(87, "<span>Deaktivér</span>");
                        }));
                        __builder3.CloseComponent();
                    }

                    // Receives DisableDelete and the matching warning text, so a creditor that an
                    // expense card references shows the explanatory warning instead of the plain
                    // delete question.
                    __builder3.OpenComponent<SytenexDeleteCaseCardCommand<CreditorCaseCardModel, CreditorCaseCardForm>>(88);
                    __builder3.AddComponentParameter(89, "Command", EditCommand);
                    __builder3.AddComponentParameter(90, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    __builder3.AddComponentParameter(91, "DialogTitle", "Redigér kreditor");
                    __builder3.AddComponentParameter(92, "Delete", EventCallback.Factory.Create<CreditorCaseCardModel>(this, Delete));
                    __builder3.AddComponentParameter(93, "DeleteButtonText", "Slet kreditor");
                    __builder3.AddComponentParameter(94, "DeleteWarningText", DeleteWarningText);
                    __builder3.AddComponentParameter(95, "DisableDelete", DisableDelete);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(96, "\r\n                    ");

                    __builder3.OpenComponent<SytenexCommandButton>(97);
                    __builder3.AddComponentParameter(98, "class", "btn btn-primary");
                    __builder3.AddComponentParameter(99, "Command", (ICommand)EditCommand);
                    // Editing is disabled once the case file is closed; the other buttons here
                    // take no such flag.
                    __builder3.AddComponentParameter(100, "Disabled", CaseFile.CaseClosed);
                    __builder3.AddAttribute(101, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(102, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                        __builder4.AddMarkupContent(103, "<span>Redigér</span>");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();

                __builder2.CloseElement();
            }

            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    #endregion

    #region Parameter override methods

    protected override async Task OnInitializedAsync()
    {
        // Blazor calls OnParametersSet only after this task completes, so on first setup the
        // creator comparison runs against the loaded _userId.
        await base.OnInitializedAsync();
        await CheckCreatingUser();
    }

    private async Task CheckCreatingUser()
    {
        // Single throws if there is no NameIdentifier claim or more than one, and Guid.Parse
        // throws if its value is not a GUID, so initialization fails for such a user.
        var claims = (await AuthenticationStateTask).User.Claims.ToList();
        _userId = Guid.Parse(claims.Single(x => x.Type == ClaimTypes.NameIdentifier).Value);
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // For example, with three expense cards of which one has CreditorCaseCardId equal to this
        // card's id, DisableDelete is true and the blocking warning is used; with no expense
        // cards, it is false.
        DisableDelete = CaseFile.ExpenseCaseCards.Any(x => x.CreditorCaseCardId == CaseCard.CaseCardId);
        DeleteWarningText = DisableDelete ? "Kreditoren kan ikke slettes, da denne er tilknyttet en eller flere omkostninger." : "Vil du slette denne kreditor?";

        // Both flags are recomputed on every parameter update so they follow the latest CaseCard.
        // A null CreatedTransaction makes the comparison false, so such a card counts as not
        // created by the current user.
        _isApprovalMissingAndActive = !CaseCard.IsApproved && !CaseCard.IsDeactivated;
        _userIsCreatingCaseworker = CaseCard.CreatedTransaction?.UserId == _userId;
    }

    #endregion

    #region Code

    /// <summary>
    /// Deletes by the ids of the bound CaseFile and CaseCard, awaiting the API call.
    /// </summary>
    private async Task Delete(CreditorCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    private string ForeignCreditorString => CaseCard.IsForeign ? "Ja" : "Nej";

    /// <summary>
    /// Opens CreditorConfirmModal with the card and IsDeactivating set to false, then waits for it
    /// to close. A cancelled modal ends here without any controller call; otherwise the controller
    /// approves the card by case file id and card id.
    /// </summary>
    public async Task Approve()
    {
        var options = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add("Title", "Godkend kreditor?");
        parameters.Add("ConfirmText", "Godkend");
        parameters.Add("Model", CaseCard);
        parameters.Add("IsDeactivating", false);

        var modalInstance = ModalService.Show<CreditorConfirmModal>("", parameters, options);

        var result = await modalInstance.Result;
        if (result.Cancelled)
            return;

        await CreditorController.ApproveCreditor(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    /// <summary>
    /// Mirrors Approve but passes IsDeactivating as true and, once confirmed, asks the controller
    /// to deactivate the card instead.
    /// </summary>
    public async Task Deactivate()
    {
        var options = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add("Title", "Deaktivér kreditor?");
        parameters.Add("ConfirmText", "Deaktivér");
        parameters.Add("Model", CaseCard);
        parameters.Add("IsDeactivating", true);

        var modalInstance = ModalService.Show<CreditorConfirmModal>("", parameters, options);

        var result = await modalInstance.Result;
        if (result.Cancelled)
            return;

        await CreditorController.DeactivateCreditor(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    #endregion
}
