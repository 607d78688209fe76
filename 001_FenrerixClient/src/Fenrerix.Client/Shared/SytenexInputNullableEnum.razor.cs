/*
 * Renders a labelled dropdown bound to a nullable enum by wrapping InputSelect, with a placeholder
 * option that stays selected until a member is chosen. Members come from
 * EnumHelper.GetEnumDescriptors and pass through DisplayIf and DisableIf. Each option also carries
 * an explicit selected flag compared against Value. OnParametersSet decides the required marker
 * from RequiredAttribute, RequiredEnumAttribute or the IsRequired parameter, and BuildRenderTree
 * applies it to the label class and aria-required. Chosen values go straight to the parent's
 * ValueChanged.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;

namespace Fenrerix.Client.Shared;

public class SytenexInputNullableEnum<TValue> : ComponentBase where TValue : struct, Enum
{
    private string _id = "_" + Guid.NewGuid().ToString("N");
    private bool _isRequired = false;

    [Parameter, EditorRequired]
    public string Label { get; set; }

    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public Expression<Func<TValue?>> ValueExpression { get; set; }

    [Parameter]
    public EventCallback<TValue?> ValueChanged { get; set; }

    /// <summary>
    /// Receives members converted to TValue?, so here it is never called with null; the placeholder
    /// is not filtered by it.
    /// </summary>
    [Parameter]
    public Func<TValue?, bool> DisplayIf { get; set; } = value => true;

    [Parameter]
    public Func<TValue?, bool> DisableIf { get; set; } = value => false;

    [Parameter]
    public string Placeholder { get; set; } = "Vælg";

    /// <summary>
    /// Marks the field required even when the model member has neither attribute; OnParametersSet
    /// decides when it applies.
    /// </summary>
    [Parameter]
    public bool IsRequired { get; set; } = false;

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");

        builder.AddMultipleAttributes(2, ExtraAttributes);

        // Only a null Label skips the label; an empty string still renders an empty label element.
        if (Label != null)
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(5, "for", _id);

            builder.AddContent(6, Label);

            builder.CloseElement();
        }

        // Using InputSelect over TValue? lets null be the bound value, which is the state the
        // placeholder stands for.
        builder.OpenComponent<InputSelect<TValue?>>(7);
        builder.AddComponentParameter(8, "id", _id);
        builder.AddComponentParameter(9, "class", "form-select");
        builder.AddComponentParameter(10, "Value", Value);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<TValue?>(this, ValueChanged));
        builder.AddComponentParameter(12, "ValueExpression", ValueExpression);
        builder.AddComponentParameter(13, "aria-required", _isRequired ? "true" : "false");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // The placeholder has no value attribute and is rendered first whatever Value is;
            // hidden and disabled keep it out of the choices.
            childBuilder.OpenElement(15, "option");
            childBuilder.AddAttribute(16, "selected");
            childBuilder.AddAttribute(17, "disabled");
            childBuilder.AddAttribute(18, "hidden");
            childBuilder.AddContent(19, Placeholder);
            childBuilder.CloseElement();

            foreach (var option in EnumHelper.GetEnumDescriptors<TValue>().Where(x => DisplayIf(x.Value)))
            {
                childBuilder.OpenElement(20, "option");
                childBuilder.AddAttribute(21, "value", (object)option.Value);
                // When Value is null, no member carries selected and the placeholder stays the
                // selected option. When Value matches, for example Value 2 against the member 2,
                // that option is marked.
                childBuilder.AddAttribute(22, "selected", Value is not null && Value.Value.Equals(option.Value));
                // A true DisableIf result keeps the member visible but unpickable; a false result
                // omits the attribute.
                childBuilder.AddAttribute(23, "disabled", DisableIf(option.Value));
                childBuilder.AddContent(24, option.DisplayName);
                childBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(25, "\r\n    ");
        builder.OpenComponent<ValidationMessage<TValue?>>(26);
        builder.AddComponentParameter(27, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (ValueExpression != null)
        {
            // IsRequired is only consulted inside this branch, so with a null ValueExpression or a
            // non-member expression it has no effect and the flag keeps its last value.
            if (ValueExpression.Body is MemberExpression body)
            {
                // This extracts the [Required] attribute from the model property.
                _isRequired = body.Member.GetCustomAttribute<RequiredAttribute>() != null ||
                              body.Member.GetCustomAttribute<RequiredEnumAttribute>() != null ||
                              IsRequired;
            }
        }
    }
}
