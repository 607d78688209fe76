/*
 * Shows a radio group as a row of Bootstrap toggle buttons, one for each entry in Values, labelled
 * through DisplayNameSelector and marked selected when the entry equals the bound Value. A click
 * hands the item to ValueChanged and then passes the bound field's name to
 * TriggerValidationCallback, so the parent can revalidate that field. OnParametersSet looks for
 * Required or RequiredEnum on the bound property to mark the label as required. A
 * ValidationMessage for the same expression sits below the buttons.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Client.Shared
{
    public class SytenexInputButtonGroup<TValue> : InputRadioGroup<TValue>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column");
            // AdditionalAttributes comes from the input base class. It is spread after the fixed
            // class, so a class from the caller replaces it.
            __builder.AddMultipleAttributes(2, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(AdditionalAttributes));
            __builder.AddAttribute(3, "b-sch4f1gztj");
            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(4, "label");
                __builder.AddAttribute(5, "class", _isRequired ? "form-label form-label-required" : "form-label");
                __builder.AddAttribute(6, "b-sch4f1gztj");
                __builder.AddContent(7, Label);
                __builder.CloseElement();
            }
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "btn-group d-flex");
            __builder.AddAttribute(10, "role", "group");
            __builder.AddAttribute(11, "b-sch4f1gztj");
            // A null Values renders an empty button group.
            foreach (var item in Values ?? new List<TValue>())
            {
                // A new id is made for each item on each render. Input and label get the same id
                // in one pass, so for still pairs them even though the ids change between renders.
                var id = $"_{Guid.NewGuid().ToString("N")}";
                __builder.OpenElement(12, "input");
                __builder.AddAttribute(13, "disabled", IsReadOnly);
                __builder.AddAttribute(14, "type", "radio");
                __builder.AddAttribute(15, "class", "btn-check w-100");
                // Every input shares Label as its name, which makes the browser treat them as one
                // radio set.
                __builder.AddAttribute(16, "name", Label);
                __builder.AddAttribute(17, "id", id);
                __builder.AddAttribute(18, "autocomplete", "off");
                // A null Value means no button is checked. Otherwise the test is
                // item.Equals(Value), so for a reference type without an Equals override only the
                // same instance matches.
                __builder.AddAttribute(19, "checked", Value != null && item.Equals(Value));
                // The lambda captures this iteration's item, so each button reports its own value.
                __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => { await Changed(item); }));
                __builder.AddAttribute(21, "b-sch4f1gztj");
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n            ");
                __builder.OpenElement(23, "label");
                __builder.AddAttribute(24, "class", GetLabelClass(item) + " w-100");
                __builder.AddAttribute(25, "for", id);
                __builder.AddAttribute(26, "b-sch4f1gztj");
                __builder.AddContent(27, DisplayNameSelector(item));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n\r\n    ");
            __builder.OpenComponent<ValidationMessage<TValue>>(29);
            // Uses the binding's own ValueExpression, so validation messages for the bound field
            // appear under the buttons.
            __builder.AddAttribute(30, "For", ValueExpression);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        [Parameter]
        [EditorRequired]
        public string Label { get; set; } = default!;
        [Parameter] 
        public IList<TValue> Values { get; set; } = default!;
        [Parameter] 
        public bool IsReadOnly { get; set; }
        [Parameter]
        public Func<TValue, string> DisplayNameSelector { get; set; } = default!;
        [Parameter]
        public EventCallback<string> TriggerValidationCallback { get; set; }
        
        private readonly string _id = $"_{Guid.NewGuid().ToString("N")}";

        private string _labelClass = "";
        private bool _isRequired;

        /// <summary>
        /// ValueChanged is awaited before validation is requested for FieldIdentifier.FieldName, so
        /// the parent receives the new value first.
        /// </summary>
        private async Task Changed(TValue arg)
        {
            await ValueChanged.InvokeAsync(arg);
            await TriggerValidationCallback.InvokeAsync(FieldIdentifier.FieldName);
        }
        
        protected override void OnParametersSet()
        {
            // Runs the base radio-group parameter handling before the required check.
            base.OnParametersSet();
            // Only a plain member access such as () => Model.Kind gives a MemberExpression body.
            // With [Required] or [RequiredEnum] on Kind, the label gets form-label-required. Any
            // other expression shape leaves _isRequired at its previous value.
            if (ValueExpression is not null && ValueExpression.Body is MemberExpression { Member: var member })
            {
                _isRequired = member.GetCustomAttribute<RequiredAttribute>() is not null || member.GetCustomAttribute<RequiredEnumAttribute>() != null;
            }
        }

        /// <summary>
        /// Example: with Value set to B among A, B and C, B gets btn-selected while A and C get
        /// btn-notselected. With no Value, all three get the plain btn btn-outline-primary.
        /// </summary>
        private string GetLabelClass(TValue item)
        {
            if (Value != null)
            {
                if (item.Equals(Value))
                {
                    return $"btn btn-outline-primary btn-selected";
                }
                else
                {
                    return $"btn btn-outline-primary btn-notselected";
                }
            }
            return $"btn btn-outline-primary";
        }
    }
}
