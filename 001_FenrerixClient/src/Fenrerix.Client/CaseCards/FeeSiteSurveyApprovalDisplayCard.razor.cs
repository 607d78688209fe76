/*
 * Shows a fee site survey approval as read-only: amount, approval status text, approval date when
 * one is set, and comment. On a current card it also shows a payment status line and, for
 * administrators, edit and delete controls. OnParametersSet works out DisableDelete and the
 * warning text from whether the card has been submitted for payment. Once a submission time
 * exists, the edit and delete block is not rendered at all. Delete sends the removal to the
 * injected CRUD API using this card's ids.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using CaseFileAuthorizeView = Fenrerix.Client.Shared.CaseFile.CaseFileAuthorizeView;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeSiteSurveyApprovalDisplayCard : CaseCardComponent<FeeSiteSurveyApprovalCaseCardModel>
    {
        [Inject] private ICaseCardCrudApi<FeeSiteSurveyApprovalCaseCardModel> CaseCardCrudApi { get; set; }
        public DelegateCommand EditCommand { get; } = new();
        /// <summary>
        /// Recomputed on every OnParametersSet call, and set to true once SubmittedForPaymentAt has
        /// a value.
        /// </summary>
        private bool DisableDelete;
        private string DeleteWarningText;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "d-flex flex-column gap-2");

                content.OpenComponent<SytenexDisplayField>(5);
                content.AddComponentParameter(6, "Label", "Beløb");
                content.AddComponentParameter(7, "class", "col-6");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexDecimal>(9);
                    // Shows the amount stored on this approval card. The approval form copies that
                    // amount from the site survey card.
                    field.AddComponentParameter(10, "Decimal", CaseCard.Amount);
                    field.CloseComponent();
                    field.AddContent(11, " kr.");
                }));
                content.CloseComponent();

                content.OpenComponent<SytenexDisplayField>(13);
                content.AddComponentParameter(14, "Label", "Status");
                content.AddComponentParameter(15, "class", "col-6");
                content.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
                {
                    // IsApprovedString turns the three IsApproved states into text.
                    field.AddContent(17, IsApprovedString);
                }));
                content.CloseComponent();

                // The date field appears only when an approval date exists. Otherwise the block is
                // skipped and no empty field is shown.
                if (CaseCard.ApprovalDate.HasValue)
                {
                    content.OpenComponent<SytenexDisplayField>(18);
                    content.AddComponentParameter(19, "Label", "Godkendelsesdato");
                    content.AddComponentParameter(20, "class", "col-6");
                    content.AddAttribute(21, "ChildContent", (RenderFragment)(field =>
                    {
                        field.AddContent(22, CaseCard.ApprovalDate.Value.ToSytenexDate());
                    }));
                    content.CloseComponent();
                }

                content.OpenComponent<SytenexDisplayField>(23);
                content.AddComponentParameter(24, "Label", "Kommentar");
                content.AddComponentParameter(25, "class", "col-6");
                content.AddAttribute(26, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<SytenexLineDelimitedText>(27);
                    field.AddComponentParameter(28, "Value", CaseCard.Comment);
                    field.CloseComponent();
                }));
                content.CloseComponent();

                // Historic cards get neither the payment status line nor the controls.
                if (!IsHistoricCard)
                {
                    content.OpenElement(29, "div");
                    content.AddAttribute(30, "class", "d-flex flex-row justify-content-between align-items-start");

                    content.OpenElement(31, "div");
                    content.AddAttribute(32, "class", "col-6 pt-2");
                    content.AddMarkupContent(33, "Udbetalingsstatus:\r\n");
                    // The branches are checked in order and the first match wins. An explicit
                    // rejection shows "Afventer godkendelse". For example, IsApproved null or true
                    // with no SubmittedForPaymentAt shows "Afventer udbetalingskørsel". With
                    // SubmittedForPaymentAt set but PaymentProcessedAt empty, it shows the
                    // submission time. With both set, it shows the processing time.
                    if (CaseCard.IsApproved is false)
                    {
                        content.AddMarkupContent(34, "<span>Afventer godkendelse</span>");
                    }
                    else if (!CaseCard.SubmittedForPaymentAt.HasValue)
                    {
                        content.AddMarkupContent(35, "<span>Afventer udbetalingskørsel</span>");
                    }
                    else if (!CaseCard.PaymentProcessedAt.HasValue)
                    {
                        content.OpenElement(36, "span");
                        content.AddContent(37, "Sendt til udbetaling ");
                        content.AddContent(38, CaseCard.SubmittedForPaymentAt.Value.ToSytenexDateWithTime());
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(39, "span");
                        content.AddContent(40, "Udbetaling behandlet ");
                        content.AddContent(41, CaseCard.PaymentProcessedAt.Value.ToSytenexDateWithTime());
                        content.CloseElement();
                    }
                    content.CloseElement();

                    // Because this block renders only when DisableDelete is false, the
                    // DisableDelete value passed at 314 is false whenever it is reached. Once the
                    // card has been submitted, the Edit button is hidden along with delete.
                    if (!DisableDelete)
                    {
                        content.OpenComponent<CaseFileAuthorizeView>(42);
                        // Only users holding the Administrator role on the case file see these
                        // controls.
                        content.AddComponentParameter(43, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
                        content.AddAttribute(44, "ChildContent", (RenderFragment)(authorized =>
                        {
                            authorized.OpenElement(45, "div");
                            authorized.AddAttribute(46, "class", "d-flex justify-content-end");

                            // This command component takes the same EditCommand instance as the
                            // Edit button below, and gets the card id, the dialog texts and the
                            // Delete callback.
                            authorized.OpenComponent<SytenexDeleteCaseCardCommand<FeeSiteSurveyApprovalCaseCardModel, FeeSiteSurveyApprovalCaseCardForm>>(47);
                            authorized.AddComponentParameter(48, "Command", EditCommand);
                            authorized.AddComponentParameter(49, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                            authorized.AddComponentParameter(50, "DialogTitle", "Redigér godkendelse");
                            authorized.AddComponentParameter(51, "Delete", EventCallback.Factory.Create<FeeSiteSurveyApprovalCaseCardModel>(this, Delete));
                            authorized.AddComponentParameter(52, "DeleteButtonText", "Slet godkendelse");
                            authorized.AddComponentParameter(53, "DeleteWarningText", DeleteWarningText);
                            authorized.AddComponentParameter(54, "DisableDelete", DisableDelete);
                            authorized.CloseComponent();

                            authorized.OpenComponent<SytenexCommandButton>(56);
                            authorized.AddComponentParameter(57, "class", "btn btn-primary");
                            authorized.AddComponentParameter(58, "Command", (ICommand)EditCommand);
                            authorized.AddAttribute(59, "ChildContent", (RenderFragment)(button =>
                            {
                                button.AddMarkupContent(60, "<i class=\"fa-duotone fa-pencil\"></i>\r\n");
                                button.AddMarkupContent(61, "<span>Redigér</span>");
                            }));
                            authorized.CloseComponent();

                            authorized.CloseElement();
                        }));
                        content.CloseComponent();
                    }

                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // Resets both values first, so a card that gets new parameters and has no submission
            // time falls back to the deletable state and the default warning.
            DisableDelete = false;
            DeleteWarningText = $"Hvis du sletter denne godkendelse, bliver godtgørelsen ikke sendt til udbetaling.";

            // Any submission time blocks deletion and replaces the warning text, whether or not
            // the payment has been processed.
            if (CaseCard.SubmittedForPaymentAt != null)
            {
                DisableDelete = true;
                DeleteWarningText = "Denne godkendelse af godtgørelsesanmodningen kan ikke slettes, da den er sendt til udbetaling.";
            }
            base.OnParametersSet();
        }

        private async Task Delete(FeeSiteSurveyApprovalCaseCardModel model)
        {
            // The model argument is ignored. The card is deleted by this component's own case file
            // id and card id.
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }

        /// <summary>
        /// Null gives "Afventer godkendelse", false gives "Afvist" and true gives "Godkendt".
        /// </summary>
        private string IsApprovedString
        {
            get
            {
                if (!CaseCard.IsApproved.HasValue)
                {
                    return "Afventer godkendelse";
                }

                if (!CaseCard.IsApproved.Value)
                {
                    return "Afvist";
                }

                return "Godkendt";
            }
        }
    }
}
