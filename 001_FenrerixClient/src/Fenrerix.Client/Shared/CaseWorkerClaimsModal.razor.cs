/*
 * Runs a two-step modal form for entering claim details. The first step edits the lead insurance
 * case card. A valid submit of that step switches the same modal to the loss event form and passes
 * along the insurance company id chosen in step one. A valid submit of the second step closes the
 * modal with the loss event card as its OK result, while the cancel button and the header close
 * both close it as cancelled. The step flag and the header title are the only state the steps
 * share, and both edit contexts are created once during initialization.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared
{
    public class CaseWorkerClaimsModal : ComponentBase
    {
        /// <summary>
        /// Shown as the bold header title. Replaced with the second step's title when the first
        /// step is submitted.
        /// </summary>
        private string _title { get; set; } = "Angiv forsikringsoplysninger";
        /// <summary>
        /// Chooses which form is rendered. It is only ever set to true, so the modal never goes
        /// back to the first step.
        /// </summary>
        private bool firstStepFinished { get; set; } = false;
        [Parameter] public LossEventCaseCardModel LossEventCaseCard { get; set; }
        [Parameter] public LeadInsuranceCaseCardModel LeadInsuranceCaseCard { get; set; }
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; } = default!;

        /// <summary>
        /// Created once in OnInitializedAsync around the parameter object passed in at that time,
        /// so validation state survives re-renders.
        /// </summary>
        public EditContext LeadInsuranceContext { get; set; }
        public EditContext LossEventContext { get; set; }

        /// <summary>
        /// Hand-written render tree. Each sequence number must stay a fixed literal per call site,
        /// because Blazor diffs renders by these numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing renders until the lead insurance card is set. LossEventCaseCard is not
            // checked here.
            if (LeadInsuranceCaseCard == null) return;

            __builder.OpenComponent<SytenexModalBase>(0);
            __builder.AddComponentParameter(1, "HeaderTitle", "");
            __builder.AddComponentParameter(2, "HeaderTitleBold", _title);
            // The modal frame's own close action cancels, the same as the Annuller buttons.
            __builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, CloseModalAsync));
            __builder.AddComponentParameter(4, "IsExtraLarge", true);
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)(__builder2 =>
            {
                if (!firstStepFinished)
                {
                    __builder2.OpenComponent<EditForm>(6);
                    // An existing EditContext is passed instead of a Model, so errors and field
                    // state persist between renders of the step.
                    __builder2.AddComponentParameter(7, "EditContext", LeadInsuranceContext);
                    // Called only after DataAnnotationsValidator finds no errors on the lead
                    // insurance card.
                    __builder2.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidLeadInsuranceSubmitAsync));
                    __builder2.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => __builder3 =>
                    {
                        __builder3.OpenComponent<DataAnnotationsValidator>(10);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(11, "\r\n                ");
                        __builder3.OpenElement(12, "div");
                        __builder3.AddAttribute(13, "class", "modal-body d-flex flex-column gap-3");
                        __builder3.OpenComponent<LeadInsuranceCaseCardForm>(14);
                        __builder3.AddComponentParameter(15, "Model", LeadInsuranceCaseCard);
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(16, "\r\n                ");
                        __builder3.OpenElement(17, "div");
                        __builder3.AddAttribute(18, "class", "modal-footer");
                        __builder3.AddMarkupContent(19, "<button type=\"submit\" class=\"btn btn-primary\">Næste</button>\r\n                    ");
                        __builder3.OpenElement(20, "button");
                        __builder3.AddAttribute(21, "type", "button");
                        __builder3.AddAttribute(22, "class", "btn btn-secondary");
                        // A plain button rather than a submit button, so cancelling skips
                        // validation.
                        __builder3.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
                        __builder3.AddContent(24, "Annuller");
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<EditForm>(25);
                    __builder2.AddComponentParameter(26, "EditContext", LossEventContext);
                    __builder2.AddComponentParameter(27, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidLossEventSubmitAsync));
                    __builder2.AddAttribute(28, "ChildContent", (RenderFragment<EditContext>)(context => __builder3 =>
                    {
                        __builder3.OpenComponent<DataAnnotationsValidator>(29);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(30, "\r\n                ");
                        __builder3.OpenElement(31, "div");
                        __builder3.AddAttribute(32, "class", "modal-body d-flex flex-column gap-3");
                        __builder3.OpenComponent<LossEventCaseCardForm>(33);
                        __builder3.AddComponentParameter(34, "Model", LossEventCaseCard);
                        // Ties step two to step one: the loss event form receives the company id
                        // chosen on the lead insurance card.
                        __builder3.AddComponentParameter(35, "InsuranceCompanyId", LeadInsuranceCaseCard.InsuranceCompanyId);
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(36, "\r\n                ");
                        __builder3.OpenElement(37, "div");
                        __builder3.AddAttribute(38, "class", "modal-footer");
                        __builder3.AddMarkupContent(39, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>\r\n                    ");
                        __builder3.OpenElement(40, "button");
                        __builder3.AddAttribute(41, "type", "button");
                        __builder3.AddAttribute(42, "class", "btn btn-secondary");
                        __builder3.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
                        __builder3.AddContent(44, "Annuller");
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }

        protected override Task OnInitializedAsync()
        {
            // EditContext rejects a null model, so both card parameters must be set before the
            // component initializes.
            LeadInsuranceContext = new(LeadInsuranceCaseCard);
            LossEventContext = new(LossEventCaseCard);
            return base.OnInitializedAsync();
        }

        private async Task CloseModalAsync()
        {
            await ModalInstance.CloseAsync(ModalResult.Cancel());
        }

        /// <summary>
        /// Moves to step two by setting the flag and title and then re-rendering, which swaps in
        /// the loss event form.
        /// </summary>
        private async Task HandleValidLeadInsuranceSubmitAsync(EditContext arg)
        {
            firstStepFinished = true;
            _title = "Angiv hændelsesoplysninger";
            StateHasChanged();
        }

        private async Task HandleValidLossEventSubmitAsync(EditContext arg)
        {
            // The caller receives the same LossEventCaseCard object as the OK result data.
            await ModalInstance.CloseAsync(ModalResult.Ok<LossEventCaseCardModel>(LossEventCaseCard));
        }
    }
}
