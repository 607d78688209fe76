/*
 * Shows one dispensation approval read-only: a link to its request, an approved/rejected status
 * and the comment. Unless the card is historic, it adds edit and delete actions visible only to
 * case-file administrators. Both actions receive the same EditCommand instance. The delete
 * callback removes the card through the injected CRUD API, using the case file id and this card's
 * id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class DispensationApprovalDisplayCard : CaseCardComponent<DispensationApprovalCaseCardModel>
    {
        /// <summary>
        /// This single instance is passed to both the delete-command component and the edit button
        /// below.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new();

        [Inject] private ICaseCardCrudApi<DispensationApprovalCaseCardModel> CaseCardCrudApi { get; set; } = null!;

        private string DeleteWarningText = null!;

        protected override void OnParametersSet()
        {
            // The warning is a fixed string. It is assigned on every parameter set before the base
            // handler runs, and later passed to the delete-command component.
            DeleteWarningText = $"Er du sikker på, du vil slette godkendelsen?";
            base.OnParametersSet();
        }

        /// <summary>
        /// The model argument is not used. The card to delete is identified only by
        /// CaseFile.CaseFileId and CaseCard.CaseCardId.
        /// </summary>
        private async Task Delete(DispensationApprovalCaseCardModel model)
        {
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }

        /// <summary>
        /// Only true gives the approved text; both false and null give the rejected text. So an
        /// approval that is still pending displays as rejected.
        /// </summary>
        private string IsApprovedString => CaseCard.IsApproved == true ? "Godkendt" : "Afvist";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Everything below is passed as ChildContent to DisplayCard, which also receives the
            // case card itself.
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(3, "div");
                body.AddAttribute(4, "class", "d-flex flex-column gap-2");

                body.OpenComponent<SytenexDisplayField>(5);
                body.AddComponentParameter(6, "class", "col-6");
                body.AddComponentParameter(7, "Label", "Anmodning");
                body.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(9, "a");
                    // The link is built from the case file number and the linked request's id. The
                    // link text is the matching request's Title. If no request matches, the
                    // null-conditional gives an empty link text while the href is still rendered.
                    field.AddAttribute(10, "href", $"/sager/{CaseFile.CaseFileNumber}/dispensation/{CaseCard.RequestCaseCardId}");
                    field.AddContent(11, CaseFile.DispensationRequests.SingleOrDefault(x => x.CaseCardId == CaseCard.RequestCaseCardId)?.Title);
                    field.CloseElement();
                }));
                body.CloseComponent();

                body.OpenComponent<SytenexDisplayField>(13);
                body.AddComponentParameter(14, "Label", "Status");
                body.AddComponentParameter(15, "class", "col-6");
                body.AddAttribute(16, "ChildContent", (RenderFragment)(field => field.AddContent(17, IsApprovedString)));
                body.CloseComponent();

                body.OpenComponent<SytenexDisplayField>(19);
                body.AddComponentParameter(20, "Label", "Kommentar");
                body.AddComponentParameter(21, "class", "col-6");
                body.AddAttribute(22, "ChildContent", (RenderFragment)(field =>
                {
                    // The comment is handed to SytenexLineDelimitedText rather than added as plain
                    // content.
                    field.OpenComponent<SytenexLineDelimitedText>(23);
                    field.AddComponentParameter(24, "Value", CaseCard.Comment);
                    field.CloseComponent();
                }));
                body.CloseComponent();

                // Historic cards get no actions, so they stay read-only.
                if (!IsHistoricCard)
                {
                    body.OpenComponent<CaseFileAuthorizeView>(25);
                    // The cast makes the role argument a nullable CaseFileRole. The action block
                    // renders only inside the authorize view for the Administrator role.
                    body.AddComponentParameter(26, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
                    body.AddAttribute(27, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenElement(28, "div");
                        actions.AddAttribute(29, "class", "d-flex justify-content-end");

                        // The generic arguments pair this approval model with
                        // DispensationApprovalCaseCardForm. The component receives the card id,
                        // the dialog title, the Delete callback and the warning text.
                        actions.OpenComponent<SytenexDeleteCaseCardCommand<DispensationApprovalCaseCardModel, DispensationApprovalCaseCardForm>>(30);
                        actions.AddComponentParameter(31, "Command", EditCommand);
                        actions.AddComponentParameter(32, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        actions.AddComponentParameter(33, "DialogTitle", "Redigér godkendelse");
                        actions.AddComponentParameter(34, "Delete", EventCallback.Factory.Create<DispensationApprovalCaseCardModel>(this, Delete));
                        actions.AddComponentParameter(35, "DeleteButtonText", "Slet godkendelse");
                        actions.AddComponentParameter(36, "DeleteWarningText", DeleteWarningText);
                        actions.CloseComponent();

                        actions.OpenComponent<SytenexCommandButton>(38);
                        actions.AddComponentParameter(39, "class", "btn btn-primary");
                        actions.AddComponentParameter(40, "Command", EditCommand);
                        actions.AddAttribute(41, "ChildContent", (RenderFragment)(button =>
                        {
                            // Raw markup is inserted as-is for the icon and label.
                            button.AddMarkupContent(42, "<i class=\"fa-duotone fa-pencil\"></i> ");
                            button.AddMarkupContent(43, "<span>Redigér</span>");
                        }));
                        actions.CloseComponent();

                        actions.CloseElement();
                    }));
                    body.CloseComponent();
                }

                body.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
