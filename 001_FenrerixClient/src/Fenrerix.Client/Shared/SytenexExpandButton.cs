/*
 * Renders a Bootstrap collapse toggle for the element whose id is ControlTarget, with a plus or
 * minus square icon and optional bold text. Bootstrap's own script shows and hides the target
 * through data-bs-toggle. The click handler flips IsExpanded, so the icon and aria-expanded follow
 * on the next render.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared;

public class SytenexExpandButton : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "btn ps-1 py-0");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "aria-label", "Fold ud");
        __builder.AddAttribute(4, "data-bs-toggle", "collapse");
        // ControlTarget must be a bare id: "details" becomes the selector "#details", while
        // aria-controls takes it unchanged.
        __builder.AddAttribute(5, "data-bs-target", "#" + ControlTarget);
        __builder.AddAttribute(6, "aria-expanded", IsExpanded ? "true" : "false");
        __builder.AddAttribute(7, "aria-controls", ControlTarget);
        __builder.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ButtonClicked));
        // Spread after the fixed attributes, so a caller attribute of the same name, such as class
        // or type, takes the place of the value set above.
        __builder.AddMultipleAttributes(9, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(ExtraAttributes));
        __builder.AddAttribute(10, "b-2efrghgmu2");
        __builder.OpenElement(11, "i");
        __builder.AddAttribute(12, "class", "fa-regular " + Icon);
        __builder.AddAttribute(13, "b-2efrghgmu2");
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n    ");
        __builder.OpenElement(15, "span");
        __builder.AddAttribute(16, "class", "small button-text " + Bold);
        __builder.AddAttribute(17, "b-2efrghgmu2");
        __builder.AddContent(18, Text);
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter]
    public string ControlTarget { get; set; }

    [Parameter]
    public string Text { get; set; }

    [Parameter]
    public bool IsExpanded { get; set; }

    [Parameter]
    public bool TextIsBold { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> ExtraAttributes { get; set; }

    /// <summary>
    /// Expanded gives fa-square-minus and collapsed gives fa-square-plus; the result is appended to
    /// the fa-regular class.
    /// </summary>
    public string Icon => IsExpanded ? "fa-square-minus" : "fa-square-plus";

    private string Bold => TextIsBold ? "fw-bold" : "";

    /// <summary>
    /// Changes only local state; showing and hiding the target is left to Bootstrap's handling of
    /// the same click.
    /// </summary>
    public void ButtonClicked()
    {
        IsExpanded = !IsExpanded;
    }
}
