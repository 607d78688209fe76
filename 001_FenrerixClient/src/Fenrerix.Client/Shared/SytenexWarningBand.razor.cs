/*
 * Renders a Bootstrap warning alert with a triangle icon before the child content. Its alert role
 * lets screen readers announce it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

public class SytenexWarningBand : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-warning shadow-sm d-flex align-items-center");
        builder.AddAttribute(2, "role", "alert");
        builder.AddMarkupContent(3, "<i class=\"fa-lg fa-regular fa-triangle-exclamation me-3\"></i>");
        // The child content sits in its own div, so content spanning several lines stays beside
        // the icon in the flex row.
        builder.OpenElement(4, "div");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
