using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

/// <summary>
/// An html component that stylized two items, header and body, as a marked card. Header is on top and body on the bottom
/// </summary>
public class TextCard: ComponentBase
{
    /// <summary>
    /// TextCards description
    /// </summary>
    [Parameter] public string Description { get; set; } = default!;
    /// <summary>
    /// TextCards title
    /// </summary>
    [Parameter] public string Title { get; set; } = default!;
    /// <summary>
    /// TextCards content
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; } = default!;
    /// <summary>
    /// Accepts any kind of HTML attributes
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> InputAttributes { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card h-100 p-4");
        // Added after the fixed class. In Blazor the later duplicate attribute wins, so a caller's
        // "class" replaces "card h-100 p-4" instead of adding to it.
        builder.AddMultipleAttributes(2, InputAttributes);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body d-flex flex-column");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "card-description");
        builder.AddContent(7, Description);
        builder.CloseElement();
        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "card-title");
        builder.AddContent(10, Title);
        builder.CloseElement();
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "card-text");
        builder.AddContent(13, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
