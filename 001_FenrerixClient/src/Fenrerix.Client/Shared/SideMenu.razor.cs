/*
 * Renders a sidebar div holding a ul around the caller's ChildContent, and redraws itself on every
 * navigation. OnInitializedAsync subscribes to NavigationManager.LocationChanged, the handler
 * calls StateHasChanged, and Dispose removes the handler again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Fenrerix.Client.Shared;

public class SideMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// SideMenu content
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; } = default!;

    [Inject] public NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sidebar h-100");
        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "nav position-sticky");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override Task OnInitializedAsync()
    {
        // This subscription pairs with the removal in Dispose. Without that removal the navigation
        // manager would keep calling StateHasChanged on a disposed component.
        NavigationManager.LocationChanged += NavigationManagerOnLocationChanged;

        return base.OnInitializedAsync();
    }

    private void NavigationManagerOnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        NavigationManager.LocationChanged -= NavigationManagerOnLocationChanged;
    }
}
