/*
 * Wraps Blazor's InputSelect with a label, a hidden placeholder option and a ValidationMessage,
 * adding one option per item of AllOptions. Each option's value comes from ValueSelector and its
 * visible content from ItemTemplate. When InputSelect reports a change, OnValueChanged raises
 * ValueChanged, then OnChange, then ExtraValueChangedCallback, in that order. Value is only
 * updated when the parent passes it back. OnParametersSet recomputes the required flag and the
 * aria-label on every parameter update.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

public class SytenexInputSelect<TItem, TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue>? ValueChanged { get; set; }
    [Parameter] public EventCallback OnChange { get; set; }
    /// <summary>
    /// Passed straight to InputSelect and ValidationMessage; InputSelect, being an InputBase, needs
    /// it along with a cascading EditContext.
    /// </summary>
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter][EditorRequired] public string Label { get; set; }
    [Parameter] public IEnumerable<TItem> AllOptions { get; set; }
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
    [Parameter] public Func<TItem, TValue> ValueSelector { get; set; }
    [Parameter] public bool IsRequired { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object> ExtraAttributes { get; set; }

    private bool _isRequired;
    private string _id = $"_{Guid.NewGuid().ToString("N")}";
    /// <summary>
    /// Set in OnParametersSet to "Vælg " followed by Label, which runs before the first render.
    /// </summary>
    private string _ariaLabel = "";

    [Parameter] public string Placeholder { get; set; } = "Vælg";
    [Parameter] public EventCallback ExtraValueChangedCallback { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.AddMultipleAttributes(2, ExtraAttributes);
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(5, "for", _id);
            builder.AddContent(6, Label);
            builder.CloseElement();
        }
        // disabled, class, aria-required and aria-label are not parameters of InputSelect, so they
        // land in its AdditionalAttributes and are rendered on the select element.
        builder.OpenComponent<InputSelect<TValue>>(7);
        builder.AddComponentParameter(8, "disabled", IsReadOnly);
        builder.AddComponentParameter(9, "class", "form-select");
        builder.AddComponentParameter(10, "Value", Value);
        builder.AddComponentParameter(11, "ValueExpression", ValueExpression);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<TValue>(this, OnValueChanged));
        builder.AddComponentParameter(13, "aria-required", _isRequired ? "true" : "false");
        builder.AddComponentParameter(14, "aria-label", _ariaLabel);
        // InputSelect's ChildContent fragment; its sequence numbers belong to the child builder
        // even though they continue the outer numbering.
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // The placeholder is selected, disabled and hidden, so the select starts on the
            // Placeholder text and the user cannot pick it from the list.
            childBuilder.OpenElement(16, "option");
            childBuilder.AddAttribute(17, "selected");
            childBuilder.AddAttribute(18, "disabled");
            childBuilder.AddAttribute(19, "hidden");
            childBuilder.AddContent(20, Placeholder);
            childBuilder.CloseElement();
            // All three of ItemTemplate, ValueSelector and AllOptions must be set for real options
            // to appear; otherwise only the placeholder is rendered.
            if (ItemTemplate != null && ValueSelector != null && AllOptions != null)
            {
                foreach (var option in AllOptions)
                {
                    childBuilder.OpenElement(21, "option");
                    // The TValue from ValueSelector becomes the option's value text, and
                    // InputSelect parses the chosen text back to TValue, so TValue must be a type
                    // InputSelect can parse.
                    childBuilder.AddAttribute(22, "value", ValueSelector(option));
                    childBuilder.AddContent(23, ItemTemplate(option));
                    childBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\r\n    ");
        builder.OpenComponent<ValidationMessage<TValue>>(25);
        builder.AddComponentParameter(26, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        
        if (ValueExpression != null && ValueExpression.Body is MemberExpression me)
        {
            // Required comes from the bound member's attribute or the IsRequired flag, but only
            // when ValueExpression is a member access.
            _isRequired = me.Member.GetCustomAttribute<RequiredAttribute>() != null || IsRequired;
        }

        _ariaLabel = $"Vælg {Label}";
    }

    private async Task OnValueChanged(TValue arg)
    {
        if (ValueChanged != null)
        {
            await ValueChanged.Value.InvokeAsync(arg);
        }

        await OnChange.InvokeAsync();
        await ExtraValueChangedCallback.InvokeAsync();
    }
}
