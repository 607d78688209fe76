/*
 * Turns any term that isn't blank into a single entry for the "term" parameter,
 * LiveSearchBar.QueryParameter, which LiveSearchBar also applies on Enter when nothing is
 * highlighted.
 */
using System.Net;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public class FreeTextSearchBarEntryProvider : SearchBarEntryProvider
{
    public override async Task<IList<SearchBarEntry>> GetSearchBarEntries(string searchTerm)
    {
        if (!searchTerm.IsNullOrWhiteSpace() && searchTerm.Length > 0)
        {
            return new List<SearchBarEntry>
            {
                new() 
                {
                    Text = WebUtility.UrlDecode(searchTerm),  
                    DisplayFragment = builder =>
                    {
                        builder.OpenElement(0, "span");
                        builder.AddContent(1, "Søg efter ");
                        builder.OpenElement(2, "b");
                        builder.AddContent(3, WebUtility.UrlDecode(searchTerm));
                        builder.CloseElement();
                        builder.CloseElement();
                    },
                    Value = searchTerm,
                    IconClass = "fa-light fa-magnifying-glass",
                    QueryParameter = "term",
                    Type = SearchBarEntryType.FreeText,
                    Ranking = 0,
                }
            };
        }
        return new List<SearchBarEntry>();
    }
}
