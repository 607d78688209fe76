using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

/// <summary>
/// Indeterminate progress bar shown while a list is loading. Built from spans, as callers place it inside a &lt;p&gt;.
/// </summary>
public class ProgressBar : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<span class=\"progress d-flex w-100\" role=\"progressbar\" aria-label=\"Henter...\"><span class=\"progress-bar progress-bar-striped progress-bar-animated w-100\"></span></span><span class=\"visually-hidden\">Henter...</span>");
    }
}
