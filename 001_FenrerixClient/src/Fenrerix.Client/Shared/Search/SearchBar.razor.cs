/*
 * Renders a search form with an optional label, a text input bound to SearchTerm, and a submit
 * button. On submit it reads the browser's current URL and page title through JS interop. It sets
 * the 'term' query parameter to the entered text, or removes it when the text is empty. It also
 * removes Pagination's 'side' parameter, so a new search carries no page number. It then replaces
 * the history entry with that URL and invokes UpdateSearch.
 */
using BlazorHistory;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Search;

public partial class SearchBar : ComponentBase
{
    public const string QueryParameter = "term";

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public string? SearchTerm { get; set; } = null;

    [Parameter, EditorRequired]
    public EventCallback UpdateSearch { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IBlazorHistoryService BlazorHistoryService { get; set; } = null!;

    [Inject]
    NavigationManager NavigationManager { get; set; } = null!;

    private async Task HandleSubmit()
    {
        var currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL");
        var title = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");

        // A null value removes the key from the query string, so an empty search term drops 'term'
        // entirely instead of leaving 'term='.
        string href = NavigationManager.GetUriWithQueryParameters(currentUrl, new Dictionary<string, object?>
        {
            { SearchBar.QueryParameter, string.IsNullOrEmpty(SearchTerm) ? null : SearchTerm },
            { Fenrerix.Client.Shared.Search.Pagination.QueryParameter, null }
        });

        await BlazorHistoryService.ReplaceState(string.Empty, title, href);
        
        await UpdateSearch.InvokeAsync(null);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A form is used so that pressing the enter key in the input box triggers the search.
        builder.OpenElement(0, "form");
        builder.AddMultipleAttributes(1, AdditionalAttributes!);
        builder.AddAttribute(2, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSubmit));
        if (Label is not null)
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "form-label");
            builder.AddContent(5, Label);
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "input-group");
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "class", "form-control px-2");
        builder.AddAttribute(10, "placeholder", Placeholder);
        builder.AddAttribute(11, "aria-label", Placeholder);
        // Two-way binding: the value is written from SearchTerm, and the change event writes the
        // input text back into SearchTerm. SetUpdatesAttributeName tells the renderer that the
        // browser changes 'value' itself.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(SearchTerm));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, __value => SearchTerm = __value, SearchTerm));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        ");
        // Icon-only submit button; its aria-label supplies the text for screen readers.
        builder.AddMarkupContent(15, "<button class=\"btn btn-primary\" type=\"submit\" aria-label=\"Start søgning\"><span class=\"fa fa-magnifying-glass\" aria-hidden=\"true\"></span></button>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
