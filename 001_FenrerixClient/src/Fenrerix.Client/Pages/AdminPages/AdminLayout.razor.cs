/*
 * Admin layout nested inside MainLayout. It renders a full-height flex row with the AdminMenu
 * component on the left and the routed page's Body in a padded container beside it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.Pages.AdminPages;
[Layout(typeof(MainLayout))]
public class AdminLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-row h-100");

        builder.OpenComponent<AdminMenu>(2);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container my-4");
        builder.AddContent(5, Body);
        builder.CloseElement();

        builder.CloseElement();
    }
}
