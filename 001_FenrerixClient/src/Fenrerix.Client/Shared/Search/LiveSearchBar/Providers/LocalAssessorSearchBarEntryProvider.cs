/*
 * Offers local-assessor suggestions for search terms of at least three characters that aren't
 * blank, one entry per user returned by GetRankedAccessibleLocalAssessors. Each entry sets the
 * "taksator" query parameter to the user's id, the same parameter LocalAssessorChipProvider parses
 * back as a GUID to show the name.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.LiveSearchBar;

public class LocalAssessorSearchBarEntryProvider : SearchBarEntryProvider
{
    [Inject]
    private Services.ILiveSearchService LiveSearchService { get; set; } = null!;

    public override async Task<IList<SearchBarEntry>> GetSearchBarEntries(string searchTerm)
    {
        if (!searchTerm.IsNullOrWhiteSpace() && searchTerm.Length > 2)
        {
            var usersFromService = await LiveSearchService.GetRankedAccessibleLocalAssessors(searchTerm);

            var entryResults = usersFromService
                .Select(x => new SearchBarEntry
                {
                    Text = WebUtility.UrlDecode(searchTerm),
                    DisplayFragment = builder =>
                    {
                        builder.OpenElement(0, "span");
                        builder.AddContent(1, "Mener du \"");
                        builder.OpenElement(2, "b");
                        builder.AddContent(3, x.Name);
                        builder.CloseElement();
                        builder.AddContent(4, "\" (");
                        builder.AddContent(5, x.CompanyName);
                        builder.AddContent(6, ")?");
                        builder.CloseElement();
                    },
                    Value = x.UserId.ToString(),
                    IconClass = "fa-light fa-magnifying-glass-dollar",
                    QueryParameter = "taksator",
                    Type = SearchBarEntryType.LocalAssessor,
                    Ranking = x.Rank + 20,
                })
                .ToList();

            return entryResults;
        }

        return new List<SearchBarEntry>();
    }
}
