/*
 * Provides the add/edit form for a caseworker case card: a single select bound to Model.UserId
 * whose options are the caseworkers fetched for the case file's lead insurance company and loss
 * event type. OnInitializedAsync does the setup. When adding a card to a case file that has none
 * of four receipt or owner/co-owner letter types, it configures the surrounding EditModal with a
 * footer notice and a preview callback. It then loads the option list, preselects the signed-in
 * user for new cards, stamps today's date, and only then calls the base initialisation.
 * ShowPreview asks the letter service for a preview file and opens it in a new browser tab.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public class CaseworkerCaseCardForm : CaseCardForm<CaseworkerCaseCardModel>
    {
        /// <summary>
        /// Stays null until the fetch in OnInitializedAsync completes; Blazor can render while that
        /// await is pending, so the select may first receive null options.
        /// </summary>
        private IList<UserInfo> _caseWorkers;

        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        [CascadingParameter] public EditModal<CaseworkerCaseCardModel, CaseworkerCaseCardForm> EditModal { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ILetterService LetterService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until a model is present, because every parameter below reads from
            // Model.
            if (Model != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "row");
                builder.OpenComponent<SytenexInputSelect<UserInfo, Guid>>(4);
                builder.AddComponentParameter(5, "class", "col-12");
                // Each option's value is its UserId, which matches the Guid bound to Model.UserId.
                builder.AddComponentParameter(6, "ValueSelector", new Func<UserInfo, Guid>(info => info.UserId));
                builder.AddComponentParameter(7, "Label", "Sagsbehandler");
                builder.AddComponentParameter(8, "AllOptions", (IEnumerable<UserInfo>)_caseWorkers);
                builder.AddComponentParameter(9, "Placeholder", "Vælg sagsbehandler");
                builder.AddComponentParameter(10, "Value", Model.UserId);
                // ValueChanged writes the selection back into the model, and ValueExpression lets
                // the edit context identify the field for validation.
                builder.AddComponentParameter(11, "ValueChanged",
                    EventCallback.Factory.Create<Guid>(this, value => Model.UserId = value));
                builder.AddComponentParameter(12, "ValueExpression",
                    (Expression<Func<Guid>>)(() => Model.UserId));
                // The nested template writes only the user's name, using its own builder for its
                // sequence numbers.
                builder.AddAttribute(13, "ItemTemplate", (RenderFragment<UserInfo>)(context => itemBuilder =>
                {
                    itemBuilder.AddContent(14, context.Name);
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The modal's preview hook is wired only for new cards on case files that have none of
            // the four letter types listed below.
            if (EditMode == FormMode.AddNew)
            {
                var hasLettersToCoOwners =
                    CaseFile.Letters.Any(x => x.TemplateType is TemplateType.CaseFilingReceiptToOwner
                        or TemplateType.CaseFilingReceiptToCoOwner
                        or TemplateType.OwnerToCoOwnerLetter
                        or TemplateType.CoOwnerToOwnerLetter);
                if (!hasLettersToCoOwners)
                {
                    // The footer tells the user that adding the caseworker will save a letter to
                    // the injured party under "Breve".
                    EditModal.FooterText =
                        "Når sagsbehandleren tilføjes, vil et brev til skadelidte blive gemt under \"Breve\".";
                    EditModal.ShowPreview = EventCallback.Factory.Create(this, ShowPreview);
                    // The modal owns its own render cycle, so it must be asked to re-render to
                    // show the new footer and preview button.
                    EditModal.RefreshState();
                }
            }

            if (Model != null)
            {
                var user = (await AuthenticationStateTask).User.Claims.ToList();
                // Single throws unless exactly one NameIdentifier claim exists, and Guid.Parse
                // throws if that claim's value is not a GUID.
                var userId =
                    Guid.Parse(user.Single(x => x.Type == ClaimTypes.NameIdentifier).Value);

                var caseWorkers =
                    await _insuranceCompanyService.GetCaseWorkersByLossEventType(
                        CaseFile.LeadInsuranceCaseCard.InsuranceCompanyId.Value, CaseFile.LossEventType);
                _caseWorkers = caseWorkers;

                if (EditMode == FormMode.AddNew)
                    Model.UserId = userId;

                // AssociationDate is set to today in both add and edit modes.
                Model.AssociationDate = DateTime.Today;
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// The preview is built from the current, unsaved model, so it reflects the caseworker
        /// picked in the select.
        /// </summary>
        private async Task ShowPreview()
        {
            var fileItemId =
                await LetterService.GetCaseFilingReceiptPreview(CaseFile.CaseFileId, Model);
            // The trailing true is part of the preview API path that opens the file item.
            var url = $"api/letters/preview/{fileItemId}/true";
            await JSRuntime.InvokeVoidAsync("OpenFileInNewTab", url);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        [Inject] private IInsuranceCompanyService _insuranceCompanyService { get; set; }
        [Inject] private IUserService _userService { get; set; }
    }
}
