/*
 * Edits a nullable decimal fraction as a percentage, showing the stored value times 100 and
 * storing the typed number divided by 100. It derives from InputBase, so EditContext binding, the
 * CurrentValueAsString round trip and validation state come from the base class. This component
 * only adds the markup, formatting and parsing. OnParametersSetAsync reads a Required attribute
 * from the bound member to mark the label and aria-required. After every render, a JavaScript
 * function named setDecimalInputFilter is called with the input element.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared;

public class SytenexInputPercent : InputBase<decimal?>
{
    /// <summary>
    /// Set in OnParametersSetAsync from the bound property's Required attribute; it stays false
    /// when ValueExpression is not a plain member access.
    /// </summary>
    private bool _isRequired;
    /// <summary>
    /// Filled by the element reference capture at sequence 17 and handed to JavaScript after
    /// render, so it only holds an element once a render has completed.
    /// </summary>
    private ElementReference _inputElement;
    /// <summary>
    /// Per-instance id made of an underscore plus 32 hex digits, so it never starts with a digit;
    /// it ties the label's for attribute to the input.
    /// </summary>
    private readonly string _id = $"_{Guid.NewGuid().ToString("N")}";

    [Parameter][EditorRequired] public string Label { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(5, "for", _id);
            builder.AddContent(6, Label);
            builder.CloseElement();
        }
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "input-group");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "class", "form-control text-end");
        // Read-only is expressed with disabled, and Blazor omits a boolean attribute whose value
        // is false.
        builder.AddAttribute(11, "disabled", IsReadOnly);
        builder.AddAttribute(12, "aria-required", _isRequired ? "true" : "false");
        builder.AddAttribute(13, "id", _id);
        builder.AddAttribute(14, "aria-label", "Indtast " + Label + " (%)");
        // The shown text is CurrentValueAsString, which InputBase builds through
        // FormatValueAsString; the binder below writes back through the same property, which calls
        // TryParseValueFromString and records parse errors in the EditContext.
        builder.AddAttribute(15, "value", BindConverter.FormatValue(CurrentValueAsString));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => CurrentValueAsString = value, CurrentValueAsString));
        // Tells the diff that the onchange binder updates the value attribute, so the rendered
        // value stays in step with what the browser already holds.
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(17, element => _inputElement = element);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.AddMarkupContent(19, "<span class=\"input-group-text\">%</span>");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n    ");
        builder.OpenComponent<ValidationMessage<decimal?>>(21);
        builder.AddComponentParameter(22, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }
    
    protected override async Task OnParametersSetAsync()
    {
        // Only a member access such as () => model.Rate is inspected; any other expression shape
        // leaves _isRequired unchanged.
        if (ValueExpression != null && ValueExpression.Body is MemberExpression me)
        {
            _isRequired = me.Member.GetCustomAttribute<RequiredAttribute>() != null;
        }

        await base.OnParametersSetAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender) 
    { 
        // Runs after every render, not just the first, so the filter is applied again each time;
        // the call fails if the page has no setDecimalInputFilter function.
        await JSRunTime.InvokeVoidAsync("setDecimalInputFilter", _inputElement);

        await base.OnAfterRenderAsync(firstRender); 
    } 

    /// <summary>
    /// Example: a stored 0.125 renders as 12.50, and 12.5 renders as 1,250.00 in a culture that
    /// uses a comma for grouping; null renders as an empty box.
    /// </summary>
    protected override string FormatValueAsString( decimal? value ) 
        => value.HasValue 
            ? ( value.Value * 100M ).ToString("N2") 
            : "";

    /// <summary>
    /// Example: typing 12.5 stores 0.125. decimal.TryParse uses the current culture and allows
    /// thousands separators, so text produced by the N2 format parses back. Anything it rejects
    /// yields the fixed error message and a null result.
    /// </summary>
    protected override bool TryParseValueFromString( string value, out decimal? result, out string validationErrorMessage ) 
    { 
        validationErrorMessage = null; 
        if( decimal.TryParse( value, out var parsedValue )) 
        { 
            result = parsedValue / 100M; 
            return true; 
        } 
    
        validationErrorMessage = "Skal være et tal"; 
        result = default; 
        return false; 
    }

    /// <summary>
    /// Used only by OnAfterRenderAsync.
    /// </summary>
    [Inject] private IJSRuntime JSRunTime { get; set; }
}
