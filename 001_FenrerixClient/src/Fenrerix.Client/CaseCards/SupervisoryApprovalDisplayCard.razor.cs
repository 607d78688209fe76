/*
 * Shows a supervisory approval card read-only inside DisplayCard: its status text and, when there
 * is one, the comment. On cards that are not historic, users with the SuperVisor case-file role
 * also get an edit command component that opens SupervisoryApprovalCaseCardForm and a button that
 * triggers it. The component and the button share one EditCommand instance, so pressing the button
 * reaches the component. Unlike the site-survey card, there is no delete option here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Models.CaseCards;
using System;
using Microsoft.Fast.Components.FluentUI;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.CaseCards
{
    public class SupervisoryApprovalDisplayCard : CaseCardComponent<SupervisoryApprovalCaseCardModel>
    {
        [Inject]
        ICaseCardCrudApi<SupervisoryApprovalCaseCardModel> CaseCardCrudApi { get; set; }

        /// <summary>
        /// A get-only property holding one instance, which is passed to both the command component
        /// and the button.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        /// <summary>
        /// Maps the nullable flag to text. Null and false both give "Ikke godkendt", and only true
        /// gives "Godkendt".
        /// </summary>
        private string IsApprovedString
        {
            get
            {
                if (CaseCard.IsApproved.GetValueOrDefault() == false)
                {
                    return "Ikke godkendt";
                }

                return "Godkendt";
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per place in the code and carry on inside nested fragments.
        /// Keep them constant so Blazor's diffing stays correct.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddAttribute(1, "CaseCard", (CaseCardModel)CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "d-flex flex-column gap-2");

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "row");

                content.OpenComponent<SytenexDisplayField>(7);
                content.AddAttribute(8, "class", "col-12");
                content.AddAttribute(9, "Label", "Status");
                content.AddAttribute(10, "ChildContent", (RenderFragment)(field =>
                    field.AddContent(11, IsApprovedString)));
                content.CloseComponent();

                content.OpenComponent<SytenexDisplayField>(12);
                // Hidden when the comment is null, empty or only whitespace. The field is still
                // built, and this flag decides whether it shows.
                content.AddAttribute(13, "Hidden", string.IsNullOrWhiteSpace(CaseCard.Comment));
                content.AddAttribute(14, "class", "col-12");
                content.AddAttribute(15, "Label", "Kommentar");
                content.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
                    field.AddContent(17, CaseCard.Comment)));
                content.CloseComponent();

                content.CloseElement();

                // Historic cards get no editing controls.
                if (!IsHistoricCard)
                {
                    content.OpenComponent<CaseFileAuthorizeView>(18);
                    // Only users with the SuperVisor case-file role see the edit controls.
                    content.AddAttribute(19, "CaseFileRoles", (CaseFileRole?)CaseFileRole.SuperVisor);
                    content.AddAttribute(20, "ChildContent", (RenderFragment)(authorized =>
                    {
                        authorized.OpenElement(21, "div");
                        authorized.AddAttribute(22, "class", "d-flex justify-content-end");

                        // The form type argument picks which form the edit dialog shows for this
                        // card's model.
                        authorized.OpenComponent<SytenexEditCaseCardCommand<SupervisoryApprovalCaseCardModel, SupervisoryApprovalCaseCardForm>>(23);
                        authorized.AddAttribute(24, "Command", EditCommand);
                        authorized.AddAttribute(25, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorized.AddAttribute(26, "DialogTitle", "Redigér sekretariatgodkendelse");
                        authorized.CloseComponent();

                        authorized.OpenComponent<SytenexCommandButton>(27);
                        authorized.AddAttribute(28, "class", "btn btn-primary");
                        authorized.AddAttribute(29, "Command", (ICommand)EditCommand);
                        // Disabled while the case is closed.
                        authorized.AddAttribute(30, "Disabled", CaseFile.CaseClosed);
                        authorized.AddAttribute(31, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(32, "<i class=\"fa-duotone fa-pencil\"></i> ");
                            button.AddMarkupContent(33, "<span>Redigér</span>");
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
    }
}
