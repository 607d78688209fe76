/*
 * Shows a saved fee approval case card read-only inside a DisplayCard, with its amount, approval
 * status, optional approval date and comment. For non-historic cards it also shows a payment
 * status line and, for the Administrator case file role, edit and delete controls. OnParametersSet
 * recomputes DisableDelete and DeleteWarningText every time parameters arrive, and BuildRenderTree
 * reads both. EditCommand is a single instance handed to the edit/delete dialog component and to
 * the edit button. Delete sends the case file id and card id to the case card CRUD API.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class FeeCaseFileApprovalDisplayCard : CaseCardComponent<FeeCaseFileApprovalCaseCardModel>
    {
        /// <summary>
        /// One instance for the component's lifetime, passed to SytenexDeleteCaseCardCommand and,
        /// as ICommand, to the edit button.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        /// <summary>
        /// True once the card has been submitted for payment; set in OnParametersSet before each
        /// render.
        /// </summary>
        private bool DisableDelete;
        /// <summary>
        /// Text shown by the delete dialog; recomputed alongside DisableDelete.
        /// </summary>
        private string DeleteWarningText;

        [Inject] private ICaseCardCrudApi<FeeCaseFileApprovalCaseCardModel> CaseCardCrudApi { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            // Passed as the base CaseCardModel so the shared DisplayCard can render the common
            // card frame.
            builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(3, "div");
                card.AddAttribute(4, "class", "d-flex flex-column gap-2");

                card.OpenComponent<SytenexDisplayField>(5);
                card.AddComponentParameter(6, "Label", "Beløb");
                card.AddComponentParameter(7, "class", "col-6");
                card.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexDecimal>(9);
                    field.AddComponentParameter(10, "Decimal", CaseCard.Amount);
                    field.CloseComponent();
                    field.AddContent(11, " kr.");
                }));
                card.CloseComponent();
                card.AddMarkupContent(12, "\r\n        ");

                card.OpenComponent<SytenexDisplayField>(13);
                card.AddComponentParameter(14, "Label", "Status");
                card.AddComponentParameter(15, "class", "col-6");
                card.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
                {
                    field.AddContent(17, IsApprovedString);
                }));
                card.CloseComponent();

                // The approval date row is omitted entirely while no date is set.
                if (CaseCard.ApprovalDate.HasValue)
                {
                    card.OpenComponent<SytenexDisplayField>(18);
                    card.AddComponentParameter(19, "Label", "Godkendelsesdato");
                    card.AddComponentParameter(20, "class", "col-6");
                    card.AddAttribute(21, "ChildContent", (RenderFragment)(field =>
                    {
                        field.AddContent(22, CaseCard.ApprovalDate.Value.ToSytenexDate());
                    }));
                    card.CloseComponent();
                }

                card.OpenComponent<SytenexDisplayField>(23);
                card.AddComponentParameter(24, "Label", "Kommentar");
                card.AddComponentParameter(25, "class", "col-6");
                card.AddAttribute(26, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexLineDelimitedText>(27);
                    field.AddComponentParameter(28, "Value", CaseCard.Comment);
                    field.CloseComponent();
                }));
                card.CloseComponent();

                // Historic cards get neither the payment status line nor any edit or delete
                // controls.
                if (!IsHistoricCard)
                {
                    card.OpenElement(29, "div");
                    card.AddAttribute(30, "class", "d-flex flex-row justify-content-between align-items-start");

                    card.OpenElement(31, "div");
                    card.AddAttribute(32, "class", "col-6 pt-2");
                    card.AddMarkupContent(33, "\r\n                    Udbetalingsstatus:\r\n");
                    // The branch order decides the status. Only an explicit false gives "Afventer
                    // godkendelse"; a null IsApproved does not equal false and falls through. For
                    // example, IsApproved null with no SubmittedForPaymentAt shows "Afventer
                    // udbetalingskørsel". A set SubmittedForPaymentAt without PaymentProcessedAt
                    // shows the send time, and when both are set the processed time is shown.
                    if (CaseCard.IsApproved == false)
                    {
                        card.AddMarkupContent(34, "<span>Afventer godkendelse</span>");
                    }
                    else if (!CaseCard.SubmittedForPaymentAt.HasValue)
                    {
                        card.AddMarkupContent(35, "<span>Afventer udbetalingskørsel</span>");
                    }
                    else if (!CaseCard.PaymentProcessedAt.HasValue)
                    {
                        card.OpenElement(36, "span");
                        card.AddContent(37, "Sendt til udbetaling ");
                        card.AddContent(38, CaseCard.SubmittedForPaymentAt.Value.ToSytenexDateWithTime());
                        card.CloseElement();
                    }
                    else
                    {
                        card.OpenElement(39, "span");
                        card.AddContent(40, "Udbetaling behandlet ");
                        card.AddContent(41, CaseCard.PaymentProcessedAt.Value.ToSytenexDateWithTime());
                        card.CloseElement();
                    }
                    card.CloseElement();

                    // When DisableDelete is true the whole authorized block, including the edit
                    // button, is left out. Inside it, the DisableDelete passed on below is
                    // therefore false, and the warning text is the default one.
                    if (!DisableDelete)
                    {
                        card.OpenComponent<CaseFileAuthorizeView>(42);
                        // Only users holding the Administrator role on the case file see these
                        // controls.
                        card.AddComponentParameter(43, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
                        card.AddAttribute(44, "ChildContent", (RenderFragment)(authorized =>
                        {
                            authorized.OpenElement(45, "div");
                            authorized.AddAttribute(46, "class", "d-flex justify-content-end");

                            authorized.OpenComponent<SytenexDeleteCaseCardCommand<FeeCaseFileApprovalCaseCardModel, FeeCaseFileApprovalCaseCardForm>>(47);
                            authorized.AddComponentParameter(48, "Command", EditCommand);
                            authorized.AddComponentParameter(49, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                            authorized.AddComponentParameter(50, "DialogTitle", "Redigér godkendelse");
                            // The callback ignores its model argument; Delete takes both ids from
                            // the component's own CaseFile and CaseCard.
                            authorized.AddComponentParameter(51, "Delete", EventCallback.Factory.Create<FeeCaseFileApprovalCaseCardModel>(this, Delete));
                            authorized.AddComponentParameter(52, "DeleteButtonText", "Slet godkendelse");
                            authorized.AddComponentParameter(53, "DeleteWarningText", DeleteWarningText);
                            authorized.AddComponentParameter(54, "DisableDelete", DisableDelete);
                            authorized.CloseComponent();
                            authorized.AddMarkupContent(55, "\r\n                            ");

                            // The edit button runs the same EditCommand given to the dialog
                            // component above.
                            authorized.OpenComponent<SytenexCommandButton>(56);
                            authorized.AddComponentParameter(57, "class", "btn btn-primary");
                            authorized.AddComponentParameter(58, "Command", (ICommand)EditCommand);
                            authorized.AddAttribute(59, "ChildContent", (RenderFragment)(button =>
                            {
                                button.AddMarkupContent(60, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                                ");
                                button.AddMarkupContent(61, "<span>Redigér</span>");
                            }));
                            authorized.CloseComponent();

                            authorized.CloseElement();
                        }));
                        card.CloseComponent();
                    }

                    card.CloseElement();
                }

                card.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Both fields are reset first, so a component instance that receives a different card does
        /// not keep the previous card's blocked state.
        /// </summary>
        protected override void OnParametersSet()
        {
            DisableDelete = false;
            DeleteWarningText = "Hvis du sletter denne godkendelse, bliver godtgørelsen ikke sendt til udbetaling.";

            // Once a card is sent for payment, deletion is blocked and the text explains why.
            if (CaseCard.SubmittedForPaymentAt.HasValue)
            {
                DisableDelete = true;
                DeleteWarningText = "Denne godkendelse af godtgørelsesanmodningen kan ikke slettes, da den er sendt til udbetaling.";
            }

            // The base call runs after the fields are set.
            base.OnParametersSet();
        }

        private async Task Delete(FeeCaseFileApprovalCaseCardModel model)
        {
            // Awaits the API call only; this method does no local state change or re-render.
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }

        /// <summary>
        /// Null maps to awaiting approval, true to approved and false to rejected.
        /// </summary>
        private string IsApprovedString
        {
            get
            {
                if (CaseCard.IsApproved is not null)
                {
                    return CaseCard.IsApproved.Value ? "Godkendt" : "Afvist";
                }
                else
                {
                    return "Afventer godkendelse";
                }
            }
        }
    }
}
