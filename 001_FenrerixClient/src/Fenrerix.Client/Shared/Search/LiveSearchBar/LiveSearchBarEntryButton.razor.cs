/*
 * Renders one suggestion as a button showing the entry's icon, its DisplayFragment and its type's
 * display name in parentheses; a click hands the entry back through OnClick, which LiveSearchBar
 * wires to ApplySearch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public class LiveSearchBarEntryButton : ComponentBase
{
    [Parameter]
    public SearchBarEntry Entry { get; set; } = null!;
    
    [Parameter]
    public bool Focused { get; set; }

    [Parameter]
    public EventCallback<SearchBarEntry> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // Focused adds the "focused" class, which is how LiveSearchBar shows its keyboard
        // highlight; the concatenation leaves a double space, which class lists ignore.
        builder.AddAttribute(2, "class", "live-result-link " + (Focused ? " focused" : ""));
        builder.AddAttribute(3, "aria-label", "Klik her for at søge efter " + Entry.Text);
        builder.AddAttribute(4, "tabindex", "0");
        // Clicks go through OnClickMethod because the callback needs the Entry, not the mouse
        // event.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickMethod));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "elements");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "icon-container");
        builder.OpenElement(10, "i");
        builder.AddAttribute(11, "class", Entry.IconClass + " me-2");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "text-container");
        // DisplayFragment is markup built by the provider, e.g. "Søg efter" plus the term in bold
        // from the free-text provider.
        builder.AddContent(14, Entry.DisplayFragment);
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "label-container");
        builder.OpenElement(17, "span");
        builder.AddContent(18, "(");
        builder.AddContent(19, Entry.Type.GetDisplayName());
        builder.AddContent(20, ")");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OnClickMethod()
    {
        await OnClick.InvokeAsync(Entry);
    }
}
