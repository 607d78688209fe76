/*
 * An edit form for a fee site survey: an amount input in kr. and a comment area. Each is bound to
 * Model through a Value, ValueChanged and ValueExpression trio. While Model is null, nothing is
 * rendered. The amount entered here is the one the approval form later shows and copies into the
 * approval.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeSiteSurveyCaseCardForm : CaseCardForm<FeeSiteSurveyCaseCardModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexInputDecimal>(2);
            builder.AddComponentParameter(3, "class", "col-3");
            builder.AddComponentParameter(4, "Label", "Beløb");
            builder.AddComponentParameter(5, "Unit", "kr.");
            builder.AddComponentParameter(6, "Value", Model.Amount);
            // Writes the entered decimal? back into Model.Amount each time the input reports a
            // change.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.Amount = value));
            // ValueExpression names Model.Amount as the edited field, which Blazor's validation
            // uses to find that field.
            builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.Amount));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputTextArea>(10);
            builder.AddComponentParameter(11, "Label", "Kommentar");
            builder.AddComponentParameter(12, "Value", Model.Comment);
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
