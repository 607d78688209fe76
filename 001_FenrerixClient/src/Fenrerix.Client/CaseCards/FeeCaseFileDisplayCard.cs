/*
 * Shows a saved fee case card read-only with its comment. For the Caseworker role on non-historic
 * cards, it adds edit and delete controls. OnInitializedAsync inspects the case file's
 * FeeCaseFileApprovalCaseCard once. An approved approval hides the controls entirely, while any
 * approval at all disables delete and swaps the warning text. Delete sends the case file id and
 * card id to the case card CRUD API.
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
    public class FeeCaseFileDisplayCard : CaseCardComponent<FeeCaseFileCaseCardModel>
    {
        public DelegateCommand EditCommand { get; } = new DelegateCommand();
        /// <summary>
        /// True only when an approval card exists and its IsApproved is true; hides the edit and
        /// delete controls.
        /// </summary>
        private bool _feeApprovalExistsAndIsApproved;
        /// <summary>
        /// True when any approval card exists, whatever its status; passed on as DisableDelete.
        /// </summary>
        private bool _feeApprovalExists;
        /// <summary>
        /// Delete dialog text, chosen from whether an approval exists.
        /// </summary>
        private string _deleteText;

        [Inject] private ICaseCardCrudApi<FeeCaseFileCaseCardModel> CaseCardCrudApi { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(3, "div");
                card.AddAttribute(4, "class", "d-flex flex-column gap-2");

                card.OpenComponent<SytenexDisplayField>(5);
                card.AddComponentParameter(6, "Label", "Kommentar");
                card.AddComponentParameter(7, "class", "col-6");
                card.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexLineDelimitedText>(9);
                    field.AddComponentParameter(10, "Value", CaseCard.Comment);
                    field.CloseComponent();
                }));
                card.CloseComponent();

                // Controls appear only on non-historic cards whose request has not been approved.
                if (!IsHistoricCard && !_feeApprovalExistsAndIsApproved)
                {
                    card.OpenComponent<CaseFileAuthorizeView>(11);
                    // Unlike the approval card, these controls are open to the Caseworker role.
                    card.AddComponentParameter(12, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    card.AddAttribute(13, "ChildContent", (RenderFragment)(authorized =>
                    {
                        authorized.OpenElement(14, "div");
                        authorized.AddAttribute(15, "class", "d-flex justify-content-end");

                        authorized.OpenComponent<SytenexDeleteCaseCardCommand<FeeCaseFileCaseCardModel, FeeCaseFileCaseCardForm>>(16);
                        authorized.AddComponentParameter(17, "Command", EditCommand);
                        authorized.AddComponentParameter(18, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorized.AddComponentParameter(19, "DialogTitle", "Redigér godtgørelsesanmodning");
                        authorized.AddComponentParameter(20, "Delete", EventCallback.Factory.Create<FeeCaseFileCaseCardModel>(this, Delete));
                        authorized.AddComponentParameter(21, "DeleteButtonText", "Slet godtgørelsesanmodning");
                        authorized.AddComponentParameter(22, "DeleteWarningText", _deleteText);
                        // A pending or rejected approval still shows the controls, but deleting is
                        // blocked.
                        authorized.AddComponentParameter(23, "DisableDelete", _feeApprovalExists);
                        authorized.CloseComponent();
                        authorized.AddMarkupContent(24, "\r\n                    ");

                        // The edit button runs the same EditCommand handed to the dialog component
                        // above.
                        authorized.OpenComponent<SytenexCommandButton>(25);
                        authorized.AddComponentParameter(26, "class", "btn btn-primary");
                        authorized.AddComponentParameter(27, "Command", (ICommand)EditCommand);
                        authorized.AddAttribute(28, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(29, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                            button.AddMarkupContent(30, "<span>Redigér</span>");
                        }));
                        authorized.CloseComponent();

                        authorized.CloseElement();
                    }));
                    card.CloseComponent();
                }

                card.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once per component instance, so the flags reflect the case file as it was at
        /// initialization, not later parameter changes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            var feeCaseFileApprovalCaseCard = CaseFile.FeeCaseFileApprovalCaseCard;
            _feeApprovalExists = feeCaseFileApprovalCaseCard != null;
            // Example traces: no approval card gives false/false, with controls shown and delete
            // allowed. IsApproved null or false gives exists true and approved false, with
            // controls shown and delete disabled. IsApproved true gives true/true, which hides the
            // controls.
            _feeApprovalExistsAndIsApproved = _feeApprovalExists && feeCaseFileApprovalCaseCard.IsApproved.HasValue && feeCaseFileApprovalCaseCard.IsApproved.Value;
            _deleteText = _feeApprovalExists ? "Godtgørelsesanmodning kan ikke slettes, da der findes en tilknyttet godkendelse." : "Vil du slette godtgørelsesanmodningen?";
        }

        private async Task Delete(FeeCaseFileCaseCardModel model)
        {
            // The model argument is unused; both ids come from the component's CaseFile and
            // CaseCard.
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
