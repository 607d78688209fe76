/*
 * Edit form for a supervisory approval card: a radio group sets Model.IsApproved and a text area
 * sets Model.Comment. Each input gets Value, ValueChanged and ValueExpression, which is Blazor's
 * two-way binding pattern.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Fenrerix.Client.CaseCards
{
    public class SupervisoryApprovalCaseCardForm : CaseCardForm<SupervisoryApprovalCaseCardModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-2");
            builder.OpenElement(2, "div");

            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(3);
            builder.AddAttribute(4, "class", "col-4");
            // Only true and false can be chosen, so a null value cannot be picked from this list.
            builder.AddAttribute(5, "Values", (IList<bool?>)new List<bool?> { true, false });
            // Maps a value to a Danish label. For example, true gives "Godkendt", false gives
            // "Ikke godkendt" and null gives "Afventer godkendelse".
            builder.AddAttribute(6, "DisplayNameSelector", (Func<bool?, string>)(x => x.HasValue ? x.Value ? "Godkendt" : "Ikke godkendt" : "Afventer godkendelse"));
            builder.AddAttribute(7, "Label", "Status");
            builder.AddAttribute(8, "Value", Model.IsApproved);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.IsApproved = value));
            // Lets the input identify the bound field, for example for validation within an edit
            // context.
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputTextArea>(11);
            builder.AddAttribute(12, "Label", "Kommentar");
            builder.AddAttribute(13, "Value", Model.Comment);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Only calls the base, so all initialization comes from CaseCardForm.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
    }
}
