/*
 * Renders the edit form for a fee approval case card. The form shows a read-only amount looked up
 * from the fee rate service, plus an approve/reject radio group and a comment field that are both
 * bound two-way to Model. OnInitializedAsync looks up the CompensationForMinorDamage rate for the
 * case file's loss event type and date. It copies that rate into Model.Amount and sets the
 * cascaded EditModal's DisableSubmit when no rate is found. BuildRenderTree reads the same flag
 * back to show a warning band listing the lookup inputs, so the modal must be cascaded in before
 * initialization runs.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class FeeCaseFileApprovalCaseCardForm : CaseCardForm<FeeCaseFileApprovalCaseCardModel>
    {
        /// <summary>
        /// The surrounding modal, cascaded in. This form writes DisableSubmit and calls
        /// RefreshState on it so the modal follows the rate lookup result, and reads DisableSubmit
        /// again when rendering.
        /// </summary>
        [CascadingParameter] public required EditModal<FeeCaseFileApprovalCaseCardModel, FeeCaseFileApprovalCaseCardForm> EditModal { get; set; }
        /// <summary>
        /// Result of the rate lookup. It is null until OnInitializedAsync finishes, or when no rate
        /// exists, and is rendered through GetValueOrDefault, so a missing rate shows as 0.
        /// </summary>
        public decimal? FeeAmount;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Model may be unset on an early render; nothing at all is emitted until it is.
            if (Model == null) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexDisplayField>(2);
            builder.AddComponentParameter(3, "Label", "Beløb");
            builder.AddComponentParameter(4, "class", "col-6");
            // The shown amount comes from FeeAmount rather than Model.Amount; after initialization
            // both hold the same value, e.g. a rate of 450 gives 450 in both.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(amount =>
            {
                amount.OpenComponent<SytenexDecimal>(6);
                amount.AddComponentParameter(7, "Decimal", FeeAmount.GetValueOrDefault());
                amount.CloseComponent();
                amount.AddContent(8, " kr.");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n        ");

            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(10);
            builder.AddComponentParameter(11, "class", "col-4");
            builder.AddComponentParameter(12, "Values", (IList<bool?>)new List<bool?> { true, false });
            // Maps true and false to the two option labels; null maps to an empty string, though
            // null is not one of the offered Values.
            builder.AddComponentParameter(13, "DisplayNameSelector", new Func<bool?, string>(value => value.HasValue ? (value.Value ? "Godkend" : "Afvis") : ""));
            builder.AddComponentParameter(14, "Label", "Status");
            builder.AddComponentParameter(15, "Value", Model.IsApproved);
            // Writes the choice straight into the model, and ValueExpression names
            // Model.IsApproved as the field for validation in the surrounding edit context.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => { Model.IsApproved = value; }));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\r\n        ");

            builder.OpenComponent<SytenexInputTextArea>(19);
            builder.AddComponentParameter(20, "Label", "Kommentar");
            builder.AddComponentParameter(21, "Value", Model.Comment);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Comment = value; }));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();

            // The warning sits after the flex div and appears only while submit is disabled. It
            // lists the three lookup inputs: the loss event type, the fixed rate type and the loss
            // event date.
            if (EditModal.DisableSubmit)
            {
                builder.OpenComponent<SytenexWarningBand>(24);
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(warning =>
                {
                    // Raw markup, so &shy; entities become soft hyphens that let the long words
                    // break on narrow screens.
                    warning.AddMarkupContent(26, "<b>Der mangler en godtgørelses&shy;sats til denne anmodning og godkendelsen kan derfor ikke gemmes.</b><br>\r\n            ");
                    // The list is nested inside a b element, so all three rows render bold.
                    warning.OpenElement(27, "b");
                    warning.OpenElement(28, "ul");
                    warning.AddAttribute(29, "class", "mb-0");

                    warning.OpenElement(30, "li");
                    warning.AddMarkupContent(31, "Hændelsestype: ");
                    warning.AddContent(32, Domain.Core.EnumHelper.GetDisplayName(CaseFile.LossEventType));
                    warning.CloseElement();
                    warning.AddMarkupContent(33, "\r\n                    ");

                    warning.OpenElement(34, "li");
                    warning.AddContent(35, "Sats: ");
                    warning.AddContent(36, Domain.Core.EnumHelper.GetDisplayName(Domain.Core.FeeRateType.CompensationForMinorDamage));
                    warning.CloseElement();
                    warning.AddMarkupContent(37, "\r\n                    ");

                    warning.OpenElement(38, "li");
                    warning.AddContent(39, "Dato: ");
                    warning.AddContent(40, CaseFile.LossEventCaseCard.LossEventDate.Value.ToSytenexDate());
                    warning.CloseElement();

                    warning.CloseElement();
                    warning.CloseElement();
                    warning.AddMarkupContent(41, "\r\n            ");
                    warning.AddMarkupContent(42, "<b>Tilpas satser under Administration | Godt&shy;gørelses&shy;satser.</b>");
                }));
                builder.CloseComponent();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // If either Model or CaseFile is missing, FeeAmount stays null and DisableSubmit is
            // left untouched.
            if (Model == null || CaseFile == null) return;

            // Needs the case file's LossEventCaseCard with a LossEventDate; Value on an empty
            // nullable date throws.
            FeeAmount = await FeeRateService.GetFeeRate(CaseFile.LossEventType, Domain.Core.FeeRateType.CompensationForMinorDamage, CaseFile.LossEventCaseCard.LossEventDate.Value);
            // With no rate, Model.Amount becomes 0 while the next line disables submit.
            Model.Amount = FeeAmount.GetValueOrDefault();
            EditModal.DisableSubmit = !FeeAmount.HasValue;
            // Tells the modal to re-render with the new flag; this form itself re-renders once
            // OnInitializedAsync completes.
            EditModal.RefreshState();
        }

        [Inject]
        private IFeeRateService FeeRateService { get; set; } = null!;
    }
}
