/*
 * Renders a read-only card for a representative on a case file, showing the e-mail, a name fetched
 * from the user service, and the invitation status, inside the shared DisplayCard. On
 * initialization, if the card carries a UserId, the user's name is fetched once and stored for
 * rendering. Unless the card is historic, an authorized area holds an edit button and a
 * SytenexDeleteCaseCardCommand component, and both are handed the same EditCommand. Confirming
 * delete calls the CRUD API with the current case file and card ids. A UserProfileInformation
 * block for the card's user closes the card.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards;

public class RepresentativeDisplayCard : CaseCardComponent<RepresentativeCaseCardModel>
{
    /// <summary>
    /// Set only by OnInitializedAsync. It stays null when the card has no UserId or the service
    /// returns no info, and then the Navn field renders empty. Blazor can render before the awaited
    /// lookup finishes, so the name may appear only on a later render.
    /// </summary>
    private string? _userName { get; set; }
    [Inject]
    private IUserService _userService { get; set; } = null!;
    [Inject] 
    private ICaseCardCrudApi<RepresentativeCaseCardModel> CaseCardCrudApi { get; set; } = null!;
    /// <summary>
    /// One instance is passed both to the delete-command component and to the edit button, so the
    /// two act on the same command object.
    /// </summary>
    public DelegateCommand EditCommand = new();

    /// <summary>
    /// Blazor diffs the render tree by these literal sequence numbers. Each number must stay tied
    /// to its position in the code, and reusing one elsewhere would confuse the diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DisplayCard>(0);
        builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "d-flex flex-column gap-2");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "row");

            content.OpenComponent<SytenexDisplayField>(7);
            content.AddComponentParameter(8, "class", "col-4");
            content.AddComponentParameter(9, "Label", "E-mail");
            content.AddAttribute(10, "ChildContent", (RenderFragment)(field =>
            {
                field.AddContent(11, CaseCard.Email);
            }));
            content.CloseComponent();
            content.AddMarkupContent(12, "\r\n            ");

            content.OpenComponent<SytenexDisplayField>(13);
            content.AddComponentParameter(14, "class", "col-4");
            content.AddComponentParameter(15, "Label", "Navn");
            content.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
            {
                field.AddContent(17, _userName);
            }));
            content.CloseComponent();
            content.AddMarkupContent(18, "\r\n            ");

            content.OpenComponent<SytenexDisplayField>(19);
            content.AddComponentParameter(20, "class", "col-4");
            content.AddComponentParameter(21, "Label", "Status");
            content.AddAttribute(22, "ChildContent", (RenderFragment)(field =>
            {
                var status = CaseCard.EmailInvitationStatus;
                // EmailInvitationStatus is nullable. Null renders nothing, and a value renders the
                // enum's display name from EnumHelper.
                field.AddContent(23, status.HasValue ? EnumHelper.GetDisplayName(status.Value) : null);
            }));
            content.CloseComponent();
            content.CloseElement();

            // Historic cards skip the whole action area, so no edit or delete controls are
            // rendered for them.
            if (!IsHistoricCard)
            {
                content.OpenComponent<CaseFileAuthorizeView>(24);
                // The two roles are combined with bitwise OR and passed as one flags value.
                content.AddComponentParameter(25, "CaseFileRoles",
                    (CaseFileRole?)(CaseFileRole.Administrator | CaseFileRole.Caseworker));
                content.AddAttribute(26, "ChildContent", (RenderFragment)(authorized =>
                {
                    authorized.OpenElement(27, "div");
                    authorized.AddAttribute(28, "class", "d-flex justify-content-end");

                    authorized.OpenComponent<SytenexDeleteCaseCardCommand<RepresentativeCaseCardModel, RepresentativeCaseCardForm>>(29);
                    authorized.AddComponentParameter(30, "Command", EditCommand);
                    authorized.AddComponentParameter(31, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    authorized.AddComponentParameter(32, "DialogTitle", "Redigér repræsentant");
                    authorized.AddComponentParameter(33, "DisableSubmit", true);
                    authorized.AddComponentParameter(34, "Delete",
                        EventCallback.Factory.Create<RepresentativeCaseCardModel>(this, Delete));
                    authorized.AddComponentParameter(35, "DeleteButtonText", "Slet repræsentant");
                    authorized.AddComponentParameter(36, "DeleteWarningText", "Vil du slette denne repræsentant?");
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(37, "\r\n                    ");

                    authorized.OpenComponent<SytenexCommandButton>(38);
                    authorized.AddComponentParameter(39, "class", "btn btn-primary");
                    authorized.AddComponentParameter(40, "Command", (ICommand)EditCommand);
                    // The edit button is disabled whenever the case file is closed, whatever the
                    // user's role.
                    authorized.AddComponentParameter(41, "Disabled", CaseFile.CaseClosed);
                    authorized.AddAttribute(42, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(43, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                        button.AddMarkupContent(44, "<span>Redigér</span>");
                    }));
                    authorized.CloseComponent();

                    authorized.CloseElement();
                }));
                content.CloseComponent();
            }

            content.OpenComponent<UserProfileInformation>(45);
            content.AddComponentParameter(46, "UserId", CaseCard.UserId);
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a UserId the lookup is skipped entirely, leaving _userName null.
        if (CaseCard.UserId.HasValue)
        {
            var userInfo = await _userService.GetUserInfoAsync(CaseCard.UserId.Value);
            // A null userInfo yields a null name instead of throwing.
            _userName = userInfo?.Name;
        }

        // The base initialization runs only after the name lookup has completed.
        await base.OnInitializedAsync();
    }

    private async Task Delete(RepresentativeCaseCardModel model)
    {
        // The model argument is ignored. The delete uses the ids of the case file and card being
        // displayed.
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
