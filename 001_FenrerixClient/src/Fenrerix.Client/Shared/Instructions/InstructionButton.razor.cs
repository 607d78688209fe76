/*
 * Renders an icon button that asks its parent to flip the instructions' visibility by raising
 * OnSetShowInstructions with the negation of ShowInstructions. It keeps no visibility state of its
 * own, so its look changes only when the parent passes a new ShowInstructions back. Id is emitted
 * as aria-controls to name the instruction region the button governs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.Shared.Instructions;

public class InstructionButton : ComponentBase
{
    [Parameter]
    public string Id { get; set; }

    [Parameter]
    public EventCallback<bool> OnSetShowInstructions { get; set; }

    [Parameter]
    public bool ShowInstructions { get; set; }

    [Parameter]
    public bool HideOnShow { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "btn px-2 focus-ring " + _className);
        __builder.AddAttribute(2, "aria-expanded", "false");
        __builder.AddAttribute(3, "aria-label", "Vis vejledning");
        __builder.AddAttribute(4, "data-bs-toggle", "tooltip");
        __builder.AddAttribute(5, "title", "Vis vejledning");
        __builder.AddAttribute(6, "aria-controls", Id);
        __builder.AddAttribute<MouseEventArgs>(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<Task>(ToggleShowInstructions)));
        __builder.AddAttribute(8, "b-vi9p3cwb1o");
        __builder.AddMarkupContent(9, "<i class=\"fa-regular fa-circle-info\" b-vi9p3cwb1o></i>");
        __builder.CloseElement();
    }
    /// <summary>
    /// Hidden instructions give "collapsed". Shown instructions give no extra class, or "d-none" to
    /// hide the button itself when HideOnShow is set.
    /// </summary>
    private string _className
    {
        get
        {
            if (!ShowInstructions)
                return "collapsed";
            if (!HideOnShow)
                return "";
            return "d-none";
        }
    }

    private async Task ToggleShowInstructions()
    {
        await OnSetShowInstructions.InvokeAsync(!ShowInstructions);
    }
}
