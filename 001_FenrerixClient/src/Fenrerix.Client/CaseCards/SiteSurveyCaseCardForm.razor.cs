/*
 * Edit form for a site-survey card. A single date-time input for InspectionDateTime sits in a
 * col-4 column inside a row, followed by a comment text area. Both inputs are bound two-way to the
 * inherited Model, each pairing Value with a ValueChanged callback that writes back into Model and
 * a ValueExpression naming the same property.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public class SiteSurveyCaseCardForm : CaseCardForm<SiteSurveyCaseCardModel>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");

        builder.OpenComponent<SytenexInputDateTime<DateTimeOffset?>>(4);
        builder.AddComponentParameter(5, "class", "col-4");
        builder.AddComponentParameter(6, "Label", "Dato og tidspunkt");
        builder.AddComponentParameter(7, "Value", Model.InspectionDateTime);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<DateTimeOffset?>(this, value => { Model.InspectionDateTime = value; }));
        // The expression must keep naming InspectionDateTime, matching Value, or the input would
        // be tied to a different field.
        builder.AddComponentParameter(9, "ValueExpression",
            (Expression<Func<DateTimeOffset?>>)(() => Model.InspectionDateTime));
        builder.CloseComponent();

        // Closing the row before the text area puts the comment outside the column layout, below
        // the date-time input.
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenComponent<SytenexInputTextArea>(11);
        builder.AddComponentParameter(12, "Label", "Kommentar");
        builder.AddComponentParameter(13, "Value", Model.Comment);
        builder.AddComponentParameter(14, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => { Model.Comment = value; }));
        builder.AddComponentParameter(15, "ValueExpression",
            (Expression<Func<string>>)(() => Model.Comment));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
