/*
 * Renders the form for a dispensation request as a title text box and a comment text area. Each is
 * bound two-way to the model: ValueChanged writes input back to Model, and ValueExpression names
 * the property for validation. Nothing renders until Model is set.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class DispensationRequestCaseCardForm : CaseCardForm<DispensationRequestCaseCardModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both bindings dereference Model, so rendering is skipped until a model exists.
            if (Model is null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            // The title is the text that the approval form's picker and the approval card's link
            // later show for this request.
            builder.OpenComponent<SytenexInputText>(2);
            builder.AddComponentParameter(3, "class", "col-6");
            builder.AddComponentParameter(4, "Label", "Titel");
            builder.AddComponentParameter(5, "Value", Model.Title);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Title = value));
            builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => Model.Title));
            builder.CloseComponent();

            // The comment area takes no class parameter, so it gets no column width class.
            builder.OpenComponent<SytenexInputTextArea>(9);
            builder.AddComponentParameter(10, "Label", "Kommentar");
            builder.AddComponentParameter(11, "Value", Model.Comment);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
