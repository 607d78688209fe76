/*
 * Wraps the framework InputDate in a labelled column with a validation message, rendering a
 * datetime-local input bound through Value, ValueChanged and ValueExpression. OnParametersSet
 * reads a RequiredAttribute from the bound model member, and BuildRenderTree then uses that flag
 * for the label class and for aria-required. Edits flow from InputDate through Changed to the
 * parent's ValueChanged, and the parent's new Value comes back in as a parameter.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

public class SytenexInputDateTime<TValue> : ComponentBase
{
    /// <summary>
    /// Per-instance id that links the label's for attribute to the input. A GUID in N format is 32
    /// hex characters, so the underscore prefix means the id never starts with a digit.
    /// </summary>
    private string _id = "_" + Guid.NewGuid().ToString("N");

    [Parameter, EditorRequired]
    public string Label { get; set; }

    [Parameter]
    public TValue Value { get; set; }

    [Parameter]
    public Expression<Func<TValue>> ValueExpression { get; set; }

    [Parameter]
    public EventCallback<TValue>? ValueChanged { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

    /// <summary>
    /// Forwards the edited value to the parent; when no ValueChanged callback was supplied, the
    /// returned task is already complete.
    /// </summary>
    private async Task Changed(TValue arg) => await (ValueChanged?.InvokeAsync(arg) ?? Task.CompletedTask);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");

        // Unmatched attributes are splatted onto the outer div after class, and the later
        // attribute wins, so a caller-supplied class replaces the layout class.
        builder.AddMultipleAttributes(2, ExtraAttributes);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(5, "for", _id);

            builder.AddContent(6, Label);

            builder.CloseElement();
        }

        // Sequence numbers are fixed literals so the renderer can diff this tree between renders;
        // each must stay unique and must not depend on which branch ran.
        builder.OpenComponent<InputDate<TValue>>(7);
        builder.AddComponentParameter(8, "id", _id);
        builder.AddComponentParameter(9, "Value", Value);
        builder.AddComponentParameter(10, "class", "form-control");
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<TValue>(this, Changed));
        builder.AddComponentParameter(12, "Type", InputDateType.DateTimeLocal);
        builder.AddComponentParameter(13, "DisplayName", Label);
        builder.AddComponentParameter(14, "ValueExpression", ValueExpression);
        // InputDate fills {0} with DisplayName, which is Label here, when the typed text cannot be
        // parsed as a date.
        builder.AddComponentParameter(15, "ParsingErrorMessage", "{0} skal være en dato");
        builder.AddComponentParameter(16, "aria-required", _isRequired ? "true" : "false");
        builder.CloseComponent();

        builder.AddMarkupContent(17, "\r\n    ");
        // InputDate and ValidationMessage both need a cascading EditContext, so this component
        // must sit inside an EditForm.
        builder.OpenComponent<ValidationMessage<TValue>>(18);
        builder.AddComponentParameter(19, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (ValueExpression != null)
        {
            // Only a plain member access such as () => model.Start yields a MemberExpression; any
            // other expression leaves _isRequired at its previous value.
            if (ValueExpression.Body is MemberExpression body)
            {
                // This extracts the [Required] attribute from the model property.
                _isRequired = body.Member.GetCustomAttribute<RequiredAttribute>() != null;
            }
        }
    }
    /// <summary>
    /// Computed in OnParametersSet before the render that reads it.
    /// </summary>
    private bool _isRequired = false;
}
