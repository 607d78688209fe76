/*
 * Renders a damage location case card read-only inside a DisplayCard: address, postal code and
 * city on one row, and municipality and country on a second row. For cards that are not historic,
 * users with the Caseworker case-file role also get an edit area. There, one EditCommand instance
 * is shared by SytenexEditCaseCardCommand and the edit button. The command component receives the
 * form type, the card id and the dialog title, while the button triggers the command.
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
    public class DamageLocationDisplayCard : CaseCardComponent<DamageLocationCaseCardModel>
    {
        /// <summary>
        /// Held in a field so that the edit component and the button receive the same command
        /// object on every render, linking the button press to the edit dialog component.
        /// </summary>
        public DelegateCommand EditCommand = new();

        [Inject]
        private ICaseCardCrudApi<DamageLocationCaseCardModel> CaseCardCrudApi { get; set; }

        /// <summary>
        /// The sequence numbers are hard-coded and must stay unique and stable per position,
        /// including inside the nested fragments, because Blazor's diffing relies on them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DisplayCard>(0);
            // The typed card is cast to its base CaseCardModel, the type DisplayCard's CaseCard
            // parameter takes.
            __builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenElement(3, "div");
                cardBuilder.AddAttribute(4, "class", "row mb-2");

                cardBuilder.OpenComponent<SytenexDisplayField>(5);
                cardBuilder.AddComponentParameter(6, "Label", "Adresse");
                cardBuilder.AddComponentParameter(7, "class", "col-4");
                cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(9, CaseCard.Address)));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(10, "\r\n        ");

                cardBuilder.OpenComponent<SytenexDisplayField>(11);
                cardBuilder.AddComponentParameter(12, "Label", "Postnummer");
                cardBuilder.AddComponentParameter(13, "class", "col-4");
                cardBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(15, CaseCard.PostalCode)));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(16, "\r\n        ");

                cardBuilder.OpenComponent<SytenexDisplayField>(17);
                cardBuilder.AddComponentParameter(18, "Label", "By");
                cardBuilder.AddComponentParameter(19, "class", "col-4");
                cardBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(21, CaseCard.City)));
                cardBuilder.CloseComponent();

                cardBuilder.CloseElement();
                cardBuilder.AddMarkupContent(22, "\r\n    ");

                cardBuilder.OpenElement(23, "div");
                cardBuilder.AddAttribute(24, "class", "row mb-2");

                cardBuilder.OpenComponent<SytenexDisplayField>(25);
                cardBuilder.AddComponentParameter(26, "Label", "Kommune");
                cardBuilder.AddComponentParameter(27, "class", "col-4");
                // Only the municipality gets a fallback text. The other fields pass their value
                // through as is, so a null address, postal code, city or country renders as empty.
                cardBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(29, CaseCard.MunicipalityName ?? "Kommune ikke angivet")));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(30, "\r\n        ");

                cardBuilder.OpenComponent<SytenexDisplayField>(31);
                cardBuilder.AddComponentParameter(32, "Label", "Land");
                cardBuilder.AddComponentParameter(33, "class", "col-4");
                cardBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(35, CaseCard.Country)));
                cardBuilder.CloseComponent();

                cardBuilder.CloseElement();

                // Historic cards never render edit controls, whatever the user's role.
                if (!IsHistoricCard)
                {
                    cardBuilder.OpenComponent<CaseFileAuthorizeView>(36);
                    // CaseFileAuthorizeView renders this content only for the Caseworker case-file
                    // role.
                    cardBuilder.AddComponentParameter(37, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    cardBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(authorizedBuilder =>
                    {
                        authorizedBuilder.OpenElement(39, "div");
                        authorizedBuilder.AddAttribute(40, "class", "d-flex flex-column col-12 align-self-end");
                        authorizedBuilder.OpenElement(41, "div");
                        authorizedBuilder.AddAttribute(42, "class", "d-flex justify-content-end");

                        // Given the form type as a generic argument, this is the component that
                        // shares EditCommand with the button below.
                        authorizedBuilder.OpenComponent<SytenexEditCaseCardCommand<DamageLocationCaseCardModel, DamageLocationCaseCardForm>>(43);
                        authorizedBuilder.AddComponentParameter(44, "Command", EditCommand);
                        // The cast to Guid? matches the component's parameter type.
                        authorizedBuilder.AddComponentParameter(45, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorizedBuilder.AddComponentParameter(46, "DialogTitle", "Redigér skadested");
                        authorizedBuilder.CloseComponent();
                        authorizedBuilder.AddMarkupContent(47, "\r\n                    ");

                        authorizedBuilder.OpenComponent<SytenexCommandButton>(48);
                        authorizedBuilder.AddComponentParameter(49, "class", "btn btn-primary");
                        authorizedBuilder.AddComponentParameter(50, "Command", (ICommand)EditCommand);
                        // On a closed case the button still renders but is disabled, so the edit
                        // dialog can't be triggered from it.
                        authorizedBuilder.AddComponentParameter(51, "Disabled", CaseFile.CaseClosed);
                        authorizedBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddMarkupContent(53, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                            buttonBuilder.AddMarkupContent(54, "<span>Redigér</span>");
                        }));
                        authorizedBuilder.CloseComponent();

                        authorizedBuilder.CloseElement();
                        authorizedBuilder.CloseElement();
                    }));
                    cardBuilder.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }
    }
}
