/*
 * Renders a centered page navigation list for search results when there is more than one page.
 * Each time parameters are set, the component reads the browser's current URL through JS interop
 * and rebuilds Links. Links holds a previous link, a window of numbered pages around the current
 * one, and a next link. Each link's href is the stored URL with the 'side' query parameter set to
 * that link's page. Clicking a link replaces the history entry with that href and then invokes
 * UpdateSearch.
 */
using BlazorHistory;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.Search;

public partial class Pagination : ComponentBase
{
    /// <summary>
    /// Query key for the page number; SearchBar clears it when a new search is submitted.
    /// </summary>
    public const string QueryParameter = "side";

    [Parameter]
    public PaginationModel PaginationModel { get; set; } = null!;

    [Parameter]
    public int Spread { get; set; }

    [Parameter, EditorRequired]
    public EventCallback UpdateSearch { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IBlazorHistoryService BlazorHistoryService { get; set; } = null!;

    [Inject]
    NavigationManager NavigationManager { get; set; } = null!;

    List<PageLink>? Links { get; set; }
    private bool Show => PaginationModel.TotalPages > 1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Show)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "aria-label", "Sidenavigation");
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "pagination justify-content-center");
            // Links stays null until OnParametersSetAsync finishes its JS call, and a render
            // during that await draws an empty list.
            if (Links is not null)
            {
                foreach (PageLink link in Links)
                {
                    // Disabled entries, such as the previous link when HasPrevious is false,
                    // become a span with no href or click handler.
                    if (link.Enabled)
                    {
                        builder.OpenElement(4, "li");
                        builder.AddAttribute(5, "class", "page-item " + (link.Active ? "active" : null));
                        builder.OpenElement(6, "a");
                        builder.AddAttribute(7, "class", "page-link");
                        builder.AddAttribute(8, "href", GetHref(link.Page));
                        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, () => HandleLinkPress(link.Page)));
                        // Stops the browser from following the href, so a click is handled only by
                        // HandleLinkPress.
                        builder.AddEventPreventDefaultAttribute(10, "onclick", true);
                        builder.AddContent(11, link.Text);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(12, "li");
                        builder.AddAttribute(13, "class", "page-item disabled");
                        builder.OpenElement(14, "span");
                        builder.AddAttribute(15, "class", "page-link");
                        builder.AddAttribute(16, "aria-disabled", "true");
                        builder.AddContent(17, link.Text);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Browser URL captured in OnParametersSetAsync; while it is null, GetHref returns an empty
    /// string.
    /// </summary>
    string? _currentUrl;

    protected async Task HandleLinkPress(int page)
    {
        var title = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");

        string href = GetHref(page);

        // The URL is replaced before UpdateSearch is invoked, so the new 'side' value is already
        // in the address when the callback runs.
        await BlazorHistoryService.ReplaceState(string.Empty, title, href);

        await UpdateSearch.InvokeAsync(null);
    }

    private string GetHref(int page)
    {
        if (_currentUrl is not null)
        {
            // Keeps the current URL's other query parameters and only sets or replaces 'side'.
            return NavigationManager.GetUriWithQueryParameters(_currentUrl, new Dictionary<string, object?>
            {
                { QueryParameter, page }
            });
        }
        else
        {
            return "";
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        var currentURL = await JSRuntime.InvokeAsync<string>("getCurrentURL");
        _currentUrl = currentURL;

        CreatePaginationLinks();
    }

    private void CreatePaginationLinks()
    {
        Links = new();

        Links.Add(new PageLink(PaginationModel.CurrentPage - 1, PaginationModel.HasPrevious, "Forrige"));

        int currentPage = PaginationModel.CurrentPage;
        int totalPages = PaginationModel.TotalPages;

        // Centers a window of 2*Spread+1 pages on the current page and shifts it inward at either
        // edge. With CurrentPage 9, Spread 2 and TotalPages 10, start 7 and end 11 become pages 6
        // to 10. With CurrentPage 1, Spread 2 and TotalPages 3, start -1 and end 3 become start 1
        // and end 5, and end is then clamped to 3.
        int start = currentPage - Spread;
        int end = currentPage + Spread;

        if (end > totalPages)
        {
            start -= end - totalPages;
            end = totalPages;
        }

        if (start <= 0)
        {
            end += (start - 1) * -1;
            start = 1;
        }

        // Final clamp for when the window is wider than the total page count.
        end = end > totalPages ? totalPages : end;

        for (int i = start; i <= end; i++)
        {
            Links.Add(new PageLink(i, true, $"{i}") { Active = PaginationModel.CurrentPage == i });
        }

        Links.Add(new PageLink(PaginationModel.CurrentPage + 1, PaginationModel.HasNext, "Næste"));
    }
}
