/*
 * Base for components that turn one query parameter into a Chip; on initialization each registers
 * itself with a cascaded ChipsPanel when one is present.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared.Search.Chips;

public abstract class ChipProvider : ComponentBase
{
    public abstract bool CanHandleQueryParameter(string queryParam);
    
    public abstract Task<Chip> GetChipInfo(string queryValue);

    [CascadingParameter]
    public ChipsPanel? ChipsPanel { get; set; }

    protected override void OnInitialized()
    {
        ChipsPanel?.RegisterProvider(this);
        base.OnInitialized();
    }
}
