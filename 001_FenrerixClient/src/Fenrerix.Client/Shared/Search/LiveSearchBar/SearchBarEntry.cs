/*
 * Holds one live search bar entry as settable properties: text, value, icon class, query
 * parameter, entry type and a float ranking.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public class SearchBarEntry
{
    public string Text { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// A Blazor RenderFragment delegate, so an entry can carry renderable markup besides its plain
    /// Text.
    /// </summary>
    public RenderFragment DisplayFragment { get; set; }
    public string IconClass { get; set; }
    public string QueryParameter { get; set; }
    public SearchBarEntryType Type { get; set; }
    public float Ranking { get; set; }
}
