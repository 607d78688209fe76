/*
 * Renders a non-editable field in form styling: an optional label and a bold span styled like a
 * form control that holds the child content. Nothing renders while Hidden is true.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared;

public partial class SytenexEditFormDisplayField : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (!Hidden)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column");
            // Spread after the fixed class, so a class among the caller's extra attributes
            // replaces "d-flex flex-column" rather than adding to it.
            __builder.AddMultipleAttributes(2, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(ExtraAttributes));
            __builder.AddAttribute(3, "b-n842jr6v0j");
            // A null or empty Label omits the label element, leaving only the value span.
            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(4, "label");
                __builder.AddAttribute(5, "class", "form-label");
                __builder.AddAttribute(6, "for", _id);
                __builder.AddAttribute(7, "b-n842jr6v0j");
                __builder.AddContent(8, Label);
                __builder.CloseElement();
            }
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "form-control fw-bold display-only");
            __builder.AddAttribute(11, "b-n842jr6v0j");
            __builder.AddContent(12, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
