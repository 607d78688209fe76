/*
 * Renders a multi-line string as HTML, encoding it first and then turning each line ending into a
 * br tag; null or empty renders nothing.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared;

public class SytenexLineDelimitedText : ComponentBase
{
    [Parameter] public string Value { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrEmpty(Value))
        {
            // Because encoding runs before the replacement, only the inserted br tags become live
            // markup.
            builder.AddContent(0, new MarkupString(WebUtility.HtmlEncode(Value).ReplaceLineEndings("<br/>")));
        }
    }
}
