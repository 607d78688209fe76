/*
 * Wraps the framework InputNumber for a nullable int in a labelled column with its validation
 * message, passing Value and ValueExpression through together with a forwarding ValueChanged.
 * OnParametersSet reads a RequiredAttribute from the bound member, and BuildRenderTree uses the
 * flag for the label class and aria-required. Edits go from InputNumber through Changed to the
 * parent's optional callback.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

public class SytenexInputInt : ComponentBase
{
    private readonly string _id = "_" + Guid.NewGuid().ToString("N");
    private bool _isRequired = false;

    [Parameter, EditorRequired]
    public string Label { get; set; }

    [Parameter]
    public int? Value { get; set; }

    [Parameter]
    public Expression<Func<int?>> ValueExpression { get; set; }

    [Parameter]
    public EventCallback<int?>? ValueChanged { get; set; }

    /// <summary>
    /// Null-safe forwarding: when no ValueChanged is given, the returned task is already complete.
    /// </summary>
    private async Task Changed(int? arg) => await (ValueChanged?.InvokeAsync(arg) ?? Task.CompletedTask);

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

    [Parameter]
    public bool IsReadOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");

        // Unmatched attributes are applied to the wrapper div after its class, so a caller's class
        // replaces the layout class.
        builder.AddMultipleAttributes(2, ExtraAttributes);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(5, "for", _id);

            builder.AddContent(6, Label);

            builder.CloseElement();
        }

        builder.OpenComponent<InputNumber<int?>>(7);
        // Passed through InputNumber's unmatched attributes to the input; a false value omits the
        // attribute.
        builder.AddComponentParameter(8, "disabled", IsReadOnly);
        builder.AddComponentParameter(9, "id", _id);
        builder.AddComponentParameter(10, "Value", Value);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<int?>(this, Changed));
        builder.AddComponentParameter(12, "class", "form-control");
        builder.AddComponentParameter(13, "ValueExpression", ValueExpression);
        builder.AddComponentParameter(14, "DisplayName", Label);
        builder.AddComponentParameter(15, "aria-required", _isRequired ? "true" : "false");
        // Label is lowercased without a null check, so it must be set. With Label "Antal" the
        // message reads "Angiv antal i hele tal".
        builder.AddComponentParameter(16, "ParsingErrorMessage", $"Angiv {Label.ToLower()} i hele tal");
        builder.CloseComponent();

        builder.AddMarkupContent(17, "\r\n    ");
        // Shows both InputNumber's parse errors and model validation errors for the same
        // expression, and requires a cascading EditContext.
        builder.OpenComponent<ValidationMessage<int?>>(18);
        builder.AddComponentParameter(19, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (ValueExpression != null)
        {
            // Only a plain member access such as () => model.Count is inspected; any other
            // expression keeps the flag unchanged.
            if (ValueExpression.Body is MemberExpression body)
            {
                // This extracts the [Required] attribute from the model property.
                _isRequired = body.Member.GetCustomAttribute<RequiredAttribute>() != null;
            }
        }
    }
}
