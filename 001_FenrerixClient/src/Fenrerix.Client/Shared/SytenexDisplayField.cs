/*
 * Shows a label above a bold value that comes in as child content, and renders nothing at all
 * while Hidden is true.
 */
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared;

public partial class SytenexDisplayField : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Hidden skips the whole subtree, including the outer div that carries ExtraAttributes.
        if (!Hidden)
        {
            __builder.OpenElement(0, "div");
            // The outer div sets no class of its own, so any class in the caller's extra
            // attributes is the div's only class.
            __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(ExtraAttributes));
            __builder.AddAttribute(2, "b-uxvuqd418b");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "d-flex flex-column");
            __builder.AddAttribute(5, "b-uxvuqd418b");
            __builder.OpenElement(6, "label");
            __builder.AddAttribute(7, "b-uxvuqd418b");
            __builder.AddContent(8, Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n            ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "fw-bold break-word");
            __builder.AddAttribute(12, "b-uxvuqd418b");
            // ChildContent may be any markup; when it is null the span renders empty.
            __builder.AddContent(13, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
