/*
 * Wraps InputDate<TValue> with an optional label and a validation message so that nullable and
 * non-nullable date types bind the same way. The parent supplies Value, ValueChanged and
 * ValueExpression. OnParametersSet derives the required marker from the bound property. Edits pass
 * through Changed, which forwards them to ValueChanged and then raises an argument-less extra
 * callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class SytenexInputDate<TValue> : ComponentBase
    {
        /// <summary>
        /// Computed in OnParametersSet and used in rendering for the required label class and
        /// aria-required. It starts as false.
        /// </summary>
        private bool _isRequired;

        /// <summary>
        /// The "N" format gives 32 hex digits. The underscore prefix keeps the id from starting
        /// with a digit, and the value ties the label's "for" attribute to this instance's input.
        /// </summary>
        private string _id = "_" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Sequence numbers are fixed per position, so when the label block is skipped, the input
        /// and validation message keep their numbers and diffing stays stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column");
            __builder.AddMultipleAttributes(2, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
            // A null or empty Label leaves out the label element, while the input still receives
            // Label as its DisplayName.
            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(3, "label");
                __builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
                __builder.AddAttribute(5, "for", _id);
                __builder.AddContent(6, Label);
                __builder.CloseElement();
            }

            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputDate<TValue>>(7);
            __builder.AddComponentParameter(8, "disabled", IsReadOnly);
            __builder.AddComponentParameter(9, "id", _id);
            __builder.AddComponentParameter(10, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TValue>(Value));
            __builder.AddComponentParameter(11, "class", "form-control");
            // Input changes go through Changed instead of straight to ValueChanged, so the extra
            // callback runs as well.
            __builder.AddComponentParameter(12, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<TValue>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TValue>(this, Changed)));
            // Date mode renders a date-only picker without a time part.
            __builder.AddComponentParameter(13, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.Forms.InputDateType>(global::Microsoft.AspNetCore.Components.Forms.InputDateType.Date));
            __builder.AddComponentParameter(14, "DisplayName", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Label));
            __builder.AddComponentParameter(15, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<TValue>>>(ValueExpression));
            // InputDate fills the {0} placeholder with the display name, so Label appears in the
            // parse error.
            __builder.AddComponentParameter(16, "ParsingErrorMessage", "{0} skal være en dato");
            __builder.AddComponentParameter(17, "aria-required", (_isRequired ? "true" : "false"));
            __builder.CloseComponent();
            __builder.AddMarkupContent(18, "\r\n    ");
            // Uses the same ValueExpression as the input, so it shows the messages for that field.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(19);
            __builder.AddComponentParameter(20, "For", ValueExpression);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        /// <summary>
        /// The label for the input field (optional)
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string? Label { get; set; }

        /// <summary>
        /// Nullable so TValue can be a nullable date type whose empty state is null.
        /// </summary>
        [Parameter]
        public TValue? Value { get; set; }

        /// <summary>
        /// Reference to value as a lambda expression. Required for validation.<br/>
        /// Example: ValueExpression="@(() => Person.FirstName)"
        /// </summary>
        [Parameter]
        public Expression<Func<TValue>>? ValueExpression { get; set; }

        /// <summary>
        /// Nullable, so Changed uses the null-conditional call and skips it when no binding is
        /// supplied.
        /// </summary>
        [Parameter]
        public EventCallback<TValue>? ValueChanged { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Whether the field is required. Used for overriding the IsRequired attribute only when marking fields as required in the UI
        /// </summary>
        [Parameter]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Unmatched attributes land on the outer div, not on the date input.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

        /// <summary>
        /// Unlike the address input's extra callback, this one carries no value, so handlers must
        /// read the bound property to see the new date.
        /// </summary>
        [Parameter]
        public EventCallback ExtraValueChangedCallback { get; set; }

        /// <summary>
        /// Forwards the parsed value to the binding callback, then awaits the extra notification.
        /// </summary>
        private async Task Changed(TValue arg)
        {
            ValueChanged?.InvokeAsync(arg);
            await ExtraValueChangedCallback.InvokeAsync();
        }

        protected override void OnParametersSet()
        {
            //do default stuff first
            base.OnParametersSet();

            // For example, () => Model.StartDate with [Required] on StartDate gives a
            // MemberExpression body and sets _isRequired to true. Without a member expression,
            // IsRequired has no effect and the previous value remains.
            if (ValueExpression != null)
            {
                //decompose the member expression to get the property info
                if (ValueExpression.Body is MemberExpression field)
                {
                    //check if the property is required
                    _isRequired = field.Member.GetCustomAttribute<RequiredAttribute>() != null || IsRequired;
                }
            }
        }
    }
}
