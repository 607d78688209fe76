/*
 * Edit form for a review card. Two date inputs for review start and end sit side by side in a row,
 * followed by a comment text area. Each input is bound two-way to the inherited Model: it gets
 * Value, a ValueChanged callback that writes straight back into Model, and a ValueExpression
 * naming the same property.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public class ReviewCaseCardForm : CaseCardForm<ReviewCaseCardModel>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");

        builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(4);
        builder.AddComponentParameter(5, "class", "col-6");
        builder.AddComponentParameter(6, "Label", "Tilsyn startet");
        builder.AddComponentParameter(7, "Value", Model.ReviewStart);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<DateTimeOffset?>(this, value => { Model.ReviewStart = value; }));
        // This expression must name the same property as Value. Changing one without the other
        // would attach the input to a different field than the one it edits.
        builder.AddComponentParameter(9, "ValueExpression",
            (Expression<Func<DateTimeOffset?>>)(() => Model.ReviewStart));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n        ");

        builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(11);
        builder.AddComponentParameter(12, "class", "col-6");
        builder.AddComponentParameter(13, "Label", "Tilsyn afsluttet");
        builder.AddComponentParameter(14, "Value", Model.ReviewEnd);
        builder.AddComponentParameter(15, "ValueChanged",
            EventCallback.Factory.Create<DateTimeOffset?>(this, value => { Model.ReviewEnd = value; }));
        builder.AddComponentParameter(16, "ValueExpression",
            (Expression<Func<DateTimeOffset?>>)(() => Model.ReviewEnd));
        builder.CloseComponent();

        // The row closes after the two dates, so the comment area lies outside the two-column row.
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n    ");

        builder.OpenComponent<SytenexInputTextArea>(18);
        builder.AddComponentParameter(19, "Label", "Kommentar");
        builder.AddComponentParameter(20, "Value", Model.Comment);
        builder.AddComponentParameter(21, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => { Model.Comment = value; }));
        builder.AddComponentParameter(22, "ValueExpression",
            (Expression<Func<string>>)(() => Model.Comment));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
