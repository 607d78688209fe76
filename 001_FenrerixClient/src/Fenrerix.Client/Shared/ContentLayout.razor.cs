/*
 * A layout that nests inside MainLayout and places the page body in a margined Bootstrap
 * container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

/// <summary>
/// The Layout attribute makes this a nested layout: a page using it is wrapped here first and then
/// rendered as MainLayout's Body.
/// </summary>
[Layout(typeof(MainLayout))]
public class ContentLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container my-4");
        builder.AddContent(2, Body);
        builder.CloseElement();
    }
}
