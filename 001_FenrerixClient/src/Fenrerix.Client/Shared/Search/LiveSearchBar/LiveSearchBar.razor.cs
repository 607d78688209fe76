/*
 * Renders a search input with a dropdown of suggestions gathered from child SearchBarEntryProvider
 * components, which get this bar through a cascading value and register themselves. Typing reruns
 * every provider and de-duplicates their entries; arrow keys move a wrap-around highlight, and
 * Enter or a click applies an entry. Applying adds the entry's value to its query parameter in
 * CurrentUri, drops "side", replaces the history entry and invokes UpdateSearch. Focus lives in
 * static state that JavaScript can change through the JSInvokable SetFocusStatusStatic.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public class LiveSearchBar : ComponentBase
{
    /// <summary>
    /// Static so the static JSInvokable method can reach an instance; OnInitializedAsync overwrites
    /// it, so it points at the most recently initialized bar.
    /// </summary>
    private static Func<bool, Task>? _setFocusStatusFunc;

    /// <summary>
    /// This is the query parameter used for free text searches.
    /// </summary>
    public const string QueryParameter = "term";

    /// <summary>
    /// Shared by every LiveSearchBar instance; the dropdown renders only while it is true.
    /// </summary>
    private static bool _hasFocus;

    private List<SearchBarEntry> _entries = [];
    private IList<SearchBarEntryProvider> _providers = new List<SearchBarEntryProvider>();

    /// <summary>
    /// Index into _entries of the highlighted suggestion, or -1 for none; reset on input, on losing
    /// focus and after applying a search.
    /// </summary>
    private int _selectedButtonIndex = -1;

    #region UI Properties

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IBlazorHistoryService BlazorHistoryService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    #endregion

    /// <summary>
    /// This is the search term currently entered in the search bar
    /// </summary>
    private string? SearchTerm { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "Søg efter sagsnummer, skadelidte, skadested, sagsbehandler eller taksator";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column px-2 w-100 position-relative");
        builder.AddAttribute(2, "id", "outerDivId");

        builder.OpenElement(3, "form");
        builder.AddAttribute(4, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSubmit));
        builder.AddAttribute(5, "autocomplete", "off");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "input-group");

        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "class", "form-control");
        builder.AddAttribute(10, "placeholder", Placeholder);
        builder.AddAttribute(11, "aria-label", Placeholder);
        builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(14, "id", "search-input");
        builder.AddAttribute(15, "value", BindConverter.FormatValue(SearchTerm));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => SearchTerm = value, SearchTerm));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(17, "<button class=\"btn btn-primary\" type=\"submit\" aria-label=\"Start søgning\"><span class=\"fa fa-magnifying-glass\" aria-hidden=\"true\"></span></button>");

        builder.CloseElement();
        builder.CloseElement();

        // Suggestions show only when there are entries and the bar has focus; the button whose
        // position equals _selectedButtonIndex is drawn as focused.
        if (!_entries.IsNullOrEmpty() && _hasFocus)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "live-result");
            foreach (var entry in _entries)
            {
                builder.OpenComponent<LiveSearchBarEntryButton>(20);
                builder.AddComponentParameter(21, "Entry", entry);
                builder.AddComponentParameter(22, "Focused", _selectedButtonIndex == _entries.IndexOf(entry));
                builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<SearchBarEntry>(this, ApplySearch));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // Cascades this instance to ChildContent so SearchBarEntryProvider children can call
        // RegisterProvider while they initialize.
        builder.OpenComponent<CascadingValue<LiveSearchBar>>(24);
        builder.AddComponentParameter(25, "Value", this);
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(27, ChildContent)));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // With several bars on a page, the last one initialized receives the JavaScript focus
        // calls.
        _setFocusStatusFunc = SetFocusStatus;
        await base.OnInitializedAsync();
    }

    [Parameter]
    [EditorRequired]
    public Uri CurrentUri { get; set; } = null!;

    /// <summary>
    /// In order to avoid losing the results due to the page not re-rendering due to lost state after a search
    /// we send an update request to the page. This sets the bookmark and re-searches the content.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public EventCallback UpdateSearch { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    /// <summary>
    /// Registers a provider for the search bar using the invoker pattern. 
    /// </summary>
    public void RegisterProvider(SearchBarEntryProvider provider)
    {
        _providers.Add(provider);
    }

    private async Task HandleInput(ChangeEventArgs e)
    {
        if (e.Value is not null)
        {
            SearchTerm = e.Value.ToString();
        }
        else
        {
            SearchTerm = null;
        }

        // New input clears the highlight before suggestions are rebuilt, so an old index can't
        // point into the new list.
        _selectedButtonIndex = -1;
        await GetSuggestions();
    }

    private async Task HandleKeyDown(KeyboardEventArgs keyboardEventArgs)
    {
        if (keyboardEventArgs.Key == "ArrowDown")
        {
            if (_entries.Count > 0)
            {
                // Wraps around: with 3 entries ArrowDown goes from -1 to 0, 0 to 1, and 2 back to
                // 0.
                _selectedButtonIndex = (_selectedButtonIndex + 1) % _entries.Count;
                await SetFocusStatus(true);
            }
        }
        else if (keyboardEventArgs.Key == "ArrowUp")
        {
            if (_entries.Count > 0)
            {
                // Adding Count keeps the operand non-negative: with 3 entries ArrowUp from 0 gives
                // 2, and from -1 gives (-1-1+3)%3 = 1.
                _selectedButtonIndex = (_selectedButtonIndex - 1 + _entries.Count) % _entries.Count;
                await SetFocusStatus(true);
            }
        }
    }

    protected async Task GetSuggestions()
    {
        // Providers run one after another in registration order, each awaited; a null SearchTerm
        // leaves the list empty.
        _entries.Clear();
        if (_providers.Any())
        {
            foreach (var provider in _providers)
            {
                if (SearchTerm is not null)
                {
                    _entries.AddRange(await provider.GetSearchBarEntries(SearchTerm));
                }
            }
        }
        
        // Keeps the first entry for each Value and QueryParameter pair, so earlier-registered
        // providers win; the list stays in provider order and is not sorted by Ranking.
        _entries = _entries.DistinctBy(x => new {x.Value, x.QueryParameter}).ToList();
    }

    private async Task ApplySearch(SearchBarEntry entry)
    {
        // The current title is passed to ReplaceState below so the replaced history entry keeps
        // it.
        var currentTitle = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
        
        // Existing values of the parameter are kept and the new one appended; a value already
        // present causes no URI change and no UpdateSearch.
        var queryArray = HttpUtility.ParseQueryString(CurrentUri.Query).GetValues(entry.QueryParameter) ?? [];
        if (!queryArray.Contains(entry.Value))
        {
            queryArray = queryArray.Append(entry.Value).ToArray();
            // The array is written as a repeated parameter, and the null for "side" removes that
            // parameter from the URI.
            var newUri = NavigationManager.GetUriWithQueryParameters(CurrentUri.AbsoluteUri,
                new Dictionary<string, object?>
                {
                    [entry.QueryParameter] = queryArray,
                    ["side"] = null
                });
            // ReplaceState swaps the current history entry instead of adding one; UpdateSearch
            // then lets the page re-run its search.
            await BlazorHistoryService.ReplaceState("", currentTitle, newUri);
            await UpdateSearch.InvokeAsync();
        }

        SearchTerm = null;
        _entries.Clear();
        _selectedButtonIndex = -1;
    }

    private async Task HandleSubmit()
    {
        // Do the selection selected element when pressing enter
        if (_selectedButtonIndex != -1)
        {
            // ApplySearch sets SearchTerm to null, so the free-text branch below is skipped once a
            // highlighted entry is applied.
            await ApplySearch(_entries[_selectedButtonIndex]);
        }
        
        // Do a free text search when nothing has been selected
        if (!SearchTerm.IsNullOrWhiteSpace())
        {
            // SingleOrDefault throws InvalidOperationException if more than one free-text provider
            // is registered; its first entry, a "term" entry for the typed text, is applied.
            var freeTextProvider = _providers.OfType<FreeTextSearchBarEntryProvider>().SingleOrDefault();
            var entriesResults = await freeTextProvider?.GetSearchBarEntries(SearchTerm)!;
            if (entriesResults.Any())
            {
                await ApplySearch(entriesResults.FirstOrDefault()!);
            }
        }
    }

    private async Task SetFocusStatus(bool hasFocus)
    {
        // Losing focus also drops the highlight; StateHasChanged is needed because calls arriving
        // from JavaScript through SetFocusStatusStatic don't trigger a render themselves.
        _hasFocus = hasFocus;
        if (!hasFocus)
        {
            _selectedButtonIndex = -1;
        }

        StateHasChanged();
    }
    
    [JSInvokable("SetFocusStatus")]
    public static async Task SetFocusStatusStatic(bool hasFocus)
    {
        await _setFocusStatusFunc!(hasFocus);
    }
    
    private IJSObjectReference? _module;
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The module is imported only on first render, its addEventListeners is invoked then,
            // and _module keeps the reference.
            _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./Shared/Search/LiveSearchBar/LiveSearchBar.razor.js");
            await _module.InvokeVoidAsync("addEventListeners");
        }
        
        await base.OnAfterRenderAsync(firstRender);
    }
}
