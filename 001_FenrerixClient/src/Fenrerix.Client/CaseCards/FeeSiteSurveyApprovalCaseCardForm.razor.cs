/*
 * An edit form for approving or rejecting a fee site survey, with a Godkend/Afvis radio group and
 * a comment area, both written back into Model. The amount it shows is read from the case file's
 * site survey card, not from Model, so it can't be changed here. OnParametersSet copies that same
 * amount into Model whenever parameters are set and Model exists. Because of this, the approval
 * being edited carries the amount that is shown. While Model is null, the form renders nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeSiteSurveyApprovalCaseCardForm : CaseCardForm<FeeSiteSurveyApprovalCaseCardModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexDisplayField>(2);
            builder.AddComponentParameter(3, "Label", "Beløb");
            builder.AddComponentParameter(4, "class", "col-6");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<SytenexDecimal>(6);
                // Reads the amount through .Value from the site survey card held by the case file,
                // so that card and its amount must be present when this renders.
                field.AddComponentParameter(7, "Decimal", CaseFile.FeeSiteSurveyCaseCard.Amount.Value);
                field.CloseComponent();
                field.AddContent(8, " kr.");
            }));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(10);
            builder.AddComponentParameter(11, "class", "col-4");
            // Only true and false are offered as choices. The selector maps a null value to an
            // empty label, so an undecided model starts with no option selected.
            builder.AddComponentParameter(12, "Values", (IList<bool?>)new List<bool?> { true, false });
            builder.AddComponentParameter(13, "DisplayNameSelector", new Func<bool?, string>(x => x.HasValue ? (x.Value ? "Godkend" : "Afvis") : ""));
            builder.AddComponentParameter(14, "Label", "Status");
            builder.AddComponentParameter(15, "Value", Model.IsApproved);
            // ValueChanged writes the chosen option back into Model.IsApproved. ValueExpression
            // tells the input which model property it edits, which Blazor's validation uses to
            // find that field.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.IsApproved = value));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputTextArea>(19);
            builder.AddComponentParameter(20, "Label", "Kommentar");
            builder.AddComponentParameter(21, "Value", Model.Comment);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Skipped while Model is null, the same case in which BuildRenderTree returns early.
            if (Model != null)
                Model.Amount = CaseFile.FeeSiteSurveyCaseCard.Amount.Value;
        }
    }
}
