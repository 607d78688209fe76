/*
 * Renders a read-only checkbox with a label; it shows Value flipped when Negated is set, and the
 * input is disabled on every render, so it displays a state rather than taking clicks.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared;

public partial class SytenexDisplayCheckbox : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(ExtraAttributes));
        __builder.AddAttribute(2, "b-zvod6pf0ke");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "form-check");
        __builder.AddAttribute(5, "b-zvod6pf0ke");
        __builder.OpenElement(6, "input");
        __builder.AddAttribute(7, "class", "form-check-input");
        __builder.AddAttribute(8, "type", "checkbox");
        // checked is Value XOR Negated. Value true with Negated false ticks the box, while Value
        // true with Negated true leaves it empty.
        __builder.AddAttribute(9, "checked", !(Value == Negated));
        __builder.AddAttribute(10, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnChange));
        __builder.AddAttribute(11, "id", _id);
        // Adding disabled with no value writes it as a true boolean attribute, so the box is
        // disabled on every render.
        __builder.AddAttribute(12, "disabled");
        __builder.AddAttribute(13, "b-zvod6pf0ke");
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n        ");
        __builder.OpenElement(15, "label");
        __builder.AddAttribute(16, "class", "form-check-label");
        // for matches the input's _id, which ties the label to this instance's checkbox.
        __builder.AddAttribute(17, "for", _id);
        __builder.AddAttribute(18, "b-zvod6pf0ke");
        __builder.AddContent(19, Label);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
