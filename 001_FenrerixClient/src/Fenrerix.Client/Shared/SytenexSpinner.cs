/*
 * Renders a fixed loading spinner whose only text, Henter.., sits in an sr-only span for screen
 * readers.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared;

public class SytenexSpinner : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<div class=\"spinner-container\" b-x4djkr0dnr><div class=\"spinner-border\" role=\"status\" b-x4djkr0dnr><span class=\"sr-only\" b-x4djkr0dnr>Henter..</span></div></div>");
    }
}
