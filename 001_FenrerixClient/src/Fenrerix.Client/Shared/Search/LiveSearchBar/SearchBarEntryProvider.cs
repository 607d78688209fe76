/*
 * Base for suggestion sources: each registers itself with the LiveSearchBar cascaded to it during
 * initialization, and returns entries for a search term when asked.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public abstract class SearchBarEntryProvider : ComponentBase
{
    public abstract Task<IList<SearchBarEntry>> GetSearchBarEntries(string searchTerm);

    [CascadingParameter]
    public Search.LiveSearchBar.LiveSearchBar? LiveSearchBar { get; set; }

    protected override void OnInitialized()
    {
        LiveSearchBar?.RegisterProvider(this);
        base.OnInitialized();
    }
}
