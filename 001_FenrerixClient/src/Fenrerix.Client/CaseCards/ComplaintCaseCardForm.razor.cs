/*
 * Edits a complaint case card with four inputs: external case number, complaint start date,
 * complaint end date and a comment. Each input is bound two-way to one Model property through
 * Value, ValueChanged and ValueExpression. The ValueChanged callbacks write straight into the
 * model, and the expressions let the edit context tie validation messages to the right field. The
 * first three inputs share one row at col-4 each, and the comment text area follows outside that
 * row.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class ComplaintCaseCardForm : CaseCardForm<ComplaintCaseCardModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Model properties are read directly with no null check, so Model must be set before
            // the first render or a NullReferenceException follows.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenComponent<SytenexInputText>(4);
            builder.AddComponentParameter(5, "class", "col-4");
            builder.AddComponentParameter(6, "Label", "Eksternt sagsnummer");
            builder.AddComponentParameter(7, "Value", Model.ExternalCaseFileNumber);
            builder.AddComponentParameter(8, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.ExternalCaseFileNumber = value));
            builder.AddComponentParameter(9, "ValueExpression",
                (Expression<Func<string>>)(() => Model.ExternalCaseFileNumber));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n        ");

            // The dates are nullable DateTimeOffset values, so either end of the complaint can be
            // left empty.
            builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(11);
            builder.AddComponentParameter(12, "class", "col-4");
            builder.AddComponentParameter(13, "Label", "Klage oprettet");
            builder.AddComponentParameter(14, "Value", Model.ComplaintStart);
            builder.AddComponentParameter(15, "ValueChanged",
                EventCallback.Factory.Create<DateTimeOffset?>(this, value => Model.ComplaintStart = value));
            builder.AddComponentParameter(16, "ValueExpression",
                (Expression<Func<DateTimeOffset?>>)(() => Model.ComplaintStart));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\r\n        ");

            builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(18);
            builder.AddComponentParameter(19, "class", "col-4");
            builder.AddComponentParameter(20, "Label", "Klage afsluttet");
            builder.AddComponentParameter(21, "Value", Model.ComplaintEnd);
            builder.AddComponentParameter(22, "ValueChanged",
                EventCallback.Factory.Create<DateTimeOffset?>(this, value => Model.ComplaintEnd = value));
            builder.AddComponentParameter(23, "ValueExpression",
                (Expression<Func<DateTimeOffset?>>)(() => Model.ComplaintEnd));
            builder.CloseComponent();

            // Closing the row here places the comment text area below the three inputs.
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n    ");

            // The comment area sets no class, unlike the inputs in the row above.
            builder.OpenComponent<SytenexInputTextArea>(25);
            builder.AddComponentParameter(26, "Label", "Kommentar");
            builder.AddComponentParameter(27, "Value", Model.Comment);
            builder.AddComponentParameter(28, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(29, "ValueExpression",
                (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
