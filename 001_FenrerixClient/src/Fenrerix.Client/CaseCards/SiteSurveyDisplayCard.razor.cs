/*
 * Shows a site-survey case card read-only inside DisplayCard: the inspection date and time, the
 * comment and, for caseworkers on a card that is not historic, a delete command component and an
 * edit button. Both the command component and the button get the same EditCommand instance, which
 * is what links the button to the component. OnInitializedAsync reads the cascaded case file once
 * and sets _feeExists and _disableDeleteText, which the render tree then passes to the delete
 * component. Delete sends the case file id and this card's id to the injected CRUD API.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.CaseCards;
using System;
using System.Threading.Tasks;
using Microsoft.Fast.Components.FluentUI;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.CaseCards
{
    public class SiteSurveyDisplayCard : CaseCardComponent<SiteSurveyCaseCardModel>
    {
        /// <summary>
        /// Typed CRUD client, resolved from dependency injection; Delete uses only its DeleteAsync.
        /// </summary>
        [Inject]
        ICaseCardCrudApi<SiteSurveyCaseCardModel> CaseCardCrudApi { get; set; }

        /// <summary>
        /// One shared instance, handed to both the command component and the edit button, so one
        /// instance per card links the two.
        /// </summary>
        public DelegateCommand EditCommand = new DelegateCommand();

        /// <summary>
        /// True once the case file holds a fee site-survey card; it then disables deletion.
        /// </summary>
        public bool _feeExists;
        /// <summary>
        /// The text shown as the delete warning, which depends on _feeExists.
        /// </summary>
        public string _disableDeleteText;

        /// <summary>
        /// Each sequence number is fixed to its place in the code, and numbering carries on through
        /// the nested fragments. Blazor uses these numbers to diff renders, so they must stay
        /// constant and unique within one method.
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
                content.AddAttribute(8, "Label", "Dato og tidspunkt");
                content.AddAttribute(9, "ChildContent", (RenderFragment)(field =>
                    field.AddContent(10, DisplayDateExtensions.ToSytenexDateWithTime(CaseCard.InspectionDateTime.Value))));
                content.CloseComponent();
                content.CloseElement();

                content.OpenComponent<SytenexDisplayField>(11);
                content.AddAttribute(12, "class", "col-12");
                content.AddAttribute(13, "Label", "Kommentar");
                content.AddAttribute(14, "ChildContent", (RenderFragment)(field =>
                    field.AddContent(15, CaseCard.Comment)));
                content.CloseComponent();

                // Historic cards show data only, so no edit or delete controls are built for them.
                if (!IsHistoricCard)
                {
                    content.OpenComponent<CaseFileAuthorizeView>(16);
                    content.AddAttribute(17, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    content.AddAttribute(18, "ChildContent", (RenderFragment)(authorized =>
                    {
                        authorized.OpenElement(19, "div");
                        authorized.AddAttribute(20, "class", "d-flex justify-content-end");

                        authorized.OpenComponent<SytenexDeleteCaseCardCommand<SiteSurveyCaseCardModel, SiteSurveyCaseCardForm>>(21);
                        authorized.AddAttribute(22, "Command", EditCommand);
                        authorized.AddAttribute(23, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorized.AddAttribute(24, "DialogTitle", "Redigér aftale med skadestedsundersøger");
                        // Bound to Delete with this component as receiver, so Blazor re-renders
                        // this card after the callback completes.
                        authorized.AddAttribute(25, "Delete", EventCallback.Factory.Create<SiteSurveyCaseCardModel>(this, Delete));
                        authorized.AddAttribute(26, "DeleteButtonText", "Slet aftale");
                        authorized.AddAttribute(27, "DeleteWarningText", _disableDeleteText);
                        authorized.AddAttribute(28, "DisableDelete", _feeExists);
                        authorized.CloseComponent();

                        authorized.OpenComponent<SytenexCommandButton>(29);
                        authorized.AddAttribute(30, "class", "btn btn-primary");
                        authorized.AddAttribute(31, "Command", (ICommand)EditCommand);
                        // Once the case is closed, the edit button stays visible but is disabled.
                        authorized.AddAttribute(32, "Disabled", CaseFile.CaseClosed);
                        authorized.AddAttribute(33, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(34, "<i class=\"fa-duotone fa-pencil\"></i> ");
                            button.AddMarkupContent(35, "<span>Redigér</span>");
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

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Computed only once, when the component is first initialized, so a fee card added
            // later is only seen when the component is created again.
            _feeExists = CaseFile.FeeSiteSurveyCaseCard != null;
            _disableDeleteText = _feeExists ? "Aftalen kan ikke slettes, da der er anmodet om godtgørelse for den." : "Vil du slette aftalen?";
        }

        /// <summary>
        /// The model argument is ignored, and the ids come from the cascaded CaseFile and CaseCard
        /// instead.
        /// </summary>
        private async Task Delete(SiteSurveyCaseCardModel model)
        {
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
