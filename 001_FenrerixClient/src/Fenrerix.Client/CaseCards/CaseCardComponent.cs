/*
 * Base component for case-card views. Each time parameters are set, it registers itself with the
 * cascaded CaseCardLocator under its card's CaseCardId. After a render, it can call page
 * JavaScript to scroll to the card. A cascaded TemporalAsOf value marks the card as historic.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Blazored.Modal.Services;
using Microsoft.JSInterop;

namespace Fenrerix.Client.CaseCards;

public class CaseCardComponent<T> : ComponentBase
    where T : CaseCardModel
{
    [CascadingParameter]
    private CaseCardLocator? CaseCardLocator { get; set; }

    [Parameter]
    [EditorRequired]
    public T CaseCard { get; set; } = default!;

    [Parameter]
    public bool ScrollToElement { get; set; }

    [CascadingParameter]
    public CaseFileModel CaseFile { get; set; } = new();

    [Inject]
    public IJSRuntime? JSRuntime { get; set; }

    [Inject]
    public IModalService? ModalService { get; set; }

    [CascadingParameter(Name = "TemporalAsOf")]
    public long? TemporalAsOf { get; set; }

    /// <summary>
    /// This is true for any cascaded TemporalAsOf value, including zero.
    /// </summary>
    public bool IsHistoricCard => TemporalAsOf != null;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        CaseCardLocator?.AddPageCard(this);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (ScrollToElement)
        {
            // This runs after every render, not only the first, while ScrollToElement is set. The
            // target element's id must be an underscore followed by the Guid.
            await JSRuntime!.InvokeVoidAsync("BlazorScrollToId", "_" + CaseCard.CaseCardId.ToString());
        }

        await base.OnAfterRenderAsync(firstRender);
    }
}
