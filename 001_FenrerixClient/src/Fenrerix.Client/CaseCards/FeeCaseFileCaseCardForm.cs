/*
 * Edit form for a fee case card, showing a single comment text area bound to Model.
 * OnInitializedAsync asks the fee rate service whether a CompensationForMinorDamage rate exists
 * for the case file's loss event type and date. If none exists, it sets the cascaded EditModal's
 * DisableSubmit. Rendering then shows a warning whose verb depends on whether the form is adding a
 * new card or editing one.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class FeeCaseFileCaseCardForm : CaseCardForm<FeeCaseFileCaseCardModel>
    {
        
        [CascadingParameter] 
        public EditModal<FeeCaseFileCaseCardModel, FeeCaseFileCaseCardForm> EditModal { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until Model is available.
            if (Model == null) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexInputTextArea>(2);
            builder.AddComponentParameter(3, "Label", "Kommentar");
            builder.AddComponentParameter(4, "Value", Model.Comment);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Comment = value; }));
            builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();

            // Driven by the flag this form sets during initialization.
            if (EditModal.DisableSubmit)
            {
                builder.OpenComponent<SytenexWarningBand>(7);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(warning =>
                {
                    warning.OpenElement(9, "b");
                    warning.AddMarkupContent(10, "Der findes ingen godtgørelsessatser for datoen for sagens tilknyttede hændelse og anmodningen om godtgørelse kan derfor ikke ");
                    // "oprettes" when adding a new card, "gemmes" in any other form mode.
                    warning.AddContent(11, EditMode == FormMode.AddNew ? "oprettes" : "gemmes");
                    warning.AddMarkupContent(12, ". Undersøg om datoen for hændelsen er forkert angivet eller kontakt sekretariatet, hvis du mener, der mangler en godtgørelsessats.");
                    warning.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Only existence is checked; no amount is fetched here. Needs the loss event case card
            // with a date, since Value on an empty nullable throws.
            bool exists = await FeeRateService.FeeRateExists(CaseFile.LossEventType, Domain.Core.FeeRateType.CompensationForMinorDamage, CaseFile.LossEventCaseCard.LossEventDate.Value);

            // The flag is only ever set to true here; when a rate exists, the modal's current
            // value is left as it is.
            if (!exists)
            {
                EditModal.DisableSubmit = true;
            }

            // Called whether or not a rate exists, so the modal re-renders with the current flag.
            EditModal.RefreshState();
        }
        
        [Inject]
        private IFeeRateService FeeRateService { get; set; } = null!;
    }
    
}
