/*
 * Renders a read-only card for a review inside a DisplayCard, and this DisplayCard is told to
 * allow attachment changes after the case is closed. The card shows start and end dates through
 * ToSytenexDate and a comment through SytenexLineDelimitedText. On initialization it checks
 * whether any fee-review card on the case file points at this review. If one does, delete is
 * disabled and the warning text explains why; otherwise a plain confirmation is shown. Unless the
 * card is historic, SuperVisor users get an edit button and the delete-command component, both
 * sharing EditCommand, and confirming delete calls the CRUD API with the file and card ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public class ReviewDisplayCard : CaseCardComponent<ReviewCaseCardModel>
{
    /// <summary>
    /// Both fields are computed once in OnInitializedAsync and never recomputed. A fee review added
    /// later is not reflected until the component initializes again.
    /// </summary>
    private string? _deleteText;
    private bool _disableDelete;
    [Inject] private ICaseCardCrudApi<ReviewCaseCardModel> CaseCardCrudApi { get; set; } = null!;
    public DelegateCommand EditCommand = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DisplayCard>(0);
        builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
        builder.AddComponentParameter(2, "EnableAttachmentModificationAfterCaseClosed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "d-flex flex-column gap-2");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "row");

            content.OpenComponent<SytenexDisplayField>(8);
            content.AddComponentParameter(9, "class", "col-6");
            content.AddComponentParameter(10, "Label", "Tilsyn startet");
            content.AddAttribute(11, "ChildContent", (RenderFragment)(field =>
            {
                var reviewStart = CaseCard.ReviewStart;
                // A null date renders nothing. Otherwise the value is formatted by ToSytenexDate.
                field.AddContent(12, reviewStart.HasValue ? DisplayDateExtensions.ToSytenexDate(reviewStart.Value) : null);
            }));
            content.CloseComponent();
            content.AddMarkupContent(13, "\r\n            ");

            content.OpenComponent<SytenexDisplayField>(14);
            content.AddComponentParameter(15, "class", "col-6");
            content.AddComponentParameter(16, "Label", "Tilsyn afsluttet");
            content.AddAttribute(17, "ChildContent", (RenderFragment)(field =>
            {
                var reviewEnd = CaseCard.ReviewEnd;
                field.AddContent(18, reviewEnd.HasValue ? DisplayDateExtensions.ToSytenexDate(reviewEnd.Value) : null);
            }));
            content.CloseComponent();

            content.CloseElement();
            content.AddMarkupContent(19, "\r\n        ");

            content.OpenComponent<SytenexDisplayField>(20);
            content.AddComponentParameter(21, "class", "col-12");
            content.AddComponentParameter(22, "Label", "Kommentar");
            content.AddAttribute(23, "ChildContent", (RenderFragment)(field =>
            {
                // The comment is handed whole to SytenexLineDelimitedText instead of being added
                // as plain text.
                field.OpenComponent<SytenexLineDelimitedText>(24);
                field.AddComponentParameter(25, "Value", CaseCard.Comment);
                field.CloseComponent();
            }));
            content.CloseComponent();

            if (!IsHistoricCard)
            {
                content.OpenComponent<CaseFileAuthorizeView>(26);
                // Only the SuperVisor role is passed here, unlike the representative card, which
                // passes Administrator and Caseworker.
                content.AddComponentParameter(27, "CaseFileRoles", (CaseFileRole?)CaseFileRole.SuperVisor);
                content.AddAttribute(28, "ChildContent", (RenderFragment)(authorized =>
                {
                    authorized.OpenElement(29, "div");
                    authorized.AddAttribute(30, "class", "d-flex justify-content-end");

                    authorized.OpenComponent<SytenexDeleteCaseCardCommand<ReviewCaseCardModel, ReviewCaseCardForm>>(31);
                    authorized.AddComponentParameter(32, "Command", EditCommand);
                    authorized.AddComponentParameter(33, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    authorized.AddComponentParameter(34, "DialogTitle", "Redigér tilsyn");
                    authorized.AddComponentParameter(35, "Delete",
                        EventCallback.Factory.Create<ReviewCaseCardModel>(this, Delete));
                    authorized.AddComponentParameter(36, "DeleteButtonText", "Slet tilsyn");
                    // Both values come from OnInitializedAsync. When deletion is blocked, the
                    // warning explains the reason instead of asking for confirmation.
                    authorized.AddComponentParameter(37, "DeleteWarningText", _deleteText);
                    authorized.AddComponentParameter(38, "DisableDelete", _disableDelete);
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(39, "\r\n                    ");

                    // No Disabled parameter is passed, so closing the case does not disable this
                    // edit button, unlike the representative card.
                    authorized.OpenComponent<SytenexCommandButton>(40);
                    authorized.AddComponentParameter(41, "class", "btn btn-primary");
                    authorized.AddComponentParameter(42, "Command", (ICommand)EditCommand);
                    authorized.AddAttribute(43, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(44, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                        button.AddMarkupContent(45, "<span>Redigér</span>");
                    }));
                    authorized.CloseComponent();

                    authorized.CloseElement();
                }));
                content.CloseComponent();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override Task OnInitializedAsync()
    {
        // Example: if FeeReviewCaseCards holds an entry whose ReviewCaseCardId equals this card's
        // CaseCardId, the flag becomes true and the blocking message is chosen. An empty
        // collection gives false and the normal prompt.
        _disableDelete = CaseFile.FeeReviewCaseCards
            .Any(x => x.ReviewCaseCardId == CaseCard.CaseCardId);
        _deleteText = _disableDelete
            ? "Tilsynet kan ikke slettes, da der er anmodet om godtgørelse for det."
            : "Vil du slette tilsynet?";

        // Nothing here is awaited, so the base task is returned directly instead of using async.
        return base.OnInitializedAsync();
    }

    private async Task Delete(ReviewCaseCardModel model)
    {
        // The passed model is unused. The call deletes by the displayed card's id within the
        // current case file.
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
