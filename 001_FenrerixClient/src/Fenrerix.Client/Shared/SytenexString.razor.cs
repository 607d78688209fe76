using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

/// <summary>
/// Shows <see cref="Value"/>, or <see cref="NullText"/> when the value is null or blank.
/// </summary>
public class SytenexString : ComponentBase
{
    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public string? NullText { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, string.IsNullOrWhiteSpace(Value) ? NullText : Value);
    }
}
