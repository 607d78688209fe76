/*
 * Renders a labelled text input for a nullable decimal with an optional unit suffix. It builds on
 * InputBase, so parsing, EditContext notification and validation state come from the framework.
 * Typing updates CurrentValueAsString through the onchange binder, which makes InputBase call
 * TryParseValueFromString and then either set the value or record the parse message.
 * OnParametersSetAsync derives the required flag from the bound member before rendering. After
 * each render, OnAfterRenderAsync hands the captured input element to the JavaScript function
 * setDecimalInputFilter.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared;

public class SytenexInputDecimal : InputBase<decimal?>
{
    private readonly string _id = "_" + Guid.NewGuid().ToString("N");
    private bool _isRequired = false;
    /// <summary>
    /// Filled by the element reference capture during render, so it holds the live element only
    /// from OnAfterRenderAsync onward.
    /// </summary>
    private ElementReference _inputElement;

    [Parameter, EditorRequired]
    public string Label { get; set; }

    [Parameter]
    public bool IsReadOnly { get; set; }

    [Parameter]
    public string Unit { get; set; }

    [Inject]
    private IJSRuntime JSRunTime { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // ValueExpression is inherited from InputBase; only a direct member access is inspected,
        // and any other expression keeps the flag at its last value.
        if (ValueExpression != null)
        {
            if (ValueExpression.Body is MemberExpression body)
            {
                // This extracts the [Required] attribute from the model property.
                _isRequired = body.Member.GetCustomAttribute<RequiredAttribute>() != null;
            }
        }

        await base.OnParametersSetAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");

        // InputBase's AdditionalAttributes go on the wrapper div, not on the input element.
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
        // A false bool makes Blazor omit the disabled attribute entirely.
        builder.AddAttribute(11, "disabled", IsReadOnly);
        builder.AddAttribute(12, "aria-required", _isRequired ? "true" : "false");
        builder.AddAttribute(13, "id", _id);
        // Example: Label "Vægt" with Unit "kg" gives "Indtast Vægt (kg)"; a null or whitespace
        // Unit gives "Indtast Vægt".
        builder.AddAttribute(14, "aria-label", $"Indtast {Label}" + (!string.IsNullOrWhiteSpace(Unit) ? $" ({Unit})" : ""));
        builder.AddAttribute(15, "value", BindConverter.FormatValue(CurrentValueAsString));
        // Setting CurrentValueAsString runs TryParseValueFromString. On success CurrentValue
        // changes and the EditContext is notified; on failure the message is stored as a
        // validation error for the field.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => CurrentValueAsString = __value, CurrentValueAsString));
        // Marks value as the attribute the onchange event updates, so the renderer's diff treats
        // the browser's current value as already applied.
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(17, __value => { _inputElement = __value; });
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Unit))
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "input-group-text");

            builder.AddContent(20, Unit);

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(21, "\r\n    ");
        builder.OpenComponent<ValidationMessage<decimal?>>(22);
        builder.AddComponentParameter(23, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs after every render, not just the first, and passes the element captured during that
    /// render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await JSRunTime.InvokeVoidAsync("setDecimalInputFilter", _inputElement);

        await base.OnAfterRenderAsync(firstRender);
    }

    protected override bool TryParseValueFromString(string? value, out decimal? result, out string? validationErrorMessage)
    {
        validationErrorMessage = null;

        // decimal.TryParse uses the current culture, so under a culture with a comma decimal
        // separator "12,5" yields 12.5, while null, empty or "abc" fail.
        if (decimal.TryParse(value, out decimal parsed))
        {
            result = parsed;
            return true;
        }

        result = null;

        // InputBase records this text as the field's validation message when parsing fails.
        validationErrorMessage = $"Skal være et tal";
        return false;
    }
}
