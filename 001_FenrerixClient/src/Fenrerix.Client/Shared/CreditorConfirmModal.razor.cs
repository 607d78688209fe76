/*
 * Shows a modal with a creditor's creator, approver, status, name and comment, plus address and
 * CPR or CVR number for non-foreign creditors, and offers a confirm button and a cancel button.
 * OnInitializedAsync reads the signed-in user's NameIdentifier claim into _userId, which
 * UserIsCreatingCaseworker compares with the creating transaction's user id. That comparison
 * drives both the status text and _isDisabled, which blocks confirming when the viewer created the
 * creditor, unless the modal is for deactivation. Confirm closes the cascaded modal instance with
 * an Ok result and cancel with a Cancel result; the component performs no other action.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.CaseCards;
using System.Security.Claims;

namespace Fenrerix.Client.Shared;

public class CreditorConfirmModal : ComponentBase
{
    /// <summary>
    /// CSS isolation scope attribute, added to each element and written inline in the markup note
    /// so scoped styles apply.
    /// </summary>
    private const string ScopeId = "b-k2xcaq8jbu";

    [Parameter, EditorRequired]
    public string Title { get; set; }
    [Parameter, EditorRequired]
    public string ConfirmText { get; set; }
    [Parameter, EditorRequired]
    public CreditorCaseCardModel Model { get; set; }
    /// <summary>
    /// Separates a deactivation from an approval. Only when this is true can the creating
    /// caseworker confirm.
    /// </summary>
    [Parameter, EditorRequired]
    public bool IsDeactivating { get; set; }

    [CascadingParameter]
    public BlazoredModalInstance ModalInstance { get; set; } = null!;

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    /// <summary>
    /// Example: if the viewer created the creditor and IsDeactivating is false, the button is
    /// disabled and the explanatory note is shown. If IsDeactivating is true, the same viewer can
    /// confirm.
    /// </summary>
    private bool _isDisabled => UserIsCreatingCaseworker && !IsDeactivating;
    /// <summary>
    /// When CreatedTransaction is null, the lifted comparison of a null Guid? with _userId is
    /// false, so the viewer is not treated as the creator.
    /// </summary>
    private bool UserIsCreatingCaseworker => Model.CreatedTransaction?.UserId == _userId;
    private Guid _userId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // All content goes into SytenexModalBase as ChildContent. Its Close parameter is wired to
        // the same cancel path as the Annuller button.
        builder.OpenComponent<SytenexModalBase>(0);
        builder.AddComponentParameter(1, "HeaderTitle", Title);
        builder.AddComponentParameter(2, "Close", EventCallback.Factory.Create(this, CloseModalAsync));
        builder.AddComponentParameter(3, "IsExtraLarge", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(5, "div");
            body.AddAttribute(6, "class", "modal-body");
            body.AddAttribute(7, ScopeId);

            body.OpenElement(8, "div");
            body.AddAttribute(9, "class", "d-flex flex-column gap-2");
            body.AddAttribute(10, ScopeId);

            body.OpenElement(11, "div");
            body.AddAttribute(12, "class", "gap-3 form-control");
            body.AddAttribute(13, ScopeId);

            body.OpenElement(14, "div");
            body.AddAttribute(15, "class", "row");
            body.AddAttribute(16, ScopeId);

            body.OpenComponent<SytenexDisplayField>(17);
            body.AddComponentParameter(18, "Label", "Oprettet af");
            body.AddComponentParameter(19, "class", "col-4");
            body.AddAttribute(20, "ChildContent", (RenderFragment)(field => field.AddContent(21, Model.CreatedTransaction?.UserName)));
            body.CloseComponent();
            body.AddMarkupContent(22, "\r\n                    ");

            body.OpenComponent<SytenexDisplayField>(23);
            body.AddComponentParameter(24, "Label", "Godkendt af");
            body.AddComponentParameter(25, "class", "col-4");
            body.AddAttribute(26, "ChildContent", (RenderFragment)(field => field.AddContent(27, Model.ApprovedTransaction?.UserName)));
            body.CloseComponent();
            body.AddMarkupContent(28, "\r\n                    ");

            body.OpenComponent<SytenexDisplayField>(29);
            body.AddComponentParameter(30, "Label", "Status");
            body.AddComponentParameter(31, "class", "col-4");
            // The checks run in order, so a deactivated creditor shows Deaktiveret even if it is
            // approved. An unapproved creditor created by the viewer reads as awaiting another
            // caseworker's approval; otherwise the status is simply awaiting approval.
            body.AddAttribute(32, "ChildContent", (RenderFragment)(field => field.AddContent(33,
                Model.IsDeactivated ? "Deaktiveret"
                : Model.IsApproved ? "Godkendt"
                : UserIsCreatingCaseworker ? "Afventer anden sagsbehandlers godkendelse"
                : "Afventer godkendelse")));
            body.CloseComponent();

            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(34, "\r\n\r\n            ");

            body.OpenElement(35, "div");
            body.AddAttribute(36, "class", "d-flex flex-column gap-2");
            body.AddAttribute(37, "style", "padding:.375rem .75rem;");
            body.AddAttribute(38, ScopeId);

            body.OpenElement(39, "div");
            body.AddAttribute(40, "class", "row");
            body.AddAttribute(41, ScopeId);

            body.OpenComponent<SytenexDisplayField>(42);
            body.AddComponentParameter(43, "Label", "Navn");
            body.AddComponentParameter(44, "class", "col-4");
            body.AddAttribute(45, "ChildContent", (RenderFragment)(field => field.AddContent(46, Model.Name)));
            body.CloseComponent();
            body.AddMarkupContent(47, "\r\n                    ");

            body.OpenComponent<SytenexDisplayField>(48);
            body.AddComponentParameter(49, "Label", "Kommentar");
            body.AddComponentParameter(50, "class", "col-4");
            body.AddAttribute(51, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<SytenexLineDelimitedText>(52);
                field.AddComponentParameter(53, "Value", Model.Comment);
                field.CloseComponent();
            }));
            body.CloseComponent();

            body.CloseElement();

            // Foreign creditors skip this whole row, so neither the address nor a CPR/CVR number
            // is shown for them.
            if (!Model.IsForeign)
            {
                body.OpenElement(54, "div");
                body.AddAttribute(55, "class", "row");
                body.AddAttribute(56, ScopeId);

                body.OpenComponent<SytenexDisplayField>(57);
                body.AddComponentParameter(58, "Label", "Adresse");
                body.AddComponentParameter(59, "class", "col-4");
                body.AddAttribute(60, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(61, "div");
                    field.AddAttribute(62, "class", "d-flex flex-column");
                    field.AddAttribute(63, ScopeId);

                    field.OpenElement(64, "span");
                    field.AddAttribute(65, ScopeId);
                    field.AddContent(66, Model.Address);
                    field.CloseElement();
                    field.AddMarkupContent(67, "\r\n                                ");

                    field.OpenElement(68, "div");
                    field.AddAttribute(69, ScopeId);
                    field.OpenElement(70, "span");
                    field.AddAttribute(71, ScopeId);
                    field.AddContent(72, Model.PostalCode);
                    field.CloseElement();
                    field.AddContent(73, " ");
                    field.OpenElement(74, "span");
                    field.AddAttribute(75, ScopeId);
                    field.AddContent(76, Model.City);
                    field.CloseElement();
                    field.CloseElement();
                    field.AddMarkupContent(77, "\r\n                                ");

                    field.OpenElement(78, "span");
                    field.AddAttribute(79, ScopeId);
                    field.AddContent(80, Model.Country);
                    field.CloseElement();

                    field.CloseElement();
                }));
                body.CloseComponent();

                // Only one identifier field is shown: CPR when Cvr is null or empty, otherwise
                // CVR.
                if (string.IsNullOrEmpty(Model.Cvr))
                {
                    body.OpenComponent<SytenexDisplayField>(81);
                    body.AddComponentParameter(82, "Label", "CPR-nummer");
                    body.AddComponentParameter(83, "class", "col-4");
                    body.AddAttribute(84, "ChildContent", (RenderFragment)(field => field.AddContent(85, Model.Cpr)));
                    body.CloseComponent();
                }
                else
                {
                    body.OpenComponent<SytenexDisplayField>(86);
                    body.AddComponentParameter(87, "Label", "CVR-nummer");
                    body.AddComponentParameter(88, "class", "col-4");
                    body.AddAttribute(89, "ChildContent", (RenderFragment)(field => field.AddContent(90, Model.Cvr)));
                    body.CloseComponent();
                }

                body.CloseElement();
            }

            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(91, "\r\n    ");

            body.OpenElement(92, "div");
            body.AddAttribute(93, "class", "modal-footer");
            body.AddAttribute(94, ScopeId);

            // The note says in Danish that the caseworker who created the creditor cannot also
            // approve it. It appears exactly when the button below is disabled.
            if (_isDisabled)
            {
                body.AddMarkupContent(95, "<i class=\"me-3\" b-k2xcaq8jbu>Sagsbehandleren, der har oprettet kreditoren, kan ikke også godkende den.</i>");
            }

            // Clicking closes the modal with ModalResult.Ok. The disabled attribute keeps the
            // creator from confirming an approval.
            body.OpenElement(96, "button");
            body.AddAttribute(97, "type", "submit");
            body.AddAttribute(98, "class", "btn btn-primary");
            body.AddAttribute(99, "disabled", _isDisabled);
            body.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
            body.AddAttribute(101, ScopeId);
            body.AddContent(102, ConfirmText);
            body.CloseElement();
            body.AddMarkupContent(103, "\r\n        ");

            body.OpenElement(104, "button");
            body.AddAttribute(105, "type", "button");
            body.AddAttribute(106, "class", "btn btn-secondary");
            body.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
            body.AddAttribute(108, ScopeId);
            body.AddContent(109, "Annuller");
            body.CloseElement();

            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    private async Task CloseModalAsync()
    {
        // The Cancel result sets a dismissal apart from the Ok result returned by ConfirmAsync.
        await ModalInstance.CloseAsync(ModalResult.Cancel());
    }

    private async Task ConfirmAsync()
    {
        await ModalInstance.CloseAsync(ModalResult.Ok());
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // The user id is set here, before any interaction, because both the status text and the
        // confirm button's disabled state depend on it.
        await CheckCreatingUser();
    }

    private async Task CheckCreatingUser()
    {
        // Awaits the cascaded authentication state, so the component needs an enclosing provider
        // of Task<AuthenticationState>.
        var claims = (await AuthenticationStateTask).User.Claims.ToList();

        // Single throws unless exactly one NameIdentifier claim exists, and Guid.Parse throws if
        // its value is not a GUID. Initialization fails for a user without such a claim.
        _userId = Guid.Parse(claims.Single(x => x.Type == ClaimTypes.NameIdentifier).Value);
    }
}
