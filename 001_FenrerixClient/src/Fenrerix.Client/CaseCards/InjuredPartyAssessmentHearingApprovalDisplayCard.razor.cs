/*
 * Renders a read-only card for an injured party's answer to an assessment hearing. BuildRenderTree
 * wraps the content in a DisplayCard, and BuildCardContent fills it with three fields: a link to
 * the hearing, an agree/disagree status and the optional comment. BuildActions adds the delete and
 * edit controls, and only on cards that are not historic. Both controls use the same EditCommand
 * instance. The delete callback sends the removal to the injected CRUD API, using the current case
 * file and card ids.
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
    public class InjuredPartyAssessmentHearingApprovalDisplayCard : CaseCardComponent<InjuredPartyAssessmentHearingApprovalCaseCardModel>
    {
        /// <summary>
        /// Delete uses this API. It is the only server call this card makes.
        /// </summary>
        [Inject] private ICaseCardCrudApi<InjuredPartyAssessmentHearingApprovalCaseCardModel> _injuredPartyAssessmentApprovalCrudApi { get; set; }
        /// <summary>
        /// This one instance goes both to the delete-command component and to the edit button, so
        /// both act on the same command.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new();

        /// <summary>
        /// Render-tree sequence numbers are fixed constants for each call site, which Blazor's
        /// diffing needs. The numbers continue across the nested fragments rather than restarting.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildCardContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out one row holding the hearing link and the status, then the comment field, then
        /// the role-guarded actions, all inside a vertical flex column.
        /// </summary>
        private void BuildCardContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column gap-2");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");

            builder.OpenComponent<SytenexDisplayField>(7);
            builder.AddComponentParameter(8, "class", "col-4");
            builder.AddComponentParameter(9, "Label", "Partshøring");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(11, "a");
                // The link path is built from the case file number and the id of the referenced
                // hearing card, not from this card's own id.
                link.AddAttribute(12, "href", "/sager/" + CaseFile.CaseFileNumber + "/partshoering/" + CaseCard.InjuredPartyAssessmentHearingCaseCardId.ToString());
                link.AddContent(13, CaseCard.Title);
                link.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\r\n");

            builder.OpenComponent<SytenexDisplayField>(15);
            builder.AddComponentParameter(16, "class", "col-4");
            builder.AddComponentParameter(17, "Label", "Status");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(status => status.AddContent(19, IsApprovedString)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n");

            builder.OpenComponent<SytenexDisplayField>(21);
            // The comment field is hidden, not left out, when the comment is null, empty or
            // whitespace only.
            builder.AddComponentParameter(22, "Hidden", string.IsNullOrWhiteSpace(CaseCard.Comment));
            builder.AddComponentParameter(23, "class", "col-12");
            builder.AddComponentParameter(24, "Label", "Skadelidtes kommentar");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(comment => comment.AddContent(26, CaseCard.Comment)));
            builder.CloseComponent();

            // Historic cards render without any actions.
            if (!IsHistoricCard)
            {
                builder.OpenComponent<CaseFileAuthorizeView>(27);
                // Both role flags are OR-ed into a single nullable value and passed to the
                // authorize view.
                builder.AddComponentParameter(28, "CaseFileRoles", (CaseFileRole?)(CaseFileRole.Caseworker | CaseFileRole.Administrator));
                builder.AddAttribute(29, "ChildContent", (RenderFragment)BuildActions);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The delete-command component and the edit button sit right-aligned next to each other.
        /// </summary>
        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "d-flex justify-content-end");

            builder.OpenComponent<SytenexDeleteCaseCardCommand<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>>(32);
            builder.AddComponentParameter(33, "Command", EditCommand);
            builder.AddComponentParameter(34, "CaseCardId", (Guid?)CaseCard.CaseCardId);
            builder.AddComponentParameter(35, "DialogTitle", "Redigér svar på partshøring");
            // The delete callback receives a model argument but does not use it. The ids come from
            // CaseCard and CaseFile instead.
            builder.AddComponentParameter(36, "Delete", EventCallback.Factory.Create<InjuredPartyAssessmentHearingApprovalCaseCardModel>(this, Delete));
            builder.AddComponentParameter(37, "DeleteButtonText", "Slet svar på partshøring");
            builder.AddComponentParameter(38, "DeleteWarningText", "Vil du slette dette svar på partshøring?");
            builder.CloseComponent();
            builder.AddMarkupContent(39, "\r\n");

            builder.OpenComponent<SytenexCommandButton>(40);
            builder.AddComponentParameter(41, "class", "btn btn-primary");
            builder.AddComponentParameter(42, "Command", (ICommand)EditCommand);
            // Editing is blocked on closed case files. This only disables the button and does not
            // remove it.
            builder.AddComponentParameter(43, "Disabled", CaseFile.CaseClosed);
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(45, "<i class=\"fa-duotone fa-pencil\"></i>\r\n");
                button.AddMarkupContent(46, "<span>Redigér</span>");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private async Task Delete(InjuredPartyAssessmentHearingApprovalCaseCardModel model)
        {
            await _injuredPartyAssessmentApprovalCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }

        /// <summary>
        /// Only an explicit true shows the "Enig" text. Both false and null fall to the first
        /// branch, so an unanswered approval (null) also displays as "Uenig i skadesopgørelse".
        /// </summary>
        private string? IsApprovedString
        {
            get
            {
                if (CaseCard.IsApproved != true) return "Uenig i skadesopgørelse";
                else return "Enig i skadesopgørelse";
            }
        }
    }
}
