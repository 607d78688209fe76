/*
 * Shows a fee review case card as read-only: a link to the review it belongs to, its comment and,
 * on a current card, edit and delete controls for caseworkers. OnInitializedAsync looks in the
 * case file for the approval card whose FeeReviewCaseCardId points at this card. From that lookup
 * it sets the two approval flags and the delete warning once. OnParametersSetAsync finds the
 * linked review card each time parameters are set and builds the link text from it.
 * BuildRenderTree reads these fields, so what it shows follows what the two hooks last stored.
 * Delete sends the removal to the injected CRUD API.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using CaseFileAuthorizeView = Fenrerix.Client.Shared.CaseFile.CaseFileAuthorizeView;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeReviewDisplayCard : CaseCardComponent<FeeReviewCaseCardModel>
    {
        /// <summary>
        /// Set on each OnParametersSetAsync call and used only to build _reviewTitle.
        /// </summary>
        private ReviewCaseCardModel _reviewCaseCard = null;
        private string _reviewTitle;
        /// <summary>
        /// True only when a linked approval exists and its IsApproved is exactly true. When true,
        /// the whole edit and delete block is left out of the render.
        /// </summary>
        private bool _feeApprovalExistsAndIsApproved = false;
        /// <summary>
        /// True when any linked approval exists, whether it is approved, rejected or still pending.
        /// It is passed on as DisableDelete, so editing stays possible but deleting is blocked.
        /// </summary>
        private bool _feeApprovalExists = false;
        private string _deleteText;

        [Inject] private ICaseCardCrudApi<FeeReviewCaseCardModel> CaseCardCrudApi { get; set; }

        public DelegateCommand EditCommand { get; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "d-flex flex-column gap-2");

                content.OpenComponent<SytenexDisplayField>(5);
                content.AddComponentParameter(6, "class", "col-12");
                content.AddComponentParameter(7, "Label", "Tilsyn");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenElement(9, "a");
                    // The link joins the case file number and the linked review card id, for
                    // example "/sager/123/tilsyn/{ReviewCaseCardId}" for case file 123.
                    field.AddAttribute(10, "href", $"/sager/{CaseFile.CaseFileNumber}/tilsyn/{CaseCard.ReviewCaseCardId}");
                    field.AddContent(11, _reviewTitle);
                    field.CloseElement();
                }));
                content.CloseComponent();

                content.OpenComponent<SytenexDisplayField>(13);
                content.AddComponentParameter(14, "Label", "Kommentar");
                content.AddComponentParameter(15, "class", "col-6");
                content.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexLineDelimitedText>(17);
                    field.AddComponentParameter(18, "Value", CaseCard.Comment);
                    field.CloseComponent();
                }));
                content.CloseComponent();

                // Historic cards and cards with an approved fee approval get no controls. A
                // pending or rejected approval still shows them, with delete disabled through
                // _feeApprovalExists.
                if (!IsHistoricCard && !_feeApprovalExistsAndIsApproved)
                {
                    content.OpenComponent<CaseFileAuthorizeView>(19);
                    // Only users holding the Caseworker role on the case file see the content
                    // inside.
                    content.AddComponentParameter(20, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    content.AddAttribute(21, "ChildContent", (RenderFragment)(authorized =>
                    {
                        authorized.OpenElement(22, "div");
                        authorized.AddAttribute(23, "class", "d-flex justify-content-end");

                        // This command component takes the same EditCommand instance as the button
                        // at the end of this block, and gets the card id, the dialog texts and the
                        // Delete callback.
                        authorized.OpenComponent<SytenexDeleteCaseCardCommand<FeeReviewCaseCardModel, FeeReviewCaseCardForm>>(24);
                        authorized.AddComponentParameter(25, "Command", EditCommand);
                        authorized.AddComponentParameter(26, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorized.AddComponentParameter(27, "DialogTitle", "Redigér godtgørelsesanmodning");
                        authorized.AddComponentParameter(28, "Delete", EventCallback.Factory.Create<FeeReviewCaseCardModel>(this, Delete));
                        authorized.AddComponentParameter(29, "DeleteButtonText", "Slet godtgørelsesanmodning");
                        authorized.AddComponentParameter(30, "DeleteWarningText", _deleteText);
                        authorized.AddComponentParameter(31, "DisableDelete", _feeApprovalExists);
                        authorized.CloseComponent();

                        authorized.OpenComponent<SytenexCommandButton>(33);
                        authorized.AddComponentParameter(34, "class", "btn btn-primary");
                        authorized.AddComponentParameter(35, "Command", (ICommand)EditCommand);
                        authorized.AddAttribute(36, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(37, "<i class=\"fa-duotone fa-pencil\"></i>\r\n");
                            button.AddMarkupContent(38, "<span>Redigér</span>");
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
            // When the lookup succeeds, feeApproval is the approval card linked to this fee
            // review. Otherwise both flags keep their false defaults.
            if (CaseFile.FeeReviewApprovalCaseCards.TrySingle(x => x.FeeReviewCaseCardId == CaseCard.CaseCardId, out var feeApproval))
            {
                _feeApprovalExists = true;

                // "is true" treats a null (undecided) IsApproved the same as false, so only an
                // explicit approval counts.
                _feeApprovalExistsAndIsApproved = feeApproval.IsApproved is true;
            }

            // Set only once, during initialization, from _feeApprovalExists. It is not recomputed
            // when parameters change later.
            _deleteText = _feeApprovalExists
                ? "Godtgørelsesanmodning kan ikke slettes, da der findes en tilknyttet godkendelse."
                : "Vil du slette godtgørelsesanmodningen?";

            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Single throws InvalidOperationException when no review card, or more than one, has
            // the id in CaseCard.ReviewCaseCardId. The case file must therefore hold exactly one
            // such card.
            _reviewCaseCard =
                CaseFile.ReviewCaseCards.Single(x => x.CaseCardId == CaseCard.ReviewCaseCardId);

            // If ReviewStart is null, the interpolation inserts nothing and the title ends at
            // "Tilsyn med startdato ".
            _reviewTitle =
                $"Tilsyn med startdato {_reviewCaseCard.ReviewStart?.ToSytenexDate()}";
        }

        private async Task Delete(FeeReviewCaseCardModel model)
        {
            // The model argument is ignored. The card is deleted by this component's own case file
            // id and card id.
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
