/*
 * Turns the current search URL into removable filter chips shown above the child content. Children
 * receive the panel as a cascading value and register ChipProviders. On each parameter set, the
 * query is split into key=value pairs, and the first provider accepting a key builds that pair's
 * chip. Clicking a chip removes its value from the query, replaces the browser history entry and
 * raises UpdateSearch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// Chip panel for displaying the chips on search results
/// </summary>
public class ChipsPanel : ComponentBase
{
    #region Parameters
    
    [Parameter, EditorRequired]
    public Uri CurrentUri { get; set; } = null!;

    [Parameter, EditorRequired]
    public EventCallback UpdateSearch { get; set; } = default!;

    #endregion
    
    #region Properties

    [Inject]
    IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    IBlazorHistoryService BlazorHistoryService { get; set; } = null!;

    [Inject]
    NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Rebuilt from CurrentUri on every parameter set; it may hold duplicates, which rendering
    /// collapses.
    /// </summary>
    private IList<Chip> Chips = new List<Chip>();

    /// <summary>
    /// Filled by RegisterProvider; order matters, because the first provider that accepts a key
    /// wins.
    /// </summary>
    private IList<ChipProvider> ChipProviders = new List<ChipProvider>();

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    #endregion

    #region Methods

    /// <summary>
    /// Registers a <see cref="ChipProvider"/> to make chips that can be rendered in the panel
    /// </summary>
    /// <param name="provider">Chip provider</param>
    public void RegisterProvider(ChipProvider provider)
    {
        ChipProviders.Add(provider);
    }

    private async Task RemoveChip(Chip chip)
    {
        // ParseQueryString returns decoded values, so chip.Value, which is taken raw from the
        // query, is decoded before comparing. For example, term=a%20b gives chip.Value a%20b and
        // removes the entry "a b", while other term values are kept.
        var queryParameters = HttpUtility.ParseQueryString(CurrentUri.Query).GetValues(chip.QueryParameter) ?? [];
        var decodedValue = HttpUtility.UrlDecode(chip.Value);

        var updatedParams = queryParameters.Where(x => x != decodedValue).ToArray();
        
        var pageTitle = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
        // Writes back the remaining values for the chip's key and passes null for side, which
        // removes that parameter from the URL.
        var url = NavigationManager.GetUriWithQueryParameters(
            CurrentUri.AbsoluteUri,
            new Dictionary<string, object?>
            {
                [chip.QueryParameter] = updatedParams,
                ["side"] = null
            });
        // ReplaceState swaps the current history entry instead of adding one; UpdateSearch then
        // lets the owner rerun the search on the new URL.
        await BlazorHistoryService.ReplaceState("", pageTitle, url);
        await UpdateSearch.InvokeAsync();
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-100 border-top");

        if (Chips.Any())
        {
            // Chips with the same value and key render once; for example, a URL repeating term=x
            // shows a single chip.
            foreach (var chip in Chips.DistinctBy(x => (x.Value, x.QueryParameter)))
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "search-chip");

                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "btn btn-primary");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveChip(chip)));
                builder.AddAttribute(7, "aria-label", $"Fjern søgekriteriet for {chip.Prefix}: {chip.Text}");

                builder.OpenElement(8, "i");
                builder.AddAttribute(9, "class", chip.IconClass);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\n");

                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "auto-ellipse");
                builder.AddContent(13, chip.Text);
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n<i class=\"fa-light fa-xmark\"></i>");

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        builder.OpenComponent<CascadingValue<ChipsPanel>>(15);
        builder.AddComponentParameter(16, "Value", this);
        builder.AddComponentParameter(17, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        
        Chips.Clear();
        
        // Providers register when ChildContent renders, so if none have registered yet, this pass
        // produces no chips.
        if (CurrentUri is not null && ChipProviders.Any())
        {
            var searchParameters = CurrentUri.Query.TrimStart('?').Split('&');
            foreach (var searchParam in searchParameters)
            {
                // A pair with no '=' or with more than one splits into other than two parts and is
                // skipped.
                var searchParamValues = searchParam.Split('=');
                if (searchParamValues.Length == 2)
                {
                    var key = searchParamValues[0];
                    var value = searchParamValues[1];
                    if (ChipProviders.Any(x => x.CanHandleQueryParameter(key)))
                    {
                        // Values reach the provider still URL-encoded, and a null result adds no
                        // chip.
                        var chip = await ChipProviders.First(x => x.CanHandleQueryParameter(key)).GetChipInfo(value);

                        if (chip is not null)
                        {
                            Chips.Add(chip);
                        }
                    }
                }
            }
        }
    }

    #endregion
}
