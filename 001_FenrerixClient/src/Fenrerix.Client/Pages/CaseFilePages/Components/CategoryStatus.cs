/*
 * Renders one table row per entry in CategoryStatusInfos, each with three cells that pass the
 * assessed loss, claimed expenses and remaining amount to a SytenexDecimal component. The render
 * tree is built by hand, and only tr elements are emitted, so the surrounding table comes from the
 * caller.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.CaseFilePages.Components;
[Layout(typeof(CaseFileLayout))]
public class CategoryStatus : ComponentBase
{
    [Parameter]
    public IList<CategoryStatusInfo> CategoryStatusInfos { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // An empty list renders nothing, and a null list throws here because foreach dereferences
        // it.
        foreach (var row in CategoryStatusInfos)
        {
            // Sequence numbers are tied to source position rather than to the iteration, so every
            // row reuses 0 to 11 and Blazor's diffing matches the rows by position.
            __builder.OpenElement(0, "tr");
            __builder.OpenElement(1, "td");
            __builder.OpenComponent<SytenexDecimal>(2);
            __builder.AddComponentParameter(3, "Decimal", row.AssessedLoss);
            
            __builder.CloseComponent();
            __builder.CloseElement();
            // Whitespace markup between cells.
            __builder.AddMarkupContent(4, "\r\n        ");
            __builder.OpenElement(5, "td");
            __builder.OpenComponent<SytenexDecimal>(6);
            __builder.AddComponentParameter(7, "Decimal", row.ClaimedExpenses);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n        ");
            __builder.OpenElement(9, "td");
            __builder.OpenComponent<SytenexDecimal>(10);
            __builder.AddComponentParameter(11, "Decimal", row.Remaining);
            __builder.CloseComponent();
            __builder.CloseElement();
            
            __builder.CloseElement();
        }
    }
}
